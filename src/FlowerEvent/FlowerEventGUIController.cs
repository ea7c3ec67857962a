/*
 * Drives the event panel inside a level window. Init decides once whether the panel shows, from
 * event availability, the timer and progress, and then draws the timer and progress either at once
 * or animated after a win. The animated path shows the previous step first, animates the progress
 * bar, cross-fades the flower when a checkpoint is reached, and finally raises
 * OnProgressAnimationComplete. While enabled, the panel follows FlowerEventController's timer
 * ticks.
 */
using System;
using DG.Tweening;
using FlowerEvent;
using UnityEngine;

namespace FlowerEvent
{
	public class FlowerEventGUIController : MonoBehaviour
	{
		public event Action OnProgressAnimationComplete;

		[SerializeField] private BaseLevelWindow _levelWindow;
		[SerializeField] private ProgressBarView _progressBar;
		[SerializeField] private FlowerView _flower;
		[SerializeField] private GameObject[] _checkpointsGO;
		[SerializeField] private Transform _checkpointShining;
		[SerializeField] private GameObject[] _inactiveGuiOnAnimation;
		[SerializeField] private TextMeshController _progressText;
		[SerializeField] private TextMeshController _timerText;

		private int _userProgress;
		private bool _inited;
        private bool _onCreated = false;

        public void Init(int userProgress, TimeSpan timeLeft, bool afterLevelWin = false)
		{
			// Only the first call has any effect; later calls with new values are ignored.
			if (!_inited)
			{
				_inited = true;
				_userProgress = userProgress;
				var timerZero = timeLeft.TotalSeconds < 1;
				var allComplete = userProgress >= FlowerEventController.MAX_PROGRESS;
				var eventAvailable = FlowerEventController.Instance.IsEventAvailable;
                // Progress exactly at MAX_PROGRESS right after a win must still show the panel so
                // the final step can animate. This check comes before the allComplete check, which
                // would otherwise hide it.
                if (eventAvailable && userProgress == FlowerEventController.MAX_PROGRESS && !timerZero && afterLevelWin &&
				    _levelWindow is WinLevelWindow)
				{
					(_levelWindow as WinLevelWindow).HideEllaVex();
					gameObject.SetActive(true);
				}
				else if (!eventAvailable || timerZero || allComplete)
				{
					gameObject.SetActive(false);
					return;
				}
				else
				{
					if (_levelWindow is LevelStartWindow)
					{
						(_levelWindow as LevelStartWindow).HideEllaVex();
					}
					else if (_levelWindow is WinLevelWindow)
					{
						(_levelWindow as WinLevelWindow).HideEllaVex();
					}
					gameObject.SetActive(true);
				}
				UpdateTimerText(timeLeft);
				// Animation happens only after a win inside a WinLevelWindow; every other case
				// sets the values instantly.
				var animate = afterLevelWin && _levelWindow is WinLevelWindow;
				UpdateProgress(userProgress, animate);
			}
		}

		private void OnEnable()
		{
		    if (!_onCreated)
		    {
		        // Registration with the controller happens on the first enable only, while the
		        // tick subscription is renewed on every enable and removed in OnDisable.
		        FlowerEventController.Instance.OnGuiControllerCreated(this);
                _onCreated = true;
		    }
		    FlowerEventController.Instance.OnTimerTick += UpdateTimerText;
		}

		private void OnDisable()
		{
			FlowerEventController.Instance.OnTimerTick -= UpdateTimerText;
		}

		private void UpdateProgress(int userProgress, bool animated)
		{
			if (!animated)
			{
				UpdateCheckpointsProgress(userProgress);
				UpdateProgressBar(userProgress);
			}
			else
			{
				StartUpdateProgressAnimation(userProgress);
			}
		}

		/// <summary>
		/// Example with checkpoints at 3, 6 and 10 and progress 6: icons are drawn for progress 5
		/// and flowerProgress is 2. The flower is shown at 1, the shine goes to checkpoint 1, the
		/// bar animates to 6, and the flower then cross-fades to 2.
		/// </summary>
		private void StartUpdateProgressAnimation(int userProgress)
		{
			SetGuiActive(false);
			var checkpoints = FlowerEventController.Instance.GetCheckpointsInfo();
			UpdateProgressText(userProgress, checkpoints);
			UpdateCheckpointsProgress(userProgress - 1);
			var currentCheckpoint = Array.Find(checkpoints, x => x.level == userProgress);
			var flowerProgress = GetFlowerProgress(userProgress);
			_flower.SetValue(currentCheckpoint == null ? flowerProgress : flowerProgress - 1);

			if (currentCheckpoint != null)
			{
				StartCheckpointAnimation(flowerProgress - 1);
			}
			_progressBar.SetValue(userProgress, true, () =>
			{
				UpdateProgressText(userProgress, checkpoints);
				if (currentCheckpoint != null)
				{
					_flower.SetValue(flowerProgress, true, () =>
					{
						// At the final level the panel hides itself and returns the window's own
						// art; otherwise the reached checkpoint icons are hidden.
						if (userProgress < FlowerEventController.MAX_PROGRESS)
						{
							UpdateCheckpointsProgress(userProgress);
						}
						else
						{
							(_levelWindow as WinLevelWindow).ShowEllaVex();
                            gameObject.SetActive(false);
                        }
						FireOnProgressUpdateCompleted();
					});
				}
				else
				{
					UpdateCheckpointsProgress(_userProgress);
					FireOnProgressUpdateCompleted();
				}
			});
		}

