/*
 * Saves and loads GUIs either as XML through XmlSerializer or in a compact binary form written by
 * each GUI's own Serialize method. XML needs every derived control type up front, so the shared
 * SupportedTypes list is filled from GUI.GetTypes before saving, or by SetupDefaultTypes before
 * loading while it is still empty. The binary path instead reads each object's full type name
 * first and rebuilds it through that type's BinaryReader constructor. Loaded GUIs are registered
 * with GUI.AddGUI; file errors are printed to the console and give null or no result.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Reflection;
using System.IO;
using System;
using System.Xml.Serialization;
using DeRailGUI.Controls;

namespace DeRailGUI
{
	/// <summary>
	/// Utility class for serialization and deserialization.
	/// Deserialization is just loading, while serialisation is saving...
	/// </summary>
	public class Serializer
	{
		/// <summary>
		/// Extra types handed to each XmlSerializer so it can write and read derived controls;
		/// shared by all save and load calls, and nothing here removes entries.
		/// </summary>
		protected static List<System.Type> SupportedTypes = new List<System.Type>();

		public static Type[] GetSupportedTypes()
		{
			return SupportedTypes.ToArray();
		}

		public static void SaveGUIToFile(GUI gui, string filename)
		{
			AddSupportedTypes(GUI.GetTypes());
			XmlSerializer serializer = new XmlSerializer(typeof (GUI), SupportedTypes.ToArray());

			FileStream file = null;

			try
			{
				file = File.Create(filename);
				serializer.Serialize(file, gui);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			finally
			{
				if (file != null)
				{
					file.Flush();
					file.Close();
				}
			}
		}

		public static void SaveGUIToCompressedFile(GUI gui, string filename)
		{
			AddSupportedTypes(GUI.GetTypes());

			Stream file = null;
			BinaryWriter writer = null;

			try
			{
				file = File.Create(filename);
				writer = new BinaryWriter(file);

				gui.Serialize(writer);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			finally
			{
				if (writer != null)
				{
					writer.Flush();
					writer.Close();
				}
			}
		}
		

		public static GUI LoadGUIFromFile(string filename)
		{
			if (SupportedTypes.Count == 0)
			{
				SetupDefaultTypes();
			}

			XmlSerializer serializer = new XmlSerializer(typeof (GUI), SupportedTypes.ToArray());

			FileStream file = null;
			GUI gui = null;

			try
			{
				file = File.OpenRead(filename);
				gui = (GUI) serializer.Deserialize(file);
				// The GUI is registered before it is returned; any exception in opening, parsing
				// or registering returns null instead.
				GUI.AddGUI(gui);
				return gui;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return null;
			}
			finally
			{
				if (file != null)
				{
					file.Close();
				}
			}
		}

		public static GUI LoadGUIFromCompressedFile(string filename)
		{
			if (SupportedTypes.Count == 0)
			{
				SetupDefaultTypes();
			}

			Stream file = null;
			BinaryReader reader = null;

			GUI gui = null;

			try
			{
				file = File.OpenRead(filename);
				reader = new BinaryReader(file);

				// The stream must start with the GUI's full type name, which DeserializeGUI reads
				// to pick the constructor.
				gui = DeserializeGUI(reader);
				GUI.AddGUI(gui);
				return gui;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return null;
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}

				if (file != null)
				{
					file.Close();
				}
			}


		}

		public static void SaveGUILibrary()
		{
			// Types are gathered before the serializer is built, because XmlSerializer fixes its
			// known types when it is created.
			AddSupportedTypes(GUI.GetTypes());
			XmlSerializer serializer = new XmlSerializer(typeof (GUILibrary), SupportedTypes.ToArray());

			FileStream file = null;
			GUILibrary library = new GUILibrary();
			
			try
			{
				// The library is always written to this fixed relative path, which LoadGUILibrary
				// reads back.
				file = File.Create("Content/GUI.xml");
				serializer.Serialize(file, library);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			finally
			{
				if (file != null)
					file.Close();
			}
		}

		public static void LoadGUILibrary()
		{
			// Like the single-GUI loaders, the default types are set up when none are registered.
			if (SupportedTypes.Count == 0)
			{
				SetupDefaultTypes();
			}

			XmlSerializer serializer = new XmlSerializer(typeof (GUILibrary), SupportedTypes.ToArray());

			FileStream file = null;
			GUILibrary library = null;

			try
			{
				file = File.OpenRead("Content/GUI.xml");
				library = (GUILibrary) serializer.Deserialize(file);
				// Instanciate registers, initializes and activates the stored GUIs, so a loaded
				// library takes effect at once.
				library.Instanciate();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			finally
			{
				if (file != null)
					file.Close();
			}
		}

		public static void AddSupportedTypes(Type type)
		{
			if (!SupportedTypes.Contains(type))
			{
				SupportedTypes.Add(type);
			}
		}

		public static void AddSupportedTypes(List<Type> types)
		{
			foreach (Type type in types)
			{
				if (!(SupportedTypes.Contains(type)))
				{
					SupportedTypes.Add(type);
				}
			}
		}

		public static GUIControl DeserializeControl(BinaryReader reader)
		{
			try
			{
				string typeName = reader.ReadString();
				// The name is a FullName as written by GUIControl.Serialize; the type must have a
				// public constructor taking a BinaryReader, which reads all remaining fields
				// itself.
				ConstructorInfo constructor = System.Type.GetType(typeName).GetConstructor(new Type[] {typeof (BinaryReader)});

				return (GUIControl) (constructor.Invoke(new Object[] {reader}));
			}
			catch(Exception)
			{
				// An unknown type, a missing constructor or a read error yields null, and the
				// parent's reader constructor leaves such a child out.
				return null;
			}
		}

		public static GUI DeserializeGUI(BinaryReader reader)
		{
			try
			{
				string typeName = reader.ReadString();
				ConstructorInfo constructor = System.Type.GetType(typeName).GetConstructor(new Type[] { typeof(BinaryReader) });

				return (GUI)(constructor.Invoke(new Object[] { reader }));
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static void SetupDefaultTypes()
		{
			// Registers the built-in GUI and control types.
			SupportedTypes.Add(typeof(GUI));
			SupportedTypes.Add(typeof(GUIControl));
			SupportedTypes.Add(typeof(GUIButton));
			SupportedTypes.Add(typeof(GUITexture));
			SupportedTypes.Add(typeof(GUILabel));
			SupportedTypes.Add(typeof(GUIBox));
		}
	}
}
