using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The invitable friends of the current network, one row each with its invite button. The
/// callback runs when the window closes.
/// </summary>
public class InviteWindow : BaseInfoWindow
{
	/// <summary>
	/// Where the last invite window was opened from; the opener sets it.
	/// </summary>
	public static InviteWindowAnalytics openedFrom;

	private const float ROW_HEIGHT = 60f;

	public TextMeshController Header;

	public Transform FriendsContainer;

	private readonly Dictionary<tk2dUIItem, SocialProfile> _rows = new Dictionary<tk2dUIItem, SocialProfile>();

	private Action _callback;

	public void Init(Action callback, InviteWindowMode mode)
	{
		_callback = callback;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		AppController.GetInstance().SocialWorker.OnFriendsInviteFinished += OnFriendsInviteFinished;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		AppController.GetInstance().SocialWorker.OnFriendsInviteFinished -= OnFriendsInviteFinished;
	}

	private void Start()
	{
		Header.Text = LangManager.GetText(LangElement.InviteHeader);
		Header.Commit();
		List<SocialProfile> friends = AppController.GetInstance().SocialWorker.Get50InvitableFriends();
		for (int i = 0; i < friends.Count; i++)
		{
			AddRow(friends[i], i);
		}
	}

	/// <summary>
	/// A row is the friend's name with an invite button beside it.
	/// </summary>
	private void AddRow(SocialProfile friend, int index)
	{
		GameObject row = new GameObject("Friend");
		row.transform.parent = FriendsContainer;
		row.transform.localPosition = new Vector3(0f, -ROW_HEIGHT * index, 0f);
		TextMeshController name = row.AddComponent<TextMeshController>();
		name.TryFindTextMesh();
		name.Text = friend.FirstName;
		name.Commit();

		GameObject button = new GameObject("InviteButton");
		button.transform.parent = row.transform;
		button.transform.localPosition = new Vector3(200f, 0f, 0f);
		tk2dUIItem item = button.AddComponent<tk2dUIItem>();
		item.OnClickUIItem += OnInviteButtonPressed;
		_rows.Add(item, friend);
	}

	private void OnInviteButtonPressed(tk2dUIItem button)
	{
		SocialProfile friend = _rows[button];
		InviteData invite = new InviteData(LangManager.GetText(LangElement.InviteHeader), LangManager.GetText(LangElement.AppRequestText1), new[] { friend.Uid });
		AppController.GetInstance().SocialWorker.Invite(invite);
		SendInviteAnalytics();
	}

	/// <summary>
	/// One invite a friend: the button goes once its invite succeeds.
	/// </summary>
	private void OnFriendsInviteFinished(bool success, InviteData invite)
	{
		foreach (KeyValuePair<tk2dUIItem, SocialProfile> row in _rows)
		{
			if (success && Array.IndexOf(invite.UserIds, row.Value.Uid) >= 0)
			{
				row.Key.OnClickUIItem -= OnInviteButtonPressed;
				row.Key.gameObject.SetActive(false);
			}
		}
	}

	protected virtual void SendInviteAnalytics()
	{
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.event_name = "invite friends";
		analyticsEvent.event_category = "invite";
		analyticsEvent.screen = openedFrom == InviteWindowAnalytics.StartGame ? "start game" : "other";
		AppController.GetAnalyticsSender().SendEvent(analyticsEvent);
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		OnWindowClose();
		if (_callback != null)
		{
			_callback();
		}
	}
}
