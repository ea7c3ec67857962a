using System;
using System.Collections.Generic;
using FlowerEvent;
using UnityEngine;

/// <summary>
/// Opens windows by type, keeps the open ones and closes them. Held by AppController. A window is
/// a GameObject made with its window component (the stand-in for its prefab); it registers itself
/// here in Awake, so a window placed any other way is kept as well.
/// </summary>
public class WindowsController : MonoBehaviour
{
	/// <summary>
	/// The dim behind the open windows, shown while any window is open.
	/// </summary>
	public GameObject Shadow;

	private static readonly Dictionary<WindowType, Type> WindowClasses = new Dictionary<WindowType, Type>
	{
		{ WindowType.Action, typeof(ActionWindow) },
		{ WindowType.Auth, typeof(AuthWindow) },
		{ WindowType.BuyBonus, typeof(BuyBonusWindow) },
		{ WindowType.BuyLives, typeof(BuyLivesWindow) },
		{ WindowType.CrossPromo, typeof(CrossPromoWindow) },
		{ WindowType.EndMoves, typeof(EndMovesWindow) },
		{ WindowType.EveryDayGift, typeof(EveryDayGiftWindow) },
		{ WindowType.FlowerEventBriefing, typeof(FlowerEventInfoWindow) },
		{ WindowType.FlowerEventReward, typeof(FlowerEventRewardWindow) },
		{ WindowType.GameChangesInfo, typeof(GameChangesInfoWindow) },
		{ WindowType.Info, typeof(InfoWindow) },
		{ WindowType.InviteFriends, typeof(InviteWindow) },
		{ WindowType.LevelExit, typeof(ExitWindow) },
		{ WindowType.LooseLevel, typeof(LooseWindow) },
		{ WindowType.QuestTutorial, typeof(QuestTutorialWindow) },
		{ WindowType.Rate, typeof(RateWindow) },
		{ WindowType.Reward, typeof(RewardWindow) },
		{ WindowType.Settings, typeof(SettingsWindow) },
		{ WindowType.VkInvite, typeof(VkInviteWindow) },
		{ WindowType.WinLevel, typeof(WinLevelWindow) },
	};

	private readonly List<BaseWindow> _openedWindows = new List<BaseWindow>();

	private Vector3? _windowPoint;

	private WindowType? _showingType;

	private void Awake()
	{
		Shadow.SetActive(false);
	}

	/// <summary>
	/// Creates the window of this type on top of the open ones.
	/// </summary>
	public BaseWindow ShowWindow(WindowType type)
	{
		Type windowClass;
		if (!WindowClasses.TryGetValue(type, out windowClass))
		{
			throw new ArgumentException("No window for " + type);
		}
		_showingType = type;
		try
		{
			return (BaseWindow)new GameObject(windowClass.Name).AddComponent(windowClass);
		}
		finally
		{
			_showingType = null;
		}
	}

	public T ShowWindow<T>(WindowType type) where T : BaseWindow
	{
		return ShowWindow(type) as T;
	}

	/// <summary>
	/// True while a window shown for this type is open and active.
	/// </summary>
	public bool IsWindowTypeActive(WindowType type)
	{
		return _openedWindows.Exists(w => w != null && w.ShownType == type && w.gameObject.activeInHierarchy);
	}

	/// <summary>
	/// Where the next windows are placed; null puts them at the origin.
	/// </summary>
	public void SetWindowPoint(Vector3? point)
	{
		_windowPoint = point;
	}

	/// <summary>
	/// Called by each window from its Awake: it joins the open list, in front of the others.
	/// </summary>
	public void OnWindowCreated(BaseWindow window)
	{
		window.ShownType = _showingType;
		Vector3 point = _windowPoint ?? Vector3.zero;
		// Each new window sits a little nearer the camera than the ones already open.
		window.transform.position = new Vector3(point.x, point.y, point.z - 10f * (_openedWindows.Count + 1));
		_openedWindows.Add(window);
		RefreshShadow();
		WindowPrefabs.Complete(window);
	}

	public void CloseWindow(BaseWindow window)
	{
		OnWindowDestroyed(window);
		Destroy(window.gameObject);
	}

	public void OnWindowDestroyed(BaseWindow window)
	{
		if (_openedWindows.Remove(window))
		{
			RefreshShadow();
		}
	}

	private void RefreshShadow()
	{
		_openedWindows.RemoveAll(w => w == null);
		Shadow.SetActive(_openedWindows.Count > 0);
	}
}
