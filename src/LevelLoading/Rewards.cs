/*
 * Has no fields; SeasonLevel refers to it through its rewards field.
 */
namespace LevelLoading
{
	public class Rewards
	{
	}
}
