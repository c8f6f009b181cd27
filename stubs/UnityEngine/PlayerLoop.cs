// Stand-in for the Unity engine (not Unity's code): the frame loop, about 30 frames a second.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForEndOfFrame : YieldInstruction { }

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float wakeAt;
		internal bool stopped;
	}

	public static class PlayerLoop
	{
		internal static readonly List<Component> starting = new List<Component>();
		// Work handed to the main thread by the network's threads, run at the start of a frame.
		internal static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();
		static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		static List<Coroutine> waiting = new List<Coroutine>();
		static List<Coroutine> endOfFrame = new List<Coroutine>();
		internal static bool quit;

		// Runs frames until Application.Quit; each line of stdin is one click.
		public static void Run()
		{
			Thread reader = new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Enqueue(line.Trim()); });
			reader.IsBackground = true;
			reader.Start();
			while (!quit)
			{
				float begin = Time.clock;
				Frame();
				int rest = 33 - (int)((Time.clock - begin) * 1000);
				if (rest > 0) Thread.Sleep(rest);
			}
			Network.Disconnect();
		}

		public static void Frame()
		{
			Time.frameStart();
			string click;
			Input.click = lines.TryDequeue(out click) ? click : null;
			Action work;
			while (mainThread.TryDequeue(out work)) Guard(work);
			foreach (Component c in starting.ToArray())
			{
				starting.Remove(c);
				Call(c, "Start");
			}
			foreach (Component c in Components()) Call(c, "Update");
			List<Coroutine> due = waiting;
			waiting = new List<Coroutine>();
			foreach (Coroutine co in due)
				if (co.wakeAt > Time.time) waiting.Add(co);
				else Step(co);
			GUI.begin();
			// OnGUI runs once a frame here; Unity calls it once per GUI event, with at least a
			// layout and a repaint pass.
			foreach (Component c in Components()) Call(c, "OnGUI");
			GUI.end();
			while (endOfFrame.Count > 0)
			{
				List<Coroutine> ends = endOfFrame;
				endOfFrame = new List<Coroutine>();
				foreach (Coroutine co in ends) Step(co);
			}
		}

		static List<Component> Components()
		{
			List<Component> all = new List<Component>();
			foreach (GameObject go in GameObject.scene.ToArray()) all.AddRange(go.components);
			return all;
		}

		static void Call(Component c, string name)
		{
			MethodInfo m = c.GetType().GetMethod(name, Object.AnyInstance, null, Type.EmptyTypes, null);
			if (m != null) Object.Invoke(c, m, null);
		}

		internal static void Guard(Action work)
		{
			try { work(); }
			catch (Exception e) { Debug.LogError(e); }
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine() { owner = owner, routine = routine };
			Step(co);
			return co;
		}

		internal static void Stop(MonoBehaviour owner)
		{
			foreach (Coroutine co in waiting.ToArray()) if (co.owner == owner) co.stopped = true;
			foreach (Coroutine co in endOfFrame.ToArray()) if (co.owner == owner) co.stopped = true;
		}

		// Runs a coroutine to its next yield and files it by what it waits for.
		static void Step(Coroutine co)
		{
			if (co.stopped) return;
			bool more = false;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogError(e); }
			if (!more) return;
			object wait = co.routine.Current;
			if (wait is WaitForEndOfFrame)
			{
				endOfFrame.Add(co);
				return;
			}
			// Any other yielded value, a nested Coroutine included, resumes it next frame; Unity
			// would wait for a yielded coroutine to finish.
			co.wakeAt = wait is WaitForSeconds ? Time.time + ((WaitForSeconds)wait).seconds : 0;
			waiting.Add(co);
		}
	}
}
