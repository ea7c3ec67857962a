/// <summary>
/// Three text effects: none, an outline, or a shadow.
/// </summary>
public enum TextMeshEffect
{
	None,
	Outline,
	Shadow
}
