/*
 * Holds a center item and its group; Items starts empty, Center null.
 */
using System.Collections.Generic;

public class CombinationInfo {
    public BaseItem Center;
    public List<BaseItem> Items;

    public CombinationInfo() {
        Items = new List<BaseItem>();
    }
}
