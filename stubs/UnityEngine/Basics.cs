// Stand-in for the Unity engine (not Unity's code): log, time, application and the value types the scripts use.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("ERROR " + message);
		}
	}

	public static class Time
	{
		static readonly Stopwatch watch = Stopwatch.StartNew();
		internal static float clock { get { return (float)watch.Elapsed.TotalSeconds; } }
		// Seconds since the start, read at the start of the frame.
		public static float time { get; private set; }
		internal static void frameStart() { time = clock; }
	}

	public static class Application
	{
		public static void Quit()
		{
			PlayerLoop.quit = true;
		}
	}

	public static class SleepTimeout
	{
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// Here a plain field that nothing reads; in Unity, setting it changes when the device's
		/// screen may dim.
		/// </summary>
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 operator *(Vector3 v, float d) { return new Vector3(v.x * d, v.y * d, v.z * d); }
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public static Quaternion identity { get { return new Quaternion() { w = 1 }; } }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}
}
