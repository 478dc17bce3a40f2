// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (Xbox LIVE guide, marketplace and
// sign-in), which MonoGame does not have and which is not rebuilt here. There is no guide
// overlay, the game is unpaid (trial mode), the marketplace buys nothing and the keyboard input
// answers at once with its default text. Its component also runs the stand-in gamepad
// (VirtualGamePad.cs).
using System;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static bool isTrialMode = true;

        /// <summary>
        /// The guide overlay never shows.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// True: the game is not bought. Only a test may change it.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        internal static void SetTrialModeForTest(bool trialMode)
        {
            isTrialMode = trialMode;
        }

        /// <summary>
        /// There is no marketplace: nothing is bought and trial mode stays.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace is not available; the game stays in trial mode.");
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            return CompletedAsyncResult.Complete(callback, state, defaultText);
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)((CompletedAsyncResult)result).Value;
        }
    }

    /// <summary>
    /// The platform component of the gamer services. Here it also runs the stand-in gamepad
    /// (VirtualGamePad), as the game adds this component and nothing else of the platform.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            VirtualGamePad.Attach();
        }

        public override void Update(GameTime gameTime)
        {
            VirtualGamePad.Update();
            base.Update(gameTime);
        }
    }
}
