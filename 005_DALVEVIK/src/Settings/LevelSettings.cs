/*
 * Reads Content/Maps/Settings.txt into three parallel static lists, one entry per line, and serves
 * them by level index. Each line has the form "level:pace:r,g,b". The pace defaults to the level
 * name, and the colour defaults to blue. Out-of-range indexes give an empty string or black.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using Sprites;

namespace DALVEVIK.Settings
{
    public class LevelSettings
    {
        private static List<string> Levels = new List<string>();
        private static List<string> Paces = new List<string>();
        private static List<Color> BGColors = new List<Color>();

        public static void LoadSettings()
        {
            // A missing file leaves the lists as they were. Nothing here clears them, so each call
            // appends.
            if (!File.Exists(@"Content/Maps/Settings.txt"))
                return;

            Stream stream = null;
            try
            {
                stream = File.OpenRead(@"Content/Maps/Settings.txt");
                StreamReader reader = new StreamReader(stream);
                string[] pars;
                while (!reader.EndOfStream)
                {
                    pars = reader.ReadLine().Split(new char[1] { ':' });
                    // Split always gives at least one part, so every line, blank ones included,
                    // adds an entry. For example, "map1" gives level and pace "map1" with blue,
                    // and "map1:p1:255,0,0" gives red.
                    if (pars.Length > 0)
                    {
                        Levels.Add(pars[0]);
                        Paces.Add(pars.Length >= 2 ? pars[1] : pars[0]);
                        // A colour is parsed only when a line has exactly three parts.
                        BGColors.Add( pars.Length == 3 ? ParseColor(pars[2]) : Color.Blue );
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The stream is closed even when reading throws. Any exception ends reading
                // silently, and lines already read stay loaded.
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Needs three comma-separated integers; fewer parts throw IndexOutOfRangeException, and
        /// non-numbers throw FormatException.
        /// </summary>
        public static Color ParseColor(string text)
        {
            int r = 1, g = 1, b = 1;

            string[] pars = text.Split(new char[1] { ',' });
            r = int.Parse(pars[0]);
            g = int.Parse(pars[1]);
            b = int.Parse(pars[2]);

            return new Color(r, g, b);
        }

        public static string GetLevel(int index)
        {
            if (index < 0 || index >= Levels.Count)
                return "";

            return Levels[index];
        }

        public static string GetPace(int index)
        {
            if (index < 0 || index >= Paces.Count)
                return "";

            return Paces[index];
        }

        public static Color GetBGColor(int index)
        {
            // Black for an index with no entry, unlike the blue used for lines without a colour.
            if (index < 0 || index >= BGColors.Count)
                return Color.Black;

            return BGColors[index];
        }
        public static int NumLevels
        {
            get { return Levels.Count; }
        }
        public static int NumPaces
        {
            get { return Paces.Count; }
        }
    }
}
