/// <summary>
/// Crop shapes, named width x height in cells.
/// </summary>
public enum CropType
{
    Beet2x2,
    Carrot2x3,
    Carrot3x2
}
