// Stand-in for an Xbox 360 controller, which this machine does not have: an SDL2 virtual game
// controller driven by the keyboard and by tests. MonoGame sees it as a connected pad (at
// PlayerIndex.One when no real pad is there). The GamerServicesComponent stand-in attaches it and
// sets it every update; the keys are listed in the README.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Input
{
    internal static class VirtualGamePad
    {
        // The SDL that MonoGame has loaded, so the pad is attached to the game's own SDL.
        private const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] private static extern IntPtr SDL_GetError();

        /// <summary>
        /// The pad's buttons in SDL's game controller order (A B X Y Back Guide Start LeftStick
        /// RightStick LeftShoulder RightShoulder DPadUp DPadDown DPadLeft DPadRight).
        /// </summary>
        private static readonly Buttons[] sdlButtons = {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

        /// <summary>
        /// The keys for the buttons and triggers; the sticks are read in Update. The guide button
        /// has no key (there is no guide overlay).
        /// </summary>
        private static readonly Dictionary<Keys, Buttons> keyButtons = new Dictionary<Keys, Buttons> {
            { Keys.Space, Buttons.A }, { Keys.Back, Buttons.B }, { Keys.Escape, Buttons.B },
            { Keys.X, Buttons.X }, { Keys.Y, Buttons.Y }, { Keys.Tab, Buttons.Back }, { Keys.Enter, Buttons.Start },
            { Keys.F, Buttons.LeftStick }, { Keys.G, Buttons.RightStick },
            { Keys.Q, Buttons.LeftShoulder }, { Keys.E, Buttons.RightShoulder },
            { Keys.D1, Buttons.LeftTrigger }, { Keys.D3, Buttons.RightTrigger },
            { Keys.I, Buttons.DPadUp }, { Keys.K, Buttons.DPadDown }, { Keys.J, Buttons.DPadLeft }, { Keys.L, Buttons.DPadRight } };

        private static readonly object sync = new object();
        private static Buttons held;
        private static Vector2 heldLeftStick, heldRightStick;

        private static IntPtr joystick;

        /// <summary>
        /// Attaches the pad unless a pad is already connected at PlayerIndex.One. Call it after the
        /// game has initialised SDL (from a component's Initialize). Without a usable SDL it writes
        /// why and the game runs without the pad.
        /// </summary>
        public static void Attach()
        {
            // A new game has a new SDL: a pad attached for an earlier game went with its SDL.
            joystick = IntPtr.Zero;
            if (GamePad.GetState(PlayerIndex.One).IsConnected)
                return;
            try
            {
                int index = SDL_JoystickAttachVirtual(1 /* game controller */, 6, 15, 0);
                if (index >= 0)
                    joystick = SDL_JoystickOpen(index);
                if (joystick == IntPtr.Zero)
                    Console.WriteLine("The virtual gamepad could not be attached: " + Marshal.PtrToStringAnsi(SDL_GetError()));
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                Console.WriteLine("The virtual gamepad is not available: " + e.Message);
            }
        }

        /// <summary>
        /// Sets the pad from the keyboard and what the tests hold. SDL applies it when it next
        /// pumps its events, so the game sees it from the next frame.
        /// </summary>
        public static void Update()
        {
            if (joystick == IntPtr.Zero)
                return;
            KeyboardState keyboard = Keyboard.GetState();
            Buttons buttons = 0;
            foreach (KeyValuePair<Keys, Buttons> key in keyButtons)
                if (keyboard.IsKeyDown(key.Key))
                    buttons |= key.Value;
            Vector2 left = Direction(keyboard, Keys.Left, Keys.Right, Keys.Down, Keys.Up);
            Vector2 right = Direction(keyboard, Keys.A, Keys.D, Keys.S, Keys.W);
            lock (sync)
            {
                buttons |= held;
                left = Vector2.Clamp(left + heldLeftStick, -Vector2.One, Vector2.One);
                right = Vector2.Clamp(right + heldRightStick, -Vector2.One, Vector2.One);
            }

            for (int i = 0; i < sdlButtons.Length; i++)
                SDL_JoystickSetVirtualButton(joystick, i, (byte)((buttons & sdlButtons[i]) != 0 ? 1 : 0));
            // SDL's stick Y points down, MonoGame's up.
            SDL_JoystickSetVirtualAxis(joystick, 0, Axis(left.X));
            SDL_JoystickSetVirtualAxis(joystick, 1, Axis(-left.Y));
            SDL_JoystickSetVirtualAxis(joystick, 2, Axis(right.X));
            SDL_JoystickSetVirtualAxis(joystick, 3, Axis(-right.Y));
            // SDL maps a trigger's whole axis, -32768 to 32767, onto released to fully pressed.
            SDL_JoystickSetVirtualAxis(joystick, 4, Axis((buttons & Buttons.LeftTrigger) != 0 ? 1 : -1));
            SDL_JoystickSetVirtualAxis(joystick, 5, Axis((buttons & Buttons.RightTrigger) != 0 ? 1 : -1));
        }

        /// <summary>
        /// An SDL axis value for -1 to 1, scaled as MonoGame scales it back.
        /// </summary>
        private static short Axis(float value)
        {
            return (short)(value < 0 ? value * 32768 : value * 32767);
        }

        private static Vector2 Direction(KeyboardState keyboard, Keys left, Keys right, Keys down, Keys up)
        {
            return new Vector2((keyboard.IsKeyDown(right) ? 1 : 0) - (keyboard.IsKeyDown(left) ? 1 : 0),
                               (keyboard.IsKeyDown(up) ? 1 : 0) - (keyboard.IsKeyDown(down) ? 1 : 0));
        }

        /// <summary>
        /// For tests: holds the buttons down (with the keyboard's) until released. The triggers
        /// pressed as buttons are held fully down.
        /// </summary>
        internal static void Press(Buttons buttons)
        {
            lock (sync)
                held |= buttons;
        }

        internal static void Release(Buttons buttons)
        {
            lock (sync)
                held &= ~buttons;
        }

        /// <summary>
        /// For tests: holds a stick (-1 to 1 each way, Y up) until set back to zero.
        /// </summary>
        internal static void SetLeftStick(Vector2 position)
        {
            lock (sync)
                heldLeftStick = position;
        }

        internal static void SetRightStick(Vector2 position)
        {
            lock (sync)
                heldRightStick = position;
        }
    }
}
