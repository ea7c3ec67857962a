/*
 * Flies a star toward a target point given to Init, steering, spinning and scaling it each frame,
 * then reports to the emitter and destroys itself. Init must run first, as Update uses the
 * transform and emitter it stores.
 */
using UnityEngine;

public class EmmitedStar : MonoBehaviour {

	private Vector3 _target;
	private TaskStarEmmiter _controller;
	private Transform _transform;
	private Vector3 _targetDirection;
	private Vector3 _resultDirection;
	private Vector3 _randomDirection;

	const float LERP_FACTOR = 0.6f;

	public Transform StarTransform;
	public AnimationCurve RotationSpeedCurve;
	public float RotationAmp;
	[SerializeField]
	private AnimationCurve _scaleAnimationCurve;
	[SerializeField]
	private tk2dSprite _mainSprite;

	private float _rotationSpeed;
	private float _rotationTime;

	public void Init(Vector3 target, TaskStarEmmiter emmitter)
	{
		_target = target;
		_controller = emmitter;
		_transform = transform;
		_resultDirection = _randomDirection;

		_mainSprite.color = Color.white;
	}

	private void Update()
	{
		float distance = (transform.position - _target).magnitude;
		// Ends the flight within one unit of the target or once the star is no longer above it.
		if (distance > 1.0f)
		{
			if (_transform.position.y > _target.y)
			{
				_targetDirection = Vector3.ClampMagnitude(_target - _transform.position, 1.0f);
				// Blending by deltaTime turns the heading gradually; the clamp caps speed at 750
				// units per second.
				_resultDirection = Vector3.Lerp(_resultDirection, _targetDirection, Time.deltaTime);
				_transform.Translate(_resultDirection * Time.deltaTime * 750);

				_rotationSpeed = RotationSpeedCurve.Evaluate(_rotationTime) * RotationAmp;
				StarTransform.Rotate(Vector3.forward, Time.deltaTime * _rotationSpeed);

				_mainSprite.scale = Vector3.one * _scaleAnimationCurve.Evaluate(_rotationTime);

				if (_rotationTime < 1f)
				{
					_rotationTime += Time.deltaTime;
				}

				return;
			}
		}

		_controller.ReportStarFinished();
		Destroy(gameObject);
	}
}
