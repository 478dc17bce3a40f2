using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace DeRailInput
{
    public delegate void PlayerDisconnectedDelegate(PlayerIndex index);
    /// <summary>
    /// Helper class that simulates input as a keyboard
    /// </summary>
    public class InputHelper
    {
        /// <summary>
        /// Created lazily on first access; the constructor is private so all callers share one set
        /// of pad states.
        /// </summary>
        private static InputHelper instance;
        public bool HasSelectedIndex;
         
        public PlayerIndex PlayerIndex;
        public PlayerDisconnectedDelegate OnPlayerDisconnect;

        public static InputHelper Instance
        {
            get {
                if (instance == null)
                {
                    instance = new InputHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns the number of gamepads connected
        /// </summary>
        public int NumConnected
        {
            get {
                int result = 0;
                for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; ++playerIndex)
                {
                    // Reads the live pad states rather than the cached GPState, so the count can
                    // differ from what the last Refresh saw.
                    if (GamePad.GetState(playerIndex).IsConnected)
                        result++;
                }
                return result;
            }
        }
        

        //Map these between first use and game start to let players choose if they want to use game pads or keyboard/use multiple pads
        public GamePadState[] GPState = new GamePadState[4];
        /// <summary>
        /// Holds the states read on the previous Refresh, so every Pressed/Released check compares
        /// two consecutive frames.
        /// </summary>
        public GamePadState[] PreviousGPState = new GamePadState[4];
        /// <summary>
        /// Stick axes run from -1 to 1; a direction counts only past 0.3 either way, so small drift
        /// near centre is ignored.
        /// </summary>
        public Vector2 StickDeadSpot = new Vector2(0.3f, 0.3f);

        private InputHelper()
        {
            PlayerIndex = PlayerIndex.One;
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
            {
                // At construction GPState is still default, so the previous state starts
                // disconnected with all buttons up; a button held at startup counts as pressed on
                // the first check.
                PreviousGPState[(int)i] = GPState[(int)i];
                GPState[(int)i] = GamePad.GetState(i);
            }
        }

        /// <summary>
        /// Selects the player index for the game. If no controllers are connected the default of Player 1 is chosen.
        /// Otherwise the first gamepad to press any button in the supplied list is selected.
        /// Once a player is selected the index of the player remains the same until SelectPlayerIndex is called again, even if players are added or removed.
        /// </summary>
        /// <param name="buttons">The list of buttons that trigger player selection</param>
        /// <returns>True if a player index has been selected, false if no players were connected or no buttons were pressed</returns>
        public bool SelectPlayerIndex(List<Buttons> buttons)
        {
            // With no pads connected this falls back to player one but reports false and leaves
            // HasSelectedIndex unchanged.
            if (NumConnected == 0)
            {
                PlayerIndex = PlayerIndex.One;
                return false;
            }
            else
            {
                // Pads are scanned from One to Four and buttons in list order, so if two pads
                // press on the same frame the lower index wins.
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
                {
                    // Uses the state from the last Refresh, so Refresh must run each frame or a
                    // press is never seen.
                    if (GPState[(int)i].IsConnected)
                    {
                        foreach(Buttons b in buttons)
                        {
                            if (IsButtonPressed(b, i))
                            {
                                PlayerIndex = i;
                                HasSelectedIndex = true;
                                return true;
                            }
                        }
                    }
                }
                // An empty list or no fresh press this frame returns false and keeps the current
                // PlayerIndex.
                return false;
            }
        }

        /// <summary>
        /// Selects the player index for the game. If no controllers are connected the default of Player 1 is chosen.
        /// Otherwise the first gamepad to press the supplied button is selected.
        /// Once a player is selected the index of the player remains the same until SelectPlayerIndex is called again, even if players are added or removed.
        /// </summary>
        /// <param name="button">The button that triggers player selection</param>
        /// <returns>True if a player index has been selected, false if no players were connected or no button was pressed</returns>
        public bool SelectPlayerIndex(Buttons button)
        {
            if (NumConnected == 0)
            {
                PlayerIndex = PlayerIndex.One;
                return false;
            }
            else
            {
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
                {
                    // Only a press on this exact frame selects; a button already held since the
                    // last frame does not.
                    if (GPState[(int)i].IsConnected && IsButtonPressed(button, i))
                    {
                        PlayerIndex = i;
                        HasSelectedIndex = true;
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Manually sets the player index.
        /// </summary>
        /// <param name="playerindex">The player index to use</param>
        public void SelectPlayerIndex(PlayerIndex playerindex)
        {
            // Unlike the other overloads this does not set HasSelectedIndex.
            PlayerIndex = playerindex;
        }

        /// <summary>
        /// Gets the current state of the gamepad
        /// </summary>
        public virtual void Refresh()
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
            {
                // Previous must be copied before the new read; reversing these two lines would
                // make current and previous equal and no press or release would ever be detected.
                PreviousGPState[(int)i] = GPState[(int)i];
                GPState[(int)i] = GamePad.GetState(i);
                // Fires only on the frame a pad goes from connected to disconnected, so a handler
                // runs once per disconnect rather than every frame the pad is missing.
                if (!GPState[(int)i].IsConnected && PreviousGPState[(int)i].IsConnected)
                {
                    if (OnPlayerDisconnect != null)
                        OnPlayerDisconnect(i);
                }
            }
        }

         /// <summary>
        /// Updates the helper state
        /// </summary>
        public void Update()
        {
            Refresh();
        }

        //Simulate Arrow Keys pressed down
        public bool IsLeft()
        {
            return IsLeft(PlayerIndex);
        }

        public bool IsLeft(PlayerIndex i)
        {
            // True while held; the stick and D-pad are combined, so either one alone is enough.
            return (GPState[(int)i].ThumbSticks.Left.X < -StickDeadSpot.X || IsButtonDown(Buttons.DPadLeft, i));
        }

        public bool IsRight()
        {

            return IsRight(PlayerIndex);
        }

        public bool IsRight(PlayerIndex i)
        {
            return (GPState[(int)i].ThumbSticks.Left.X > StickDeadSpot.X || IsButtonDown(Buttons.DPadRight, i));
        }

        public bool IsUp()
        {
            return IsUp(PlayerIndex);
        }

        public bool IsUp(PlayerIndex i)
        {
            return (GPState[(int)i].ThumbSticks.Left.Y > StickDeadSpot.Y || IsButtonDown(Buttons.DPadUp, i));
        }

        public bool IsDown()
        {
            return IsDown(PlayerIndex);
        }

        public bool IsDown(PlayerIndex i)
        {
            return (GPState[(int)i].ThumbSticks.Left.Y < -StickDeadSpot.Y || IsButtonDown(Buttons.DPadDown, i));
        }

        //Simlate Arrow Keys pressed
        public bool IsLeftPressed()
        {
            return IsLeftPressed(PlayerIndex);
        }

        public bool IsLeftPressed(PlayerIndex i)
        {
            // Fires on the frame the stick crosses the dead zone. A value exactly at -0.3 last
            // frame counts as neither side, so the press is missed for that frame.
            return ((GPState[(int)i].ThumbSticks.Left.X < -StickDeadSpot.X && PreviousGPState[(int)i].ThumbSticks.Left.X > -StickDeadSpot.X) || IsButtonPressed(Buttons.DPadLeft, i));
        }

        public bool IsRightPressed()
        {
            return IsRightPressed(PlayerIndex);
        }

        public bool IsRightPressed(PlayerIndex i)
        {
            return ((GPState[(int)i].ThumbSticks.Left.X > StickDeadSpot.X && PreviousGPState[(int)i].ThumbSticks.Left.X < StickDeadSpot.X) || IsButtonPressed(Buttons.DPadRight, i));
        }

        public bool IsUpPressed()
        {
            return IsUpPressed(PlayerIndex);
        }

        public bool IsUpPressed(PlayerIndex i)
        {
            return ((GPState[(int)i].ThumbSticks.Left.Y > StickDeadSpot.Y && PreviousGPState[(int)i].ThumbSticks.Left.Y < StickDeadSpot.Y) || IsButtonPressed(Buttons.DPadUp, i));
        }

        public bool IsDownPressed()
        {
            return IsDownPressed(PlayerIndex);
        }

        public bool IsDownPressed(PlayerIndex i)
        {
            return ((GPState[(int)i].ThumbSticks.Left.Y < -StickDeadSpot.Y && PreviousGPState[(int)i].ThumbSticks.Left.Y > -StickDeadSpot.Y) || IsButtonPressed(Buttons.DPadDown, i));
        }

        //Simulate Arrow Keys released
        public bool IsLeftReleased()
        {
            return IsLeftReleased(PlayerIndex);
        }

        public bool IsLeftReleased(PlayerIndex i)
        {
            // Mirror of IsLeftPressed: the stick moved from past -0.3 back inside the dead zone,
            // or the D-pad button came up this frame.
            return ((GPState[(int)i].ThumbSticks.Left.X > -StickDeadSpot.X && PreviousGPState[(int)i].ThumbSticks.Left.X < -StickDeadSpot.X) || IsButtonReleased(Buttons.DPadLeft, i));
        }

        public bool IsRightReleased()
        {
            return IsRightReleased(PlayerIndex);
        }

        public bool IsRightReleased(PlayerIndex i)
        {
            return ((GPState[(int)i].ThumbSticks.Left.X < StickDeadSpot.X && PreviousGPState[(int)i].ThumbSticks.Left.X > StickDeadSpot.X) || IsButtonReleased(Buttons.DPadRight, i));
        }

        public bool IsUpReleased()
        {
            return IsUpReleased(PlayerIndex);
        }

        public bool IsUpReleased(PlayerIndex i)
        {
            return ((GPState[(int)i].ThumbSticks.Left.Y < StickDeadSpot.Y && PreviousGPState[(int)i].ThumbSticks.Left.Y > StickDeadSpot.Y) || IsButtonReleased(Buttons.DPadUp, i));
        }

        public bool IsDownReleased()
        {
            return IsDownReleased(PlayerIndex);
        }

        public bool IsDownReleased(PlayerIndex i)
        {
            return ((GPState[(int)i].ThumbSticks.Left.Y > -StickDeadSpot.Y && PreviousGPState[(int)i].ThumbSticks.Left.Y < -StickDeadSpot.Y) || IsButtonReleased(Buttons.DPadDown, i));
        } 

        //Button pressed and held down
        public bool IsButtonDown(Buttons button)
        {
            return IsButtonDown(button, PlayerIndex);
        }

        public bool IsButtonDown(Buttons button, PlayerIndex i)
        {
            return GPState[(int)i].IsButtonDown(button);
        }

        public bool IsButtonUp(Buttons button)
        {
            return IsButtonUp(button, PlayerIndex);
        }

        public bool IsButtonUp(Buttons button, PlayerIndex i)
        {
            return GPState[(int)i].IsButtonUp(button);
        }

        //Button pressed
        public bool IsButtonPressed(Buttons button)
        {
            return IsButtonPressed(button, PlayerIndex);
        }

        public bool IsButtonPressed(Buttons button, PlayerIndex i)
        {
            // Down now and up last frame, so this is true for only one frame per press.
            return GPState[(int)i].IsButtonDown(button) && PreviousGPState[(int)i].IsButtonUp(button);
        }

        //Button released
        public bool IsButtonReleased(Buttons button)
        {
            return IsButtonReleased(button, PlayerIndex);
        }

        public bool IsButtonReleased(Buttons button, PlayerIndex i)
        {
            // Up now and down last frame, so this is true for only one frame per release.
            return GPState[(int)i].IsButtonUp(button) && PreviousGPState[(int)i].IsButtonDown(button);
        }

        
    }
}