		/// <summary>
		/// Shows the smallest positive distance to a checkpoint level. Example: progress 4 with
		/// checkpoints 3, 6 and 10 gives 2. With no checkpoint ahead the text is hidden.
		/// </summary>
		private void UpdateProgressText(int userProgress, FlowerEventCheckpointInfo[] checkpoints)
		{
			int minLevelsLeftBeforeReward = -1;
			foreach (var checkpoint in checkpoints)
			{
				var levelsLeftBeforeReward = checkpoint.level - userProgress;
				if (levelsLeftBeforeReward > 0)
				{
					if (levelsLeftBeforeReward < minLevelsLeftBeforeReward || minLevelsLeftBeforeReward < 0)
					{
						minLevelsLeftBeforeReward = levelsLeftBeforeReward;
					}
				}
			}
			if (minLevelsLeftBeforeReward > 0)
			{
				_progressText.Text = GetProgressText(minLevelsLeftBeforeReward);
				_progressText.Commit();
			}
			else
			{
				_progressText.gameObject.SetActive(false);
			}
		}

		private string GetProgressText(int levelsToPrize)
		{
			var format = LangManager.GetText(LangElement.flower_event_counter);
			var levelStr = GetCorrectCounterString(levelsToPrize, LangElement.levels_splitted);
			return string.Format(format, levelsToPrize, levelStr);
		}

		private void SetGuiActive(bool isActive)
		{
			foreach (var gOb in _inactiveGuiOnAnimation)
			{
				gOb.SetActive(isActive);
			}
		}

		private void StartCheckpointAnimation(int activeCheckpoint)
		{
			// Parents the shine to the checkpoint's object and scales it from 0 to 1 over 1.5
			// seconds.
			_checkpointShining.SetParent(_checkpointsGO[activeCheckpoint].transform, false);
			_checkpointShining.gameObject.SetActive(true);
			_checkpointShining.localScale = new Vector3(0, 0, 1);
			_checkpointShining.DOScale(1, 1.5f);
		}

		private void UpdateProgressBar(int userProgress)
		{
			UpdateProgressText(userProgress, FlowerEventController.Instance.GetCheckpointsInfo());
			_progressBar.SetValue(userProgress);
		}

		/// <summary>
		/// Counts the checkpoints whose level is at or below the given progress, which is also the
		/// flower sprite number.
		/// </summary>
		private int GetFlowerProgress(int userProgress)
		{
			var flowerProgress = 0;
			var checkpoints = FlowerEventController.Instance.GetCheckpointsInfo();
			foreach (var checkpoint in checkpoints)
			{
				if (userProgress >= checkpoint.level)
				{
					flowerProgress++;
				}
			}
			return flowerProgress;
		}

		private void UpdateCheckpointsProgress(int userProgress)
		{
			var flowerProgress = GetFlowerProgress(userProgress);
			_flower.SetValue(flowerProgress);

			// Hides the first flowerProgress icons by index, so _checkpointsGO must be ordered
			// like the checkpoints.
			for (int i = 0; i < flowerProgress; i++)
			{
				_checkpointsGO[i].SetActive(false);
			}
		}

		private void UpdateTimerText(TimeSpan timeLeft)
		{
			var timeLeftStr = GetTimerString(timeLeft);
			if (_timerText != null)
			{
				_timerText.Text = timeLeftStr;
				_timerText.Commit();
			}
		}

		private void FireOnProgressUpdateCompleted()
		{
			SetGuiActive(true);
			if (OnProgressAnimationComplete != null)
			{
				OnProgressAnimationComplete();
			}
		}

		/// <summary>
		/// More than a day shows only days with a plural word. Under a day with hours shows hours
		/// and minutes, otherwise minutes and seconds, each padded to two digits. Example: 2h 7m
		/// gives "02" and "07".
		/// </summary>
		private string GetTimerString(TimeSpan timeLeft)
		{
			var days = timeLeft.Days;
			if (days > 0)
			{
				return string.Format("{0} {1}", days, GetCorrectCounterString(days, LangElement.flower_event_days_splitted));
			}
			var hours = timeLeft.Hours;
			var minutes = timeLeft.Minutes;
			var seconds = timeLeft.Seconds;
			if (hours > 0)
			{
				var format = LangManager.GetText(LangElement.hours_minutes_time_format);
				return string.Format(format, hours.ToString("D2"), minutes.ToString("D2"));
			}
			else
			{
				var format = LangManager.GetText(LangElement.minutes_seconds_time_format);
				return string.Format(format, minutes.ToString("D2"), seconds.ToString("D2"));
			}
		}

		/// <summary>
		/// The localized text holds one form, or three forms separated by '|'. Count 1 picks the
		/// first form, 2 to 4 the second, and anything else, including 0 and 21, the third.
		/// </summary>
		public static string GetCorrectCounterString(int count, LangElement format)
		{
			var separatedStrings = LangManager.GetText(format).Split('|');
			if (separatedStrings.Length == 1)
			{
				return separatedStrings[0];
			}
			switch (count)
			{
				case 1:
					return separatedStrings[0];
				case 2:
				case 3:
				case 4:
					return separatedStrings[1];
				default:
					return separatedStrings[2];
			}
		}
	}
}
