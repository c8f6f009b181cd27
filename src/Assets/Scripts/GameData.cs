/*
 * Plain data holder for one game's name, scores, rounds (ten by default), hints and equation
 * values.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameData
{



	public string gamename;
	public int score;
	public List<string> scores;
	public int round = 0;
	public List<int> equation = new List<int> ();
	public int maxRound = 10;
	public int hints = 0;
	public bool answer = false;
}
