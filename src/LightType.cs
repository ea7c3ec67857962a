/// <summary>
/// Directions of a super tile's lightning. The game's own type, not the engine's light.
/// </summary>
public enum LightType
{
    Horizontal,
    Vertical,
    Cross
}
