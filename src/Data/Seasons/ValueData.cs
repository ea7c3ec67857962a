using System;

namespace Data.Seasons
{
    /// <summary>
    /// Base of the settings a level gives one piece (a lair, a creek cell, a hive, the twister).
    /// </summary>
    [Serializable]
    public abstract class ValueData
    {
    }
}
