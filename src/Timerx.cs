/*
 * Tick timer run as a coroutine on the NetworkManager, with all durations in milliseconds. run
 * calls loop whenever a period has passed and checks about once a second. loop counts ticks and
 * calls runTask each tick with the whole seconds left until runTask returns true, which starts an
 * end_period countdown to End. Complete fires once when the complete time is reached, and
 * end_period after that Cancel fires and run ends. stop and cancel set end_flag, and run checks it
 * after its next loop.
 */
using UnityEngine;
using System.Collections;
public class Timerx {
	
	/// <summary>
	/// end_period is the extra time until End or Cancel, and end is the time until Complete.
	/// </summary>
	private int end_period;
	private int ecount;
	private int end;
	int period = 1000;
	int id = -1;
	private Timer timer;
	private TimerInterface call;
	private bool status;
	private int count;
	private bool ccstatus;
	private bool init;
	private bool stopped;
	
	public Timerx(int _period,int _complete,int _end_period,TimerInterface _callback,int _id,NetworkManager _manager){
		period=_period;
		end=_complete;
		call=_callback;
		end_period=_end_period;
		stopped=false;
		init=false;
		id=_id;
		manager=_manager;
	}
	public void stop(){
		Log.e("DD","endint the timer"+init+":"+stopped);
		if (init&&!stopped) {
			cancel();
			stopped=true;
		}
	}
	public void cancel(){
		end_flag=true;
	}
	public void reset(){
		// With period 0, every wake of run calls loop and count*period stays 0, so Complete fires
		// only if end is 0 or less.
		period=0;
	}
	float timeStart;
	bool end_flag;
	NetworkManager manager;
	public IEnumerator run(){
		Log.e("DD","entered run");
		if (!init) {
			stopped=false;
			init=true;
			ecount=0;
			status=false;
			ccstatus=false;
			count=0;
			timeStart = Time.time;
			end_flag=false;
			yield return null;
		}
		
		while(true)
		{
			float dt=Time.time -timeStart;
			Log.e("DD",""+dt);
			// period/1000 is integer division: a period of 1500 gives 1 and 999 gives 0, so a
			// sub-second period calls loop on every wake.
			if(dt>=period/1000){
				loop();
				timeStart=Time.time;
				if(end_flag){
					Log.e("DD","endint the timer");
					break;
				}
			}
			

			// run wakes once a second whatever the period, so loop is called at most about once a
			// second.
			yield return new WaitForSeconds(1);
		}
	}
	public void start(){
		Log.e("DD","starting timer");
		manager.StartCoroutine(run());
	}
	public void loop(){
		
		count=count+1;
		// With period 1000 and end 5000, the fifth tick gives 5000 >= 5000, so Complete fires
		// then; ccstatus keeps it from firing again.
		if(count*period>=end&&!ccstatus){
			call.Complete(id);
			ccstatus=true;
		}
		if(status){
			ecount=ecount+1;
			if(ecount*period>=end_period){
				call.End(id);
				
			}
		}
		
		// After completion ecount also counts here, so when status is true as well it rises twice
		// per tick.
		if(ccstatus){
			ecount=ecount+1;
			
			if(ecount*period>=end_period){
				call.Cancel(id);
				end_flag=true;
			}
		}
		Log.e("ZZ","calling runtask "+count+":");
	
		if(!status){
			// Whole seconds left, clamped at 0; with end 5000, count 2 and period 1000 it is 3.
			int TimeCounter=(end-count*period)/1000;
			if(TimeCounter<0){
				TimeCounter=0;
			}
			// Once runTask returns true it is no longer called, and the End countdown starts.
			status=call.runTask(id,TimeCounter);
		}
	}
    /// <summary>
    /// Every callback receives the id given to the constructor, so one listener can tell several
    /// timers apart.
    /// </summary>
    public interface TimerInterface{
		void Complete(int id);
		void End(int id);
		void Cancel(int id);
		bool runTask(int id,int TimeCounter);
	}
}
