/// <summary>
/// Three animation states of the cabbage butterfly: Idle, Fly and Boom.
/// </summary>
public enum CabbageButterflyAnimationState
{
    Idle,
    Fly,
    Boom
}
