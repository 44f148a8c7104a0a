/*
 * String helpers for input validation, id generation and parsing alarm commands into a delay in
 * seconds or a status code.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;

public class StringUtils
{
    private static readonly string REGEX_NORMAL_CHARACTERS = @"^[a-zA-Z0-9 ]*$";

    /// <summary>
    /// Returns true if any character falls outside ASCII letters, digits and space. An empty string
    /// matches the pattern and returns false.
    /// </summary>
    public static bool containsSpecialCharacters(string str)
    {
        Regex rg = new Regex(REGEX_NORMAL_CHARACTERS);
        if (rg.IsMatch(str))
        {
            return false;
        }
        return true;
    }

    public static string generateUUID()
    {
        // Standard hyphenated GUID string, 36 characters long.
        return Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Returns either a delay in seconds, capped at 12 hours (43200), or an AlarmStatus code in the
    /// same int. For example, 30 with the minute suffix gives 1800, while 13 with the hour suffix
    /// gives 46800, which is over the cap, so the result is FAILURE. The minute suffix is tested
    /// first when both suffixes appear. The exact cancel strings give CANCEL, and anything else
    /// gives NONE.
    /// </summary>
    public static int checkAlarmString(string alarmStr)
    {
        if (alarmStr.Contains(Constants.ALARM_SUFFIX_MINUTE) || alarmStr.Contains(Constants.ALARM_SUFFIX_HOUR))
        {
            int number = -1;
            int maxTime = 12 * 60 * 60;
            if (alarmStr.Contains(Constants.ALARM_SUFFIX_MINUTE))
            {
                number = parseInt(alarmStr, Constants.ALARM_SUFFIX_MINUTE);
                if(number > 0 && number * 60 <= maxTime)
                {
                    return number * 60;
                }
                else
                {
                    return Constants.AlarmStatus.FAILURE;
                }
            }
            else if (alarmStr.Contains(Constants.ALARM_SUFFIX_HOUR))
            {
                number = parseInt(alarmStr, Constants.ALARM_SUFFIX_HOUR);
                if(number > 0 && number * 60 * 60 <= maxTime)
                {
                    return number * 60 * 60;
                }
                else
                {
                    return Constants.AlarmStatus.FAILURE;
                }
            }
        }
        else if (alarmStr.Equals(Constants.ALARM_CANCEL) || alarmStr.Equals(Constants.ALARM_CANCEL_NEW))
        {
            return Constants.AlarmStatus.CANCEL;
        }

        return Constants.AlarmStatus.NONE;
    }

    private static int parseInt(string container, string partial)
    {
        // The last occurrence of the suffix must end the string, so any text after it fails. Every
        // occurrence is then removed and the rest parsed; Int32.Parse also accepts surrounding
        // whitespace and a sign.
        int partialIndex = container.LastIndexOf(partial);
        if(partialIndex + partial.Length < container.Length)
        {
            return Constants.AlarmStatus.FAILURE;
        }
        string str = container.Replace(partial, string.Empty);
        try
        {
            return Int32.Parse(str);
        }
        catch
        {
            return Constants.AlarmStatus.FAILURE;
        }
    }
}
