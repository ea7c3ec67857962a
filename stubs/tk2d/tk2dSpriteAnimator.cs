// Stand-in for the 2D Toolkit (tk2d) sprite animation: tk2dSpriteAnimator and
// tk2dSpriteAnimationClip. The animation art is missing, so every clip is a blank clip of one
// fixed length of game time (ClipLength); a played clip runs in Update, really completes and
// then raises AnimationCompleted, as a non-looping tk2d clip does.
using System;
using UnityEngine;

public class tk2dSpriteAnimationClip
{
	public string name;
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dSpriteAnimator : MonoBehaviour
{
	/// <summary>Length of every clip in seconds of game time.</summary>
	public const float ClipLength = 0.5f;

	/// <summary>Raised in Update when the playing clip reaches its end.</summary>
	public event Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	/// <summary>Plays the current clip when the animator starts (Start).</summary>
	public bool playAutomatically;

	private string _clipName = string.Empty;
	private float _clipTime;
	private bool _playing;

	/// <summary>Plays the named clip from its start.</summary>
	public void Play(string name)
	{
		_clipName = name;
		PlayFrom(0f);
	}

	/// <summary>Plays the current clip (the last one named, else the blank default clip) from
	/// the given time in seconds.</summary>
	public void PlayFrom(float clipStartTime)
	{
		_clipTime = Mathf.Clamp(clipStartTime, 0f, ClipLength);
		_playing = true;
	}

	public void Stop()
	{
		_playing = false;
	}

	public void StopAndResetFrame()
	{
		_playing = false;
		_clipTime = 0f;
	}

	/// <summary>Shows the given frame of the current clip; the blank clip has one frame, so this
	/// goes back to its start. Playing goes on from there.</summary>
	public void SetFrame(int currFrame)
	{
		_clipTime = 0f;
	}

	private void Start()
	{
		if (playAutomatically)
			PlayFrom(0f);
	}

	private void Update()
	{
		if (!_playing)
			return;
		_clipTime += Time.deltaTime;
		if (_clipTime >= ClipLength)
		{
			_playing = false;
			if (AnimationCompleted != null)
				AnimationCompleted(this, new tk2dSpriteAnimationClip { name = _clipName });
		}
	}
}
