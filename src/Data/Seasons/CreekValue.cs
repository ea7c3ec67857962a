using System;

namespace Data.Seasons
{
    /// <summary>
    /// One creek cell: its shape, the flow direction, its place (step) along its creek (group),
    /// and an optional portal joined to the portal of the same portalGroup.
    /// </summary>
    [Serializable]
    public class CreekValue : ValueData
    {
        public CreekTile tile;
        public CreekDirection direction;
        public int step;
        public int group;
        public CreekPortalType portalType;
        public int portalGroup;
    }
}
