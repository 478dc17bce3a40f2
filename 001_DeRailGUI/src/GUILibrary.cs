/*
 * Captures every registered GUI and the current one's name so the set can be XML-saved, then
 * re-registers, initializes and reactivates them.
 */
using System.Collections.Generic;

namespace DeRailGUI
{
	public class GUILibrary
	{
		public List<GUI> GUIs = new List<GUI>();
		public string Active = "";

		public GUILibrary()
		{
			GUIs.AddRange(GUI.GetGUIs());
			if (GUI.Current != null)
			{
				Active = GUI.Current.Name;
			}
		}

		public void Instanciate()
		{
			foreach (GUI gui in GUIs)
			{
				GUI.AddGUI(gui);
			}

			foreach (GUI gui in GUIs)
			{
				gui.Initialize();
			}

			GUI.ActivateGUI(Active);
		}
	}
}
