/*
 * Plain holder for next level and season numbers plus two flags.
 */
using UnityEngine;

public class NextLevelData
{
    public int NextLevel;
    public int NextSeason;
    public bool IsNextSeasonLocked;
    public bool IsLastSeason;
}
