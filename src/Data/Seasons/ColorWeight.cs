using System;
using System.Collections.Generic;

namespace Data.Seasons
{
    /// <summary>
    /// A weight per tile colour: a colour missing from the table never comes.
    /// </summary>
    [Serializable]
    public class ColorWeight : Dictionary<ColorType, float>
    {
    }
}
