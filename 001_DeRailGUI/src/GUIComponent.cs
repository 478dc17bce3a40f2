using DeRail_2D;
using DeRail_2D.Components;

namespace DeRailGUI
{
	/// <summary>
	/// Standard GUI Component to attach to the gameloop. Make it the last component so all other stuff has updated already...
	/// </summary>
	public class GUIComponent : SystemComponent
	{
		private static GUIComponent instance;

		public static GUIComponent Instance
		{
			get
			{
				if (instance == null)
					instance = new GUIComponent();
				return instance;
			}
		}

		protected GUIComponent()
		{
			// The GUI keeps updating while the game is paused, so pause menus still respond.
			IgnorePauseOnUpdate = true;
		}

		protected override void UpdateLogic(float deltaTime, bool guide, bool paused)
		{
			if (GUI.Current != null)
			{
				GUI.Current.Update(deltaTime);
			}
		}

		protected override void DrawLogic(float deltaTime, bool guide, bool paused)
		{
			if (GUI.Current != null)
			{
				GUI.Current.Draw(deltaTime);
			}
		}

		public override void InitializeGame()
		{
			// Runs after the other components, so the GUI is drawn on top and updated from their
			// latest state.
			DeRailGame.Instance.AddPostDrawComponent(this);
			DeRailGame.Instance.AddPostUpdateComponent(this);
		}
	}
}
