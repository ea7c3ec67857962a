/*
 * First-in, first-out queue of actions; GetNextItem removes and returns the front one, or null
 * when the queue is empty.
 */
using System;
using System.Collections.Generic;

public class WindowsSequenceHolder
{
	private List<Action> _sequence;

	public WindowsSequenceHolder()
	{
		_sequence = new List<Action>();
	}

	public void AddItem(Action item)
	{
		_sequence.Add(item);
	}

	public Action GetNextItem()
	{
		if (_sequence.Count > 0)
		{
			Action item = _sequence[0];
			_sequence.Remove(item);
			return item;
		}

		return null;
	}
}
