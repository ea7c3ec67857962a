/*
 * Holds a level's bronze, silver and gold values and its move count.
 */
using UnityEngine;

public class TermsData
{
	public int Bronze;
	public int Silver;
	public int Gold;
	public int Moves;
}
