/*
 * Runs a timed level-win event. After Init loads the data holder, a coroutine counts TimeLeft down
 * and broadcasts ticks, while NewLevelWin counts wins, grants checkpoint rewards and saves
 * progress. A win sets a flag that the next created GUI controller consumes to animate progress;
 * when that animation completes, the matching checkpoint's reward window opens. Init must have
 * finished before other members are used, since they all read _dataHolder.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonObject;

namespace FlowerEvent
{
	public class FlowerEventController : MonoBehaviour
	{
		public const int MAX_PROGRESS = 20;
		
		private static FlowerEventController _instance = null;
		public static FlowerEventController Instance
		{
			get
			{
				return _instance;
			}
		}

		private FlowerEventDataHolder _dataHolder;

        public bool IsEventAvailable
		{
			get
			{
				OpenedLevelData openedLevel = UserDataHolder.GetOpenedLevel();

				// Both clauses must hold: either the season is above 0 or the level is above 9,
				// and either the season is below 166 or the opened level does not exceed
				// LevelsCompleted; season 0, level 5 gives false.
				return (openedLevel.OpenedSeason > 0 || openedLevel.OpenedLevel > 9)
				&& (openedLevel.OpenedSeason < 166 || openedLevel.OpenedLevel <= _dataHolder.Data.LevelsCompleted);
			}
		}

		private Coroutine _timerCoroutine;

		public event Action<TimeSpan> OnTimerTick;

		void Awake()
		{
			_instance = this;
		}

		public void Init()
		{
			StartCoroutine(InitCoroutine());
		}
		IEnumerator InitCoroutine()
		{
			bool dataHolderLoaded = false;
			// The callback may fire inside the constructor or later; the flag and per-frame loop
			// cover both cases.
			_dataHolder = new FlowerEventDataHolder(delegate()
				{
					dataHolderLoaded = true;
				});

			while(dataHolderLoaded == false)
			{
				yield return null;
			}

			AppController.GetInstance().OnApplicationUnpause += OnApplicationUnpause;

			OnDataRefreshed();
		}
		void OnDestroy()
		{
			AppController.GetInstance().OnApplicationUnpause -= OnApplicationUnpause;
		}
		
		bool _isLevelWin = false;
		FlowerEventGUIController _guiController;
		/// <summary>
		/// Only with a pending win does this keep the GUI and wait for its animation; clearing the
		/// flag afterwards gives later GUIs a plain Init.
		/// </summary>
		public void OnGuiControllerCreated(FlowerEventGUIController guiController)
		{
			if(_isLevelWin)
			{
				_guiController = guiController;
				guiController.OnProgressAnimationComplete += OnGuiControllerAnimationComplete;
			}

			guiController.Init(_dataHolder.Data.LevelsCompleted, _dataHolder.Data.TimeLeft, _isLevelWin);

			_isLevelWin = false;
		}
		void OnGuiControllerAnimationComplete()
		{
			if(_guiController != null)
			{
				_guiController.OnProgressAnimationComplete -= OnGuiControllerAnimationComplete;
			}

			FlowerEventCheckpointInfo[] checkpoints = GetCheckpointsInfo();
			// The index of the checkpoint whose level equals the new count selects the window
			// content, e.g. reaching the third checkpoint passes 2; the reward itself was already
			// granted in NewLevelWin.
			int index = Array.FindIndex(checkpoints, x => x.level == _dataHolder.Data.LevelsCompleted);
			if(index >= 0)
			{
				var window = AppController.GetInstance().WindowsController.ShowWindow<FlowerEventRewardWindow>(WindowType.FlowerEventReward);
				
				window.Init(index);
			}
		}

		void OnApplicationUnpause()
		{
			RefreshEventData();
		}

		void RefreshEventData()
		{
			_dataHolder.UpdateLoadedData(OnDataRefreshed);
		}
		void OnDataRefreshed()
		{
			RestartTimer();
		}

		public TimeSpan GetTimeLeft()
		{
			return _dataHolder.Data.TimeLeft;
		}

		public void NewLevelWin()
		{
			if(IsEventAvailable)
			{
				// Checks the holder's GetLeftTime, not Data.TimeLeft; a win after time runs out
				// changes nothing.
				if (_dataHolder.GetLeftTime().TotalSeconds > 0)
				{
					// Only an exact level match pays, e.g. 4 → 5 pays the checkpoint whose level
					// is 5.
					_dataHolder.Data.LevelsCompleted +=1;

					FlowerEventCheckpointInfo[] checkpoints = GetCheckpointsInfo();

					FlowerEventCheckpointInfo checkpointInfo = Array.Find(checkpoints, x => x.level == _dataHolder.Data.LevelsCompleted);

					if (checkpointInfo != null)
					{
						List<RewardData> award = CreateRewardData(checkpointInfo);
						UserDataHolder.Award(award);
					}

					_isLevelWin = true;
					
					_dataHolder.WriteData();
				}
			}
		}

		/// <summary>
		/// Coins and unlimited time become separate entries, while tool rewards map to bonus types
		/// and are summed per type. Unlisted types are ignored, and one bonus entry is always
		/// appended, even when its list is empty.
		/// </summary>
		List<RewardData> CreateRewardData(FlowerEventCheckpointInfo checkpointInfo)
		{
			List<RewardData> award = new List<RewardData>();

			Dictionary<BonusTypes, int> bonusRewards = new Dictionary<BonusTypes, int>();
			foreach(var pair in checkpointInfo.rewards)
			{
				switch(pair.Key)
				{
				case FlowerEventRewardType.Coins:
					award.Add(new RewardData(pair.Value, false));
					break;
				case FlowerEventRewardType.Plow:
					if(bonusRewards.ContainsKey(BonusTypes.LineVertical))
					{
						bonusRewards[BonusTypes.LineVertical] += pair.Value;
					}
					else
					{
						bonusRewards.Add(BonusTypes.LineVertical, pair.Value);
					}
					break;
				case FlowerEventRewardType.Pitchfork:
					if(bonusRewards.ContainsKey(BonusTypes.SingleTile))
					{
						bonusRewards[BonusTypes.SingleTile] += pair.Value;
					}
					else
					{
						bonusRewards.Add(BonusTypes.SingleTile, pair.Value);
					}
					break;
				case FlowerEventRewardType.Tornado:
					if(bonusRewards.ContainsKey(BonusTypes.Mixer))
					{
						bonusRewards[BonusTypes.Mixer] += pair.Value;
					}
					else
					{
						bonusRewards.Add(BonusTypes.Mixer, pair.Value);
					}
					break;
				case FlowerEventRewardType.UnlimMinutes:
					// Minutes become seconds: 3 → 180.
					award.Add(new RewardData(pair.Value * 60, true));
					break;

				}
			}

			List<BonusRewardData> bonusRewardData = new List<BonusRewardData>();
			foreach(var bonusReward in bonusRewards)
			{
				bonusRewardData.Add(new BonusRewardData(bonusReward.Key, bonusReward.Value));
			}
			award.Add(new RewardData(bonusRewardData));

			return award;
		}

		public void TryToOpenEventInfoWindow()
		{
			// One-way persisted stage: 0 shows the start briefing while the event is available,
			// running and below MAX_PROGRESS, then 1 shows the completion briefing once
			// MAX_PROGRESS is reached with time left; 2 or any other value shows nothing.
			switch(_dataHolder.Data.EventInfoShowStage)
			{
			case 0:
				if (IsEventAvailable && _dataHolder.Data.TimeLeft.TotalSeconds > 1 && _dataHolder.Data.LevelsCompleted < MAX_PROGRESS)
				{
					FlowerEventInfoWindow window = AppController.GetInstance().WindowsController.ShowWindow<FlowerEventInfoWindow>(WindowType.FlowerEventBriefing);
					window.Init(0);
					
					_dataHolder.Data.EventInfoShowStage = 1;
					
					_dataHolder.WriteData();
				}
				break;
			case 1:
				if (_dataHolder.Data.TimeLeft.TotalSeconds > 1 && _dataHolder.Data.LevelsCompleted >= MAX_PROGRESS)
				{
					FlowerEventInfoWindow window = AppController.GetInstance().WindowsController.ShowWindow<FlowerEventInfoWindow>(WindowType.FlowerEventBriefing);
					window.Init(1);
					
					_dataHolder.Data.EventInfoShowStage = 2;
					
					_dataHolder.WriteData();
				}
				break;
			}
		}
		
		void RestartTimer()
		{
			// Two running timers would each subtract frame time and drain TimeLeft twice as fast.
			if(_timerCoroutine != null)
			{
				StopCoroutine(_timerCoroutine);
			}
			_timerCoroutine = StartCoroutine(Timer());
		}
		IEnumerator Timer()
		{
			float deltaTime = 0;
			
			FireOnTimerTick(_dataHolder.Data.TimeLeft);
			// Each frame subtracts its real duration, and a tick fires once accumulated time
			// passes a second, keeping the fraction: 1.3 s fires and leaves 0.3; a 2.5 s frame
			// still fires once.
			while(_dataHolder.Data.TimeLeft.TotalSeconds > 0)
			{
				yield return null;

				deltaTime += Time.deltaTime;
				_dataHolder.Data.TimeLeft = _dataHolder.Data.TimeLeft.Subtract(new TimeSpan((long)(Time.deltaTime * TimeSpan.TicksPerSecond)));
				if(deltaTime >= 1)
				{
					FireOnTimerTick(_dataHolder.Data.TimeLeft);
					deltaTime -= (int)deltaTime;
				}
			}
			// Clamps the last frame's overshoot below zero and announces zero.
			_dataHolder.Data.TimeLeft = new TimeSpan(0);
			FireOnTimerTick(_dataHolder.Data.TimeLeft);
			
			_timerCoroutine = null;
		}

		private void FireOnTimerTick(TimeSpan timeSpan)
		{
			if (OnTimerTick != null)
			{
				OnTimerTick(timeSpan);
			}
		}

		/// <summary>
		/// Returns the data's own array, not a copy.
		/// </summary>
		public FlowerEventCheckpointInfo[] GetCheckpointsInfo()
		{
			return _dataHolder.Data.Checkpoints;
		}
	}
}
