/*
 * Holds one level's board as parallel 8 by 8 grids, one per item kind or cover, together with the
 * chance table and the task.
 */
using UnityEngine;

public class LevelFieldData
{
	public int Columns;

	public int Rows;

	public ItemType[,] MainField;

	public ItemType[,] BackField;

	public int[,] Package;

	public bool[,] Star;

	public int[,] Conch;

	public int[,] UpperLock;

	public bool[,] Oil;

	public int[,] Echinus;

	public int[,] Locust;

	public bool[,] Net;

	public int[,] Root;

	public int[,] Cannon;

	public bool[,] Snail;

	public int[,] Cabbage;

	public int[,] Cocoon;

	public int[,] CabbageButterfly;

	/// <summary>
	/// Every grid is 8 by 8, and Columns and Rows are set to match, so other sizes need new arrays.
	/// Chances has seven slots: the first four are 0.25 each and the last three stay 0.
	/// </summary>
	public LevelFieldData()
	{
		MainField = new ItemType[8, 8];
		BackField = new ItemType[8, 8];
		Package = new int[8, 8];
		Star = new bool[8, 8];
		UpperLock = new int[8, 8];
		Conch = new int[8, 8];
		Oil = new bool[8, 8];
		Net = new bool[8, 8];
		Root = new int[8, 8];
		Echinus = new int[8, 8];
		Locust = new int[8, 8];
		Cannon = new int[8, 8];
		Snail = new bool[8, 8];
		Cabbage = new int[8, 8];
		Cocoon = new int[8, 8];
		CabbageButterfly = new int[8, 8];
		Columns = 8;
		Rows = 8;
		Task = new TaskData();
		Chances = new float[7];
		Chances[0] = 0.25f;
		Chances[1] = 0.25f;
		Chances[2] = 0.25f;
		Chances[3] = 0.25f;
	}

	public float[] Chances;

	public TaskData Task;
}
