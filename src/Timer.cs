/*
 * Runs a countdown as a Unity coroutine. On its first entry run records the start time. About once
 * a second it subtracts the elapsed game time from timeLeft until that reaches zero or timer_stop
 * is set. The function event is raised only when the count ran out without a stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SimpleJSON;
public class Timer:MonoBehaviour{
	public string TAG;
	public float stime;
	public delegate void onTimer();
	public event onTimer function;
	public float timeLeft;
	private bool timer_stop;
	bool timer_init;
	private float timeStart;
	public Timer(string t,float time){
		
		timeLeft = time;
		TAG = t;
		timer_init=false;
		
	}
	public IEnumerator  run(){
		
		if (!timer_init) {
				timer_init = true;
			timeStart=Time.time;
				stime = timeLeft;
				// Waits one frame before counting, so the first subtraction covers at least that
				// frame.
				yield return null;

		}
		timer_stop = false;
		while (timeLeft>0 && !timer_stop) {
			// Subtracts the measured time, not a fixed second; with timeLeft 10 and a 1.02 s wait
			// it drops to 8.98.
			timeLeft=timeLeft-(Time.time-timeStart);
			timeStart=Time.time;
			yield return new WaitForSeconds(1);
			
		}
			if (!timer_stop) {
				if (function != null)
						function ();
		}
	}
	
}
