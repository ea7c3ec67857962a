/*
 * Holds a level's tasks as a count per TaskType, together with its terms.
 */
using UnityEngine;
using System.Collections.Generic;

public class TaskData
{
	public Dictionary<TaskType, int> Tasks;

	public TermsData Terms;

	public TaskData()
	{
		Terms = new TermsData();
		Tasks = new Dictionary<TaskType, int>();
	}

	public bool HasTaskItem(TaskType type)
	{
		return Tasks.ContainsKey(type);
	}

	/// <summary>
	/// The initializer runs after the constructor, so the copy has a new dictionary with the same
	/// counts and a fresh, empty TermsData rather than these terms.
	/// </summary>
	public TaskData CloneTaskItems()
	{
		return new TaskData
		{
			Tasks = new Dictionary<TaskType, int>(Tasks)
		};
	}
}
