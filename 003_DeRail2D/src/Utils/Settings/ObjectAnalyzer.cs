/*
 * Loads plain-text settings into an object's public fields through reflection. ReadSettingsFile
 * turns each line into tokens, with the name first and the values after it, and joins indented
 * lines onto the line above. ReadObject maps field names to FieldInfo. FillObjectWithSettings
 * matches each token line to a field and converts the values by the field's type, covering arrays,
 * vectors, rectangles, enums and other convertible types. Unknown or bad lines are skipped, so the
 * remaining lines still load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using System.IO;
using System.Globalization;

namespace DeRail_2D.Utils.Settings
{
    public class ObjectAnalyzer
    {
        public ObjectAnalyzer()
        {

        }

        /// <summary>
        /// The invariant culture makes number parsing independent of the machine's locale, so 1.5
        /// reads as one and a half everywhere.
        /// </summary>
        public static CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// A line splits at both '=' and ',', so the name and each value become separate tokens.
        /// </summary>
        protected static char[] seperators = new char[2]{'=', ','};

        /// <summary>
        /// Type.GetFields with no flags returns the public fields. When two fields share a name,
        /// the first one listed is kept.
        /// </summary>
        public static Dictionary<string, FieldInfo> ReadObject(Type type)
        {
            var objfields = type.GetFields();

            var settings = new Dictionary<string, FieldInfo>(objfields.Count());

            foreach (var field in objfields)
            {
                if (!settings.ContainsKey(field.Name))
                {
                    settings.Add(field.Name, field);
                }
            }

            return settings;
        }

        public static List<string[]> ReadSettingsFile(string filename)
        {
            var settings = new List<string[]>();

            // An empty name gives no settings.
            if (filename == "") return settings;

            Stream fs = null;
            StreamReader sr = null;

            string[] parts;

            bool tocontinue = false;

            // Any failure, such as a missing file, ends reading quietly and returns the lines
            // gathered so far.
            try
            {
                fs = File.OpenRead(filename);

                sr = new StreamReader(fs);

                while(!sr.EndOfStream)
                {
                    // Empty tokens are dropped, so an empty line, or one holding only separators,
                    // gives no tokens and is skipped.
                    parts = sr.ReadLine().Split(seperators, StringSplitOptions.RemoveEmptyEntries);

                    //Blank Line
                    if (parts.Count() == 0)
                        continue;

                    // Set up for line continue in the Value = One, Two, Three part
                    if(parts.Count() > 0 && parts[0].Length > 0)
                        if (parts[0][0] == ' ' || parts[0][0] == '\t')
                            tocontinue = true;
                        else
                            tocontinue = false;
                    else
                        tocontinue = false;

                    // Trimming comes after the indentation test, since it strips the leading space
                    // or tab that marks a continuation. Quote characters are removed as well.
                    for (int i = 0; i < parts.Count(); i++)
                    {
                        parts[i] = parts[i].Trim().Replace("\"", "");
                    }

                    // A continuation needs a previous line; a first line that is indented stands alone.
                    if (tocontinue && settings.Count() > 0)
                    {
                        // Concat our line with the previous line, so we can handle our continue stuffs
                        string[] newline = settings[settings.Count() - 1].Concat(parts).ToArray();

                        // The previous entry is replaced by the joined array and keeps its place
                        // at the end of the list.
                        settings.RemoveAt(settings.Count() - 1);

                        settings.Add(newline);

                        continue;
                    }
                    settings.Add(parts);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }

            return settings;
        }

        /// <summary>
        /// Needs a public parameterless constructor on the type. The new instance is filled and
        /// returned as object.
        /// </summary>
        public static object FillObjectWithSettings(Type type, string filename)
        {
            object obj = type.GetConstructor(new Type[0]).Invoke(new object[0]);
            FillObjectWithSettings(ref obj, filename);
            return obj;
        }

        /// <summary>
        /// Parses with the invariant culture and is used for float arrays and vector components.
        /// </summary>
        protected static float tofloat(string s)
        {
            return Convert.ToSingle(s, Culture);
        }

        /// <summary>
        /// Fields not named in the file keep their current values.
        /// </summary>
        public static void FillObjectWithSettings(ref object obj, string settingsFile)
        { 
            var settings = ReadObject(obj.GetType());

            var lines = ReadSettingsFile(settingsFile);

            FieldInfo info;
            Type type;
            string[] strings;
            float[] floats;
            int[] ints;
            double[] doubles;
            foreach(string[] line in lines)
            {
                // The first token is the field name, matched case-sensitively against the
                // dictionary.
                if (!settings.ContainsKey(line[0]))
                {
                    Console.WriteLine("WARNING: Could not find " + line[0]);
                    continue;
                }
                // Any conversion error on a line, including a name with no value, is swallowed,
                // and that field keeps its old value. Types not handled below, such as bool, int
                // or string, go through Convert.ChangeType on the first value token.
                try
                {
                    info = settings[line[0]];

                    // Array fields take every token after the name, so a name with no values gives
                    // an empty array. Element types other than string, float, double and int are
                    // skipped.
                    if (info.FieldType.HasElementType)
                    {
                        type = info.FieldType.GetElementType();

                        if (Type.GetType("System.String") == type)
                        {
                            strings = new string[line.Count() - 1];
                            for (int x = 1; x < line.Count(); x++)
                            {
                                strings[x - 1] = (line[x]);
                            }
                            info.SetValue(obj, strings);
                            continue;
                        }

                        if (Type.GetType("System.Single") == type)
                        {
                            floats = new float[line.Count() - 1];
                            for (int x = 1; x < line.Count(); x++)
                            {
                                floats[x - 1] = (tofloat(line[x]));
                            }
                            info.SetValue(obj, floats);
                            continue;
                        }

                        if (Type.GetType("System.Double") == type)
                        {
                            doubles = new double[line.Count() - 1];
                            for (int x = 1; x < line.Count(); x++)
                            {
                                doubles[x - 1] = (Convert.ToDouble(line[x], Culture));
                            }
                            info.SetValue(obj, doubles);
                            continue;
                        }

                        // Unlike the float and double arrays, ints are parsed with the current
                        // culture.
                        if (Type.GetType("System.Int32") == type)
                        {
                            ints = new int[line.Count() - 1];
                            for (int x = 1; x < line.Count(); x++)
                            {
                                ints[x - 1] = (Convert.ToInt32(line[x]));
                            }
                            info.SetValue(obj, ints);
                            continue;
                        }

                        continue;
                    }
                    else
                    {
                        // Vector and Rectangle fields need one token per component. With too few
                        // tokens the field is left unchanged, and extra tokens are ignored.
                        if (typeof(Vector2) == info.FieldType)
                        {
                            if (line.Count() < 3)
                            { }
                            else
                            {
                                info.SetValue(obj, new Vector2(tofloat(line[1]), tofloat(line[2])));
                            }
                            continue;
                        }

                        if (typeof(Vector3) == info.FieldType)
                        {
                            if (line.Count() < 4)
                            { }
                            else
                            {
                                info.SetValue(obj, new Vector3(tofloat(line[1]), tofloat(line[2]), tofloat(line[3])));
                            }
                            continue;
                        }

                        if (typeof(Vector4) == info.FieldType)
                        {
                            if (line.Count() < 5)
                            { }
                            else
                            {
                                info.SetValue(obj, new Vector4(tofloat(line[1]), tofloat(line[2]), tofloat(line[3]), tofloat(line[4])));
                            }
                            continue;
                        }

                        // Tokens are read as X, Y, Width and Height, in that order.
                        if(typeof(Rectangle) == info.FieldType)
                        {
                            if (line.Count() < 5)
                            { }
                            else
                            {
                                info.SetValue(obj, new Rectangle(Convert.ToInt32(line[1]), Convert.ToInt32(line[2]), Convert.ToInt32(line[3]), Convert.ToInt32(line[4])));
                            }
                            continue;
                        }

                        // Only the first value token is used, parsed case-sensitively as an enum
                        // member name or number.
                        if(info.FieldType.IsEnum)
                        {
                            info.SetValue(obj, Enum.Parse(info.FieldType, line[1]));
                            continue;
                        }

                    }

                    //boolean
                    info.SetValue(obj, Convert.ChangeType(line[1], info.FieldType, CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                }
            }
            
        }
    }
}
