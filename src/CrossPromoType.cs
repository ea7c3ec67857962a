/// <summary>
/// The kind of promotion a CrossPromoWindow shows and consumes. The files name no value; the
/// window's field keeps the default.
/// </summary>
public enum CrossPromoType
{
}
