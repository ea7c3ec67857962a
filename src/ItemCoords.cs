/// <summary>
/// A cell of the 8 by 8 board: I is the column (grows to the right), J the row (grows downward).
/// A mutable struct, so copies can be shifted one axis at a time.
/// </summary>
[System.Serializable]
public struct ItemCoords
{
    public const int FIELD_SIZE = 8;

    public int I;
    public int J;

    public ItemCoords(int i, int j)
    {
        I = i;
        J = j;
    }

    public bool IsValid()
    {
        return I >= 0 && I < FIELD_SIZE && J >= 0 && J < FIELD_SIZE;
    }

    public static ItemCoords operator +(ItemCoords a, ItemCoords b)
    {
        return new ItemCoords(a.I + b.I, a.J + b.J);
    }

    public override string ToString()
    {
        return string.Format("({0}, {1})", I, J);
    }
}
