/// <summary>
/// Why a level is about to be lost, shown by the end-moves window.
/// </summary>
public enum LooseReason
{
    Steps
}
