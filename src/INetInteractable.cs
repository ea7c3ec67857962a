/// <summary>
/// A board item that a net can cover, and from which a net can grow to a neighbour.
/// </summary>
public interface INetInteractable
{
    bool IsOnNet();
    void SetNetState(bool enabled, bool animated = false);
    bool CanBeTargetForNet();
    bool CanBeSourceForNet();
}
