/// <summary>
/// Steps of the Google Play Games sign-in reported to analytics.
/// </summary>
public enum GooglePGLoginStatus
{
	Click,
	Open,
	Start,
	Success,
	Fail
}
