using System;

namespace Data.Seasons
{
    /// <summary>
    /// Level rules of the mole: while active, it takes super tiles only if isSuperTileAvailable.
    /// </summary>
    [Serializable]
    public class MoleInfo
    {
        public bool active;
        public bool isSuperTileAvailable;
    }
}
