using System;

namespace Data.Seasons
{
    /// <summary>
    /// Score thresholds of the three stars (bronze, silver, gold) and the moves a level gives.
    /// </summary>
    [Serializable]
    public class LevelTerms
    {
        public float bronze;
        public float silver;
        public float gold;
        public int moves;
    }
}
