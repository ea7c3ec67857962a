/*
 * Stores per-color weights and super-tile priority switches as flat serializable fields, and
 * exposes two properties that convert them to and from keyed collections. Reading a property
 * builds a new collection from the current fields, while assigning one copies its entries back
 * into the fields and resets any absent key to zero or false.
 */
using System;

namespace Data.Seasons
{
    [Serializable]
    public class TwisterValue : ValueData
    {
        public bool active;
        public float red;
        public float green;
        public float blue;
        public float purple;
        public float orange;
        public float yellow;
        public float white;
        /// <summary>
        /// Neither property reads or writes this flag.
        /// </summary>
        public bool isSuperTileAvailable;
        public bool isHorizontalPriority;
        public bool isVerticalPriority;
        public bool isCrossPriority;
        public bool isSuperlongPriority;

        /// <summary>
        /// Each read returns a fresh collection, so edits to it reach these fields only when the
        /// collection is assigned back.
        /// </summary>
        public ColorWeight ColorWeights
        {
            get
            {
                return new ColorWeight
                {
                    {ColorType.Red, red},
                    {ColorType.Green, green},
                    {ColorType.Blue, blue},
                    {ColorType.Purple, purple},
                    {ColorType.Orange, orange},
                    {ColorType.Yellow, yellow},
                    {ColorType.White, white}
                };
            }
            set
            {
                // A missing key becomes 0 instead of keeping the old value: assigning only {Red:
                // 2} sets red to 2 and zeroes green through white.
                red = value.ContainsKey(ColorType.Red) ? value[ColorType.Red] : 0;
                green = value.ContainsKey(ColorType.Green) ? value[ColorType.Green] : 0;
                blue = value.ContainsKey(ColorType.Blue) ? value[ColorType.Blue] : 0;
                purple = value.ContainsKey(ColorType.Purple) ? value[ColorType.Purple] : 0;
                orange = value.ContainsKey(ColorType.Orange) ? value[ColorType.Orange] : 0;
                yellow = value.ContainsKey(ColorType.Yellow) ? value[ColorType.Yellow] : 0;
                white = value.ContainsKey(ColorType.White) ? value[ColorType.White] : 0;
            }
        }

        public SuperTileFlags SuperTilePriorities
        {
            get
            {
                // The Super key maps to the isSuperlongPriority field.
                return new SuperTileFlags
                {
                    {SuperTileType.Horizontal, isHorizontalPriority},
                    {SuperTileType.Vertical, isVerticalPriority},
                    {SuperTileType.Cross, isCrossPriority},
                    {SuperTileType.Super, isSuperlongPriority}
                };
            }
            set
            {
                // A missing type becomes false: assigning only {Cross: true} clears the
                // horizontal, vertical and superlong priorities.
                isHorizontalPriority = value.ContainsKey(SuperTileType.Horizontal) ? value[SuperTileType.Horizontal] : false;
                isVerticalPriority = value.ContainsKey(SuperTileType.Vertical) ? value[SuperTileType.Vertical] : false;
                isCrossPriority = value.ContainsKey(SuperTileType.Cross) ? value[SuperTileType.Cross] : false;
                isSuperlongPriority = value.ContainsKey(SuperTileType.Super) ? value[SuperTileType.Super] : false;
            }
        }
    }
}
