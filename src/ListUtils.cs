/*
 * Linear-search helpers over a list of friend characters and a list of integer ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class ListUtils
{
    public static int searchCharacterId(List<FriendListCharacterItem> list, string charId)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // Compares charId with each item's Id converted to a string and returns the first
            // matching index, or -1 if none matches.
            if (charId.Equals(list[i].Id.ToString()))
            {
                return i;
            }
        }

        return -1;
    }

    public static bool isInList(List<int> list, int id)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == id)
            {
                return true;
            }
        }

        return false;
    }
}
