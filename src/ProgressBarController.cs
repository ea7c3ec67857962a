/*
 * Shows the level score as a clipped bar and lit stars against the bronze, silver and gold
 * thresholds given to Init.
 */
using UnityEngine;

public class ProgressBarController : MonoBehaviour
{
	[SerializeField] private tk2dClippedSprite barSprite;
	[SerializeField] private TextMesh pointsText;

	private float[] _pointsTask;
	[SerializeField] private GameObject[] EnabledStars;

	private const string ANIMATION_KEY = "active";

	public void Init(Data.Seasons.LevelTerms task)
	{
		_pointsTask = new[]
		{
			task.bronze,
			task.silver,
			task.gold
		};
	}

	public void RefreshProgressBar(int points)
	{
		pointsText.text = points.ToString();
		barSprite.ClipRect = new Rect(0, 0, CalculateBarLength(points), 1.0f);

		for (int i = 0; i < EnabledStars.Length; i++)
		{
			// A star lights only when points strictly exceed its threshold.
			EnabledStars[i].SetActive(_pointsTask[i] < points);
		}
	}

	/// <summary>
	/// Maps points piecewise, with the thresholds at 0.5, 0.74 and 1 of the bar. Example with
	/// 100/200/300: 50 points gives 0.25, 150 gives 0.5 + 0.5 × 0.24 = 0.62, and 300 or more gives
	/// 1.
	/// </summary>
	private float CalculateBarLength(int points)
	{
		float result = 0;
		float[] rates = new float[] { 0.5f, 0.74f, 1.0f };

		if (points < _pointsTask[_pointsTask.Length - 1])
		{
			for (int i = 0; i < rates.Length; i++)
			{
				if (points <= _pointsTask[i] && _pointsTask[i] > 0)
				{
					if (i > 0)
					{
						float sourceStart = _pointsTask[i - 1];
						float sourceStartRate = rates[i - 1];

						result = (points - sourceStart) / (_pointsTask[i] - sourceStart);
						result *= rates[i] - sourceStartRate;
						result += sourceStartRate;

					}
					else
					{
						result = (points / _pointsTask[i]) * rates[i];
					}

					break;
				}
			}
		}
		else
		{
			result = 1;
		}

		return result;
	}
}
