using System;

namespace Data.Seasons
{
    /// <summary>
    /// Level rules of the bees: while active, they land on super tiles only if
    /// isSuperTileAvailable.
    /// </summary>
    [Serializable]
    public class BeeInfo
    {
        public bool active;
        public bool isSuperTileAvailable;
    }
}
