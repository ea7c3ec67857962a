/*
 * Fills task nodes from a task dictionary and routes text updates and target positions to them by
 * task type.
 */
using System.Collections.Generic;
using UnityEngine;

public class TaskPanelController : MonoBehaviour 
{
	[SerializeField]
	private TaskPanelNode[] nodes;

	private Dictionary<TaskType, int> _indexes;

	[SerializeField]
	private Vector3 centerPosition;
	[SerializeField]
	private Vector3 leftPosition;

	public void Init(Dictionary<TaskType, int> currentTask)
	{
		var counter = 0;
		this._indexes = new Dictionary<TaskType, int>();

		foreach (var n in nodes)
			n.Deactivate();

		// Nodes are used in dictionary enumeration order; tasks beyond the node count get no node
		// or index.
		foreach (var pair in currentTask)
		{
			if (counter < nodes.Length)
			{
				nodes[counter].Init(pair.Key, pair.Value);
				this._indexes.Add(pair.Key, counter);
			}
			counter++;
		}
	}

	private void ChangeNodePos(Transform nodeTransform, int xPos)
	{
		nodeTransform.localPosition = new Vector3(xPos, nodeTransform.localPosition.y, nodeTransform.localPosition.z);
	}

	public void RefreshText(TaskType type, int value)
	{
		if(_indexes.ContainsKey(type))
			nodes[this._indexes[type]].RefreshText(value);
	}

	/// <summary>
	/// Returns the node's cached position, or Vector3.zero for a task without a node.
	/// </summary>
	public Vector3 GetTargetPos(TaskType type)
	{
		Vector3 res = Vector3.zero;

		if (_indexes.ContainsKey(type))
			return nodes[this._indexes[type]].GetPos();

		return res;
	}

	/// <summary>
	/// Re-caches every node's position; the flag itself is not read.
	/// </summary>
	public void ReportActionEnabled(bool isActionEnabled)
	{
		foreach (var node in nodes)
			node.RefreshPos();
	}
}
