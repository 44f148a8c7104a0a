using System;
using UnityEngine;
using System.Globalization;

public class DateTimeUtils
{
    private static readonly string FORMAT_SERVER = "yyyy-MM-dd HH:mm:ss";
    private static readonly string FORMAT_APP = "yyyy.MM.dd";

    /// <summary>
    /// Convert a string to Datetime
    /// </summary>
    /// <param name="strDateTime">yyyy-MM-dd HH:mm:ss</param>
    /// <returns>DateTime</returns>
    /// <exception cref="InvalidCastException">If can't parse</exception>
    public static DateTime parseStringToDateTime(string strDateTime)
    {
        try
        {
            // Invariant culture keeps parsing of the server format independent of the device
            // locale.
            return DateTime.ParseExact(strDateTime, FORMAT_SERVER, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            // Any failure, including null input, becomes an InvalidCastException, and the original
            // exception is dropped.
            throw new InvalidCastException();
        }
    }

    /// <summary>
    /// Convert DateTime object to string
    /// </summary>
    /// <param name="dateTime">DateTime object</param>
    /// <returns>yyyy.MM.dd</returns>
    public static string parseDateTimeToString(DateTime dateTime)
    {
        try
        {
            return dateTime.ToString(FORMAT_APP);
        }
        catch (Exception e)
        {
            // On failure the exception message is returned in place of a date, so callers always
            // get a string.
            return e.Message;
        }
    }
}
