using System;

namespace Data.Seasons
{
    /// <summary>
    /// A rabbit or snail lair: releases one after steep destroyed tiles (or, in movesMode, steep
    /// moves), at most count times (0 is no limit), in a colour from weights.
    /// </summary>
    [Serializable]
    public class LairValue : ValueData
    {
        public int steep;
        public int count;
        public bool movesMode;
        public ColorWeight weights = new ColorWeight();
    }
}
