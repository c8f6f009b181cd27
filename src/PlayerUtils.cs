/*
 * Static helpers that compare a player's id with an int or a numeric string, and find the list
 * index of the player whose turn flag is set.
 */
using UnityEngine;
using System;


public class PlayerUtils : MonoBehaviour {
	public PlayerUtils(){
	}
	public static bool checkId(int id,playerInfo.PlayerData player){
		if(player.id==id)
						return true;
		return false;
		
	}
	public static bool checkId(string id,playerInfo.PlayerData player){
		// Int32.Parse throws on text that is not a number or is outside the int range.
		if(player.id.Equals(Int32.Parse(id)))
						return true;
		return false;
		
	}
	/// <summary>
	/// Returns the first index whose turn is set; for flags [false, true, true] that is 1. With no
	/// flag set, or an empty list, it returns 0, the same as player 0 holding the turn.
	/// </summary>
	public static int getCurrentTurn(PlayerHash players){
		int cur_index=0;
		for(int i=0;i<players.players.Count;i++){
						if (players.players[i].turn) {
								cur_index = i;
								break;
						}
		}
		return cur_index;
		
	}

}
