using System;

namespace Data.Seasons
{
    /// <summary>
    /// A hive: releases a bee after steep destroyed tiles, or when steep is 0 after player_moves
    /// moves, at most count bees (0 is no limit); weightBee1 is the chance of a level 1 bee.
    /// </summary>
    [Serializable]
    public class BeeHiveValue : ValueData
    {
        public int count;
        public int steep;
        public int player_moves;
        public float weightBee1;
        public float weightBee2;
    }
}
