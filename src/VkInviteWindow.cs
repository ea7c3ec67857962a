/// <summary>
/// The invite window for VK. Opened from the viral quest it reports that docking and the quest's
/// completed tasks with each invite.
/// </summary>
public class VkInviteWindow : InviteWindow
{
	private VKInviteWindowDocking? _docking;

	private int _completedTasks;

	private bool _fromPaywall;

	public void SetIsFromViralQuest(VKInviteWindowDocking docking, int completedTasks, bool fromPaywall)
	{
		_docking = docking;
		_completedTasks = completedTasks;
		_fromPaywall = fromPaywall;
	}

	protected override void SendInviteAnalytics()
	{
		if (_docking == null)
		{
			base.SendInviteAnalytics();
			return;
		}
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.event_name = "invite friends";
		analyticsEvent.event_category = "invite";
		analyticsEvent.screen = _docking == VKInviteWindowDocking.ViralQuestTutorial ? "tutorial" : (_fromPaywall ? "season unlock" : "app task");
		analyticsEvent.event_value = _completedTasks;
		analyticsEvent.value5 = 3;
		AppController.GetAnalyticsSender().SendEvent(analyticsEvent);
	}
}
