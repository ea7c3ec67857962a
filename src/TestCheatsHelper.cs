/// <summary>
/// Test cheats held by AppController; all of them are off unless a tester turns them on.
/// </summary>
public class TestCheatsHelper
{
	/// <summary>
	/// Lives read as 5 and are never spent.
	/// </summary>
	public bool EndlessLives;
}
