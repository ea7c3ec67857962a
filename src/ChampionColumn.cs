/*
 * One podium column. Initialize sets the score, the id and the placeholder avatar, and sizes the
 * column from the curve at the current timer; after StartAnimation, Update plays the curve over
 * one second, growing the column and lifting the avatar with its top.
 */
using UnityEngine;

public class ChampionColumn : BaseEllaVexItem
{
	[SerializeField] private tk2dSlicedSprite _columnSprite;
	[SerializeField] private AnimationCurve _columnAnimation;
	[SerializeField] private float _maxColumnAmp = 210;
	[SerializeField] private Transform _avatarTransform;

	private Vector3 _avatarOffet;
	private float _timer;
	private bool _isAnimationEnabled;

	public override void Initialize(EllaVexPersonData data)
	{
		base.Initialize(data);
		_scoreTextMesh.Text = data.Score.ToString();
		_scoreTextMesh.Commit();

		// Height is the curve value times _maxColumnAmp: a curve value of 0.5 with the default 210
		// gives a column 105 high, with the avatar at 155, 50 above it.
		var offsetY = _columnAnimation.Evaluate(_timer) * _maxColumnAmp;
		_avatarOffet = new Vector3(0, 50, 0);
		_columnSprite.dimensions = new Vector3(_columnSprite.dimensions.x, offsetY);
		_avatarTransform.localPosition = new Vector3(0, offsetY, 0) + _avatarOffet;
		_personId = data.Id;
		_realAvatarRenderer.enabled = false;
		_dummy.gameObject.SetActive(true);
	}

	public void StartAnimation()
	{
		_isAnimationEnabled = true;
	}

	void Update()
	{
		if(_isAnimationEnabled)
		{
			if (_timer < 1f)
			{
				var offsetY = _columnAnimation.Evaluate(_timer) * _maxColumnAmp;
				_columnSprite.dimensions = new Vector3(_columnSprite.dimensions.x, offsetY);
				_avatarTransform.localPosition = new Vector3(0, offsetY, 0) + _avatarOffet;
				_timer += Time.deltaTime;
			}
			else
			{
				_isAnimationEnabled = false;
			}
		}
	}
}
