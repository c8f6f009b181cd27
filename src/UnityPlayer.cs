/*
 * Finds a GameObject by name and calls the named method on its components with one string through
 * SendMessage.
 */
using UnityEngine;


public class UnityPlayer  {
	
	public UnityPlayer(){
	
	}
	
	public static void UnitySendMessage (string a, string b, string c) {
		GameObject.Find(a).SendMessage(b,c);	
	}
}
