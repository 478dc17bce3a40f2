using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DALVEVIK.Session;

namespace DALVEVIK
{
	namespace SaveGame
	{
		/// <summary>
		/// Encapsulates all information the player can choose to save.
		/// </summary>
		class SaveGame
		{
            /// <summary>
            /// Singleton current save.
            /// </summary>
            public static SaveGame Current
            {
                // Lazily creates an empty save on first access, so Current is never null for
                // callers; a successful Load replaces it.
                get
                {
                    if (current == null)
                        NewSave();
                    return current;
                }
            } 
            public static SaveGame current = null;

            /// <summary>
            /// Stores the high scores.
            /// </summary>
            public List<HighScoreEntry> NormalHighScore = new List<HighScoreEntry>(10);

			/// <summary>
            /// Constructor for a new save game.
            /// </summary>
            protected SaveGame()
            {

            }

            /// <summary>
            /// Constructor for loading a savegame.
            /// </summary>
            /// <param name="r">The reader belonging to the savestream.</param>
            protected SaveGame(BinaryReader r)
            {
                // Loading writes straight into a fresh play session, so the saved combo, points
                // and level become the active session state.
                PlaySession session = PlaySession.NewSession();
                // Field order must match Save exactly: best combo, total points, current level,
                // then the high-score count and entries.
                session.BestCombo = r.ReadInt32();
                session.TotalPoints = r.ReadInt32();
                session.CurrentLevel = r.ReadInt32();

                // The count comes from the stream; a corrupt or short stream throws here or in the
                // entry reader, and Load swallows that.
                int count = r.ReadInt32();
                for(int i = 0; i < count; i++)
                {
                    NormalHighScore.Add(new HighScoreEntry(r));
                }

                // Only reached if every read succeeded, so a failed load leaves the previous
                // current save in place.
                current = this;
            }

            /// <summary>
            /// Creates a new savegame.
            /// </summary>
            /// <returns>The new savegame.</returns>
            public static SaveGame NewSave()
            {
                current = new SaveGame();
                return current;
            }

            /// <summary>
            /// Add a new entry to the highscore when possible (some contention used, so it does not have to be full)
            /// </summary>
            /// <param name="name">The name to add to the highscore.</param>
            /// <param name="session">The session with the current score and combo.</param>
            /// <returns>True when succesfully added to the highscore, false otherwise.</returns>
            public bool AddScore(string name, PlaySession session)
            {
                // Sorting first puts the lowest kept score at index 9, so the comparison below
                // tests against the weakest entry.
                NormalHighScore.Sort();
                // A new score enters if the list has room, or if it strictly beats the tenth
                // place; a tie with the tenth is rejected.
                if (NormalHighScore.Count < 10 || NormalHighScore[9].Score < session.TotalPoints)
                {
                    HighScoreEntry entry = new HighScoreEntry(name, session.CurrentLevel, session.TotalPoints, session.BestCombo);

                    // When full, the tenth entry is overwritten instead of appended, keeping the
                    // list at ten.
                    if (NormalHighScore.Count < 10)
                        NormalHighScore.Add(entry);
                    else
                        NormalHighScore[9] = entry;

                    // Re-sort so the new entry moves to its ranked position, highest score first.
                    NormalHighScore.Sort();

                    //find the location of the entry to display in the end screen
                    GUIFactory.HighscoreNewEntryNum = -1;
                    // Equals on the struct compares all fields, so an earlier identical entry
                    // (same name, level, score, combo) would be found first.
                    for (int i = 0; i < NormalHighScore.Count; i++)
                        if (NormalHighScore[i].Equals(entry))
                        {
                            GUIFactory.HighscoreNewEntryNum = i;
                            break;
                        }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Retrieves the highscore as a List of HighScoreEntrys
            /// </summary>
            /// <returns>The highscore.</returns>
            public List<HighScoreEntry> GetHighscore()
            {
                // Returns the live list, not a copy; callers that change it change the save.
                return NormalHighScore;
            }

			/// <summary>
			/// Used when loading a save game from storage.
			/// </summary>
			public static bool Load(Stream stream)
			{
                bool succes = false;
				
				// Any read error counts as a failed load, and the stream is closed either way.
				try
				{ new SaveGame(new BinaryReader(stream)); succes = true; }
				catch(Exception) { }
				finally { stream.Close(); }

                return succes;
            }

			/// <summary>
			/// Used when saving the current game to storage.
			/// </summary>
			public bool Save(Stream stream)
			{
                bool succes = false;
                // Saving stays true while writing; exit code waits on this flag.
                Saving = true;
                BinaryWriter w = new BinaryWriter(stream);
                PlaySession session = PlaySession.Current;

                // Writes the same fields in the same order the loading constructor reads them.
                w.Write(session.BestCombo);
                w.Write(session.TotalPoints);
                w.Write(session.CurrentLevel);

                w.Write(NormalHighScore.Count);
                for (int i = 0; i < NormalHighScore.Count; i++)
                    NormalHighScore[i].Save(w);

                stream.Close();
                Saving = false;
                succes = true;

                return succes;
            }

            /// <summary>
            /// Whether a save is pending.
            /// </summary>
            public bool Saving = false;

            /// <summary>
            /// Structure for an entry in the highscore.
            /// </summary>
            public struct HighScoreEntry : IComparable<HighScoreEntry>
            {
                /// <summary>
                /// Amount of points in the best combo of this entry.
                /// </summary>
                public int Combo;
                
                /// <summary>
                /// Total score of this entry.
                /// </summary>
                public int Score;

                /// <summary>
                /// Last reached level of this entry.
                /// </summary>
                public int Level;

                /// <summary>
                /// Name of this entry.
                /// </summary>
                public string Name;

                /// <summary>
                /// Constructor for a new entry.
                /// </summary>
                /// <param name="name">Name of this entry (defaults to "" when set to null).</param>
                /// <param name="level">Level to save with this entry.</param>
                /// <param name="score">Total score of this entry.</param>
                /// <param name="combo">Best combo of this entry.</param>
                public HighScoreEntry(string name, int level, int score, int combo)
                {
                    // Field order here sets the record layout: combo, score, level, then a
                    // length-prefixed name string.
                    Combo = combo;
                    Score = score;
                    Level = level;

                    if (name != null)
                        Name = name;
                    else
                        Name = "";
                }

                /// <summary>
                /// Create a highscore entry from a binaryreader.
                /// </summary>
                /// <param name="r">The reader.</param>
                public HighScoreEntry(BinaryReader r)
                {
                    Combo = r.ReadInt32();
                    Score = r.ReadInt32();
                    Level = r.ReadInt32();
                    Name = r.ReadString();
                }

                /// <summary>
                /// Save this highscore entry to a binarywriter.
                /// </summary>
                /// <param name="w">The writer.</param>
                public void Save(BinaryWriter w)
                {
                    w.Write(Combo);
                    w.Write(Score);
                    w.Write(Level);
                    w.Write(Name);
                }

                /// <summary>
                /// Sorts by score, then by combo on a tie, both descending; e.g. scores 500 and 300
                /// give result 1, negated to -1, so 500 comes first.
                /// </summary>
                int IComparable<HighScoreEntry>.CompareTo(HighScoreEntry other)
                {
                    int result = Score.CompareTo(other.Score);

                    if (result == 0)
                        result = Combo.CompareTo(other.Combo);

                    //for a sane list order descending, so higher positions are higher in the list
                    //so higher scores should come before (lower in the list) lower scores, which would return a positive number.
                    return -result;
                }
            }
		}
	}
}
