/// <summary>
/// Adds no members; all behaviour comes from BaseInfoWindow.
/// </summary>
public class PlantTreeSaleWindow : BaseInfoWindow
{
}
