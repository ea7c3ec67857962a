/// <summary>
/// Keys of PostWallData.AdditionalData.
/// </summary>
public enum AdditionalPostDataType
{
    AppTitle
}
