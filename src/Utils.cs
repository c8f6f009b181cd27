/*
 * Holds a nested Log.e that joins two strings with two spaces and writes them to the Unity error
 * log.
 */
using UnityEngine;
using System;

using System.Xml.Serialization;
using LitJson;

public class Utils  {
	public static class Log{
		public static void e(String a,string  b){
			Debug.LogError(a+"  "+b);
		}
	}
	public Utils(){
	}
	

	
	

	
}
