/*
 * Keeps the best score and best level in PlayerPrefs, which read as 0 and 1 when unset; each
 * setter stores the new value.
 */
using UnityEngine;

public class Items
{
    public static int BestScore
    {
        get
        {
            return PlayerPrefs.GetInt("BestScore", 0);
        }
        set
        {
            PlayerPrefs.SetInt("BestScore", value);
        }
    }

    public static int BestLevel
    {
        get
        {
            return PlayerPrefs.GetInt("BestLevel", 1);
        }
        set
        {
            PlayerPrefs.SetInt("BestLevel", value);
        }
    }
}
