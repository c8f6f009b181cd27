/*
 * Static helpers that forward named calls to the GUIUnityInterface instance and return fixed
 * directory, game-name and player-name strings. Each Call overload acts on just one method name:
 * updatePlayerData for two strings, or GetEvent for two strings and an int. Any other name does
 * nothing.
 */
using UnityEngine;

public class toastExample {
	public toastExample(){
	}
	public static void Call(string method,string a, string b){
		GUIUnityInterface unity=GUIUnityInterface.getInstance();
		// method must not be null, since Equals is called on it.
		if(method.Equals("updatePlayerData")){
			unity.updatePlayerData(a, b);
		}
	}
	public static void Call(string method,string a, string b, int c){
		GUIUnityInterface unity=GUIUnityInterface.getInstance();
		if(method.Equals("GetEvent")){
			unity.GetEvent(a, b, c);
		}
	}
	public static string getSettingsDir(){
		// The directory getters return fixed absolute paths; getUserDir uses backslash separators,
		// unlike the others.
		return "D:/DraviRia/GanitGuthi/Settings/";
	}
	public static string getPuzzlesDir(){
		return "D:/DraviRia/GanitGuthi/Puzzles/";
	}
	public static string getExternDir(){
		return "D:/DraviRia/GanitGuthi/";
	}
	public static string getUserDir(){
		return "D:/DraviRia\\GanitGuthi\\Users\\";
	}
	public static string getGameName(){
		return "DraviRia/GanitGuthi:";
	}
	public static string getPlayerName(){
		return "windows";
	}
	// Update is called once per frame
	void Update () {
	
	}
}
