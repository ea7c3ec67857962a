using System;

namespace Data.Seasons
{
    /// <summary>
    /// Level rules of the sand: while active, it spreads onto super tiles only of the kinds
    /// superTiles allows, and only if isSuperTileAvailable.
    /// </summary>
    [Serializable]
    public class SpreadInfo
    {
        public bool active;
        public bool isSuperTileAvailable;
        public SuperTileFlags superTiles = new SuperTileFlags();
    }
}
