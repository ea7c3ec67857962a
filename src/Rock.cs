/// <summary>
/// A movable item that adds nothing to MovingItem's behaviour.
/// </summary>
public class Rock : MovingItem
{
}
