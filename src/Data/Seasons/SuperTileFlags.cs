using System;
using System.Collections.Generic;

namespace Data.Seasons
{
    /// <summary>
    /// One flag per kind of super tile.
    /// </summary>
    [Serializable]
    public class SuperTileFlags : Dictionary<SuperTileType, bool>
    {
    }
}
