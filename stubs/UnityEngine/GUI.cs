// Stand-in for the Unity engine (not Unity's code): a text-mode IMGUI. A frame's screen is printed to stdout
// when it differs from the last one printed; a button shows as [caption], a horizontal group on one line.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// The line typed for this frame: a click on the first button with that caption.
		internal static string click;
		public static bool anyKey { get { return click != null; } }
	}

	public static class GUI
	{
		class Group
		{
			public bool horizontal;
			public List<string> items = new List<string>();
		}

		static List<string> lines = new List<string>();
		static readonly Stack<Group> groups = new Stack<Group>();
		static string printed;
		static bool clicked;

		internal static void begin()
		{
			lines = new List<string>();
			groups.Clear();
			clicked = false;
		}

		internal static void end()
		{
			while (groups.Count > 0) close();
			string screen = string.Join(Environment.NewLine, lines);
			if (screen == printed) return;
			printed = screen;
			Console.Out.WriteLine("=====");
			if (screen.Length > 0) Console.Out.WriteLine(screen);
			Console.Out.Flush();
		}

		internal static void add(string item)
		{
			if (groups.Count > 0) groups.Peek().items.Add(item);
			else lines.Add(item);
		}

		internal static void space()
		{
			if (groups.Count == 0 && lines.Count > 0 && lines[lines.Count - 1] != "") lines.Add("");
		}

		internal static void open(bool horizontal)
		{
			groups.Push(new Group() { horizontal = horizontal });
		}

		// A horizontal group is one line; a vertical group inside it is one item in parentheses.
		internal static void close()
		{
			Group g = groups.Pop();
			if (g.horizontal) add(string.Join(" ", g.items));
			else if (groups.Count > 0 && groups.Peek().horizontal) add("(" + string.Join(" ", g.items) + ")");
			else foreach (string item in g.items) add(item);
		}

		internal static bool button(string text)
		{
			add("[" + text + "]");
			if (clicked || Input.click != text) return false;
			clicked = true;
			return true;
		}

		public static void Label(Rect position, string text)
		{
			add(text);
		}

		public static bool Button(Rect position, string text)
		{
			return button(text);
		}
	}

	public static class GUILayout
	{
		public static void Label(string text) { GUI.add(text); }
		public static bool Button(string text) { return GUI.button(text); }

		// A blank line between lines; none inside a group.
		public static void Space(float pixels)
		{
			GUI.space();
		}

		public static void BeginHorizontal(string style) { GUI.open(true); }
		public static void EndHorizontal() { GUI.close(); }
		public static void BeginVertical(string style) { GUI.open(false); }
		public static void EndVertical() { GUI.close(); }
	}
}
