using System;
using System.Collections.Generic;

namespace DeRailGUI
{
	/// <summary>
	/// A manager that stores GUIDelegates and that gives their names...
	/// This is mostly used when serializing GUIs so they still have their events attached to the controls...
	/// </summary>
	public class GUIDelegateManager
	{
		/// <summary>
		/// Kept as two maps so a name can be found from a delegate when saving and a delegate from
		/// a name when loading; both are filled together.
		/// </summary>
		private static Dictionary<string, GUIDelegate> Delegates = new Dictionary<string, GUIDelegate>();
		private static Dictionary<GUIDelegate, string> Keys = new Dictionary<GUIDelegate, string>();

		private static Dictionary<string, GUIGUIDelegate> GUIDelegates = new Dictionary<string, GUIGUIDelegate>();
		private static Dictionary<GUIGUIDelegate, string> GUIKeys = new Dictionary<GUIGUIDelegate, string>();

		public static bool DefaultGUIDelegate = false;

		public static bool Add(string name, GUIDelegate guidelegate)
		{
			if (guidelegate == null)
				return false;

			// The first delegate under a name wins; later ones are refused. The same delegate
			// under a second name is found by both names and keeps its first name.
			if (Delegates.ContainsKey(name))
				return false;

			Delegates.Add(name, guidelegate);
			if (!Keys.ContainsKey(guidelegate))
				Keys.Add(guidelegate, name);

			return true;
		}

		public static GUIDelegate Get(string name)
		{
			if (String.IsNullOrEmpty(name))
				return null;

			if (Delegates.ContainsKey(name))
				return Delegates[name];

			// When enabled, an unknown name gets a placeholder that prints the name, so loaded
			// screens keep their event name even without a handler.
			if (DefaultGUIDelegate)
			{
				string nameCopy = name;
				GUIDelegate placeholder = delegate(Controls.GUIControl control) { Console.WriteLine(nameCopy); };
				Add(nameCopy, placeholder);
				// Recurses once; the placeholder was just added, so the lookup now succeeds.
				return Get(name);
			}

			return null;
		}

		public static string GetName(GUIDelegate guidelegate)
		{
			// An empty string means no handler; Get maps an empty name back to null.
			if (guidelegate == null)
				return "";

			if (Keys.ContainsKey(guidelegate))
				return Keys[guidelegate];

			return "";
		}

		public static bool DefaultGUIGUIDelegate = false;

		public static bool GUIAdd(string name, GUIGUIDelegate guidelegate)
		{
			if (guidelegate == null)
				return false;

			if (GUIDelegates.ContainsKey(name))
				return false;

			GUIDelegates.Add(name, guidelegate);
			if (!GUIKeys.ContainsKey(guidelegate))
				GUIKeys.Add(guidelegate, name);

			return true;
		}

		public static GUIGUIDelegate GUIGet(string name)
		{
			if (String.IsNullOrEmpty(name))
				return null;

			if (GUIDelegates.ContainsKey(name))
				return GUIDelegates[name];

			// Same placeholder behaviour as Get, for handlers taking a whole GUI.
			if (DefaultGUIGUIDelegate)
			{
				string nameCopy = name;
				GUIGUIDelegate placeholder = delegate(GUI gui) { Console.WriteLine(nameCopy); };
				GUIAdd(nameCopy, placeholder);
				return GUIGet(name);
			}

			return null;
		}

		public static string GUIGetName(GUIGUIDelegate guidelegate)
		{
			if (guidelegate == null)
				return "";

			if (GUIKeys.ContainsKey(guidelegate))
				return GUIKeys[guidelegate];

			return "";
		}

	}
}
