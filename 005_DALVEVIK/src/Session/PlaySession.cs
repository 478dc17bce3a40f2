/*
 * Holds the current play's points, best combo and level in a lazily created singleton, and
 * NewSession replaces it with a fresh one. At the end of a run, AddToHighscore opens the Guide
 * keyboard for a name. NameResult then cuts the name short, removes characters the font cannot
 * draw and stores the score through SaveGame. The static Saving flag is true while that name input
 * is pending.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using DeRailInput;
using DALVEVIK.SaveGame;
using DeRail_2D.Components.Content;

namespace DALVEVIK.Session
{
    public class PlaySession
    {
        private static PlaySession current;
        public static PlaySession Current
        {
            get
            {
                if (current == null)
                    current = new PlaySession();
                return current;
            }
        }

        /// <summary>
        /// A score qualifies when the normal table has fewer than 10 entries or when it beats the
        /// entry at index 9.
        /// </summary>
        public bool IsHighscore { get { return (SaveGame.SaveGame.Current.NormalHighScore.Count < 10 || SaveGame.SaveGame.Current.NormalHighScore[9].Score < TotalPoints); } }
        private bool addedtohighscore;

        public static PlaySession NewSession()
        {
            current = new PlaySession();

            return Current;
        }

        public int TotalPoints;
        public int BestCombo;

        public int CurrentLevel = -1;

        protected PlaySession()
        {
        }

        public void AddToHighscore()
        {
            if (!addedtohighscore && IsHighscore)
            {
                Saving = true;
                Guide.BeginShowKeyboardInput(InputHelper.Instance.PlayerIndex, "Highscore Name",
                                              "Name",
                                              "", new System.AsyncCallback(NameResult), null);
            }

            // Set even when the score does not qualify, so a session prompts at most once.
            addedtohighscore = true;
        }

        protected void NameResult(System.IAsyncResult res)
        {
            string name = Guide.EndShowKeyboardInput(res);
            // A null result becomes empty, and longer names are cut to 5 characters before
            // filtering.
            if (name == null)
                name = "";

            else if (name.Length > 5)
                name = name.Substring(0, 5);
            SaveGame.SaveGame.Current.AddScore(RemoveInvalid(name, FontProvider.Get("D3Globalism_15")), this);
            Saving = false;
        }

        /// <summary>
        /// Keeps only characters the SpriteFont can render; for example, a font without 'é' turns
        /// "Zoé" into "Zo". Null text gives an empty string.
        /// </summary>
        public static string RemoveInvalid(string text, SpriteFont font)
        {
            if (text == null)
                return "";
            string validText = "";
            for (int i = 0; i < text.Length; i++)
                if (font.Characters.Contains(text[i]))
                    validText += text[i];
            return validText;
        }

        public static bool Saving;
    }
}
