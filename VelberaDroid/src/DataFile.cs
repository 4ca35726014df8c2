/*
 * Saves the shared Global state as XML files in the app's personal folder and reads it back, and
 * also writes raw bytes or text and loads images from a piapic subfolder. SaveAll writes six
 * objects under fixed names, and DataBaseLoad reads the same six names back into the same Global
 * fields, so the two must keep the same names and types. Every public method catches its own
 * exceptions and logs them to the console; the file operations report failure by returning false
 * or null, or by doing nothing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Android.Content;
using Android.Graphics;
using Path = System.IO.Path;

namespace Velbera.Droid
{
    public static class DataFile
    {
        public static readonly String path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public static bool FileExists (string pathFile)
		{
			try
			{
				return File.Exists(pathFile);
			}
			catch (Exception e)
			{
				Console.WriteLine("File not found Error:\r\n" + e);
				return false;
			}
		}

		/// <summary>
		/// The serializer is built from the runtime type of data and the file is written as name
		/// plus ".xml". A null data throws on GetType, which is caught, so the method returns
		/// false.
		/// </summary>
		private static bool FileSave (object data, string name)
		{
			try
			{
				var serializer = new XmlSerializer(data.GetType());
				using var stream = new StreamWriter(Path.Combine(path, name + ".xml"));
				serializer.Serialize(stream, data);
				stream.Close();
				Console.WriteLine(name + " success save");
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("FileSave Error:\r\n" + e);
				return false;
			}
		}

		/// <summary>
		/// FileSave catches its own errors, so a failure on one object does not stop the others
		/// from being saved. The true/false results are not checked.
		/// </summary>
		public static void SaveAll ()
		{
			try
			{
				FileSave(Global.ReferenceNormals,  "ReferenceNormals");
				FileSave(Global.ReferenceFavorite, "ReferenceFavorite");
				FileSave(Global.Settings,  		   "Settings");
				FileSave(Global.DataBase,  		   "DataBase");
				FileSave(Global.DataBaseSettings,  "DataBaseSettings");
				FileSave(Global.DataProduct,  	   "DataProduct");
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public static void SaveOnlySettings ()
		{
			try
			{
				FileSave(Global.Settings,  "Settings");
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public static void SaveOnlyFavorite()
		{
			try
			{
				FileSave(Global.ReferenceFavorite, "ReferenceFavorite");
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		/// <summary>
		/// The log line prints the folder, not the full file path.
		/// </summary>
		public static void SaveFileBytes (string filename, byte[] data)
		{
			try
			{
				File.WriteAllBytes(System.IO.Path.Combine(path, filename), data);
				Console.WriteLine("File success save by path: " + path);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public static void SaveFileString (string filename, string data)
		{
			try
			{
				File.WriteAllText(System.IO.Path.Combine(path, filename), data);
				Console.WriteLine("File success save by path: " + path);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		/// <summary>
		/// Reads the six files that SaveAll writes and skips any that do not exist. If one file
		/// fails, the rest are not read and the method returns false, but the fields read before
		/// the failure keep their new values.
		/// </summary>
		public static bool DataBaseLoad()
		{
			try
			{
				if (File.Exists(Path.Combine(path, "ReferenceNormals.xml")))
				{
					using var stream = new StreamReader(Path.Combine(path, "ReferenceNormals.xml"));

					// An empty instance is created only so that GetType() has an object to call
					// on. The deserialized result then replaces it.
					if (Global.ReferenceNormals == null)
						Global.ReferenceNormals = new System.Collections.Generic.List<ItemProduct>();

					Global.ReferenceNormals = (System.Collections.Generic.List<ItemProduct>)new XmlSerializer(Global.ReferenceNormals.GetType()).Deserialize(stream);
					stream.Close();
				}

				if (File.Exists(Path.Combine(path, "ReferenceFavorite.xml")))
				{
					using var stream = new StreamReader(Path.Combine(path, "ReferenceFavorite.xml"));

					if (Global.ReferenceFavorite == null)
						Global.ReferenceFavorite = new System.Collections.Generic.List<ItemProduct>();

					Global.ReferenceFavorite = (System.Collections.Generic.List<ItemProduct>)new XmlSerializer(Global.ReferenceFavorite.GetType()).Deserialize(stream);
					stream.Close();
				}

				if (File.Exists(Path.Combine(path, "Settings.xml")))
				{
					using var stream = new StreamReader(Path.Combine(path, "Settings.xml"));

					if (Global.Settings == null)
						Global.Settings = new ItemSettings();

					Global.Settings = (ItemSettings)new XmlSerializer(Global.Settings.GetType()).Deserialize(stream);
					stream.Close();
				}

				if (File.Exists(Path.Combine(path, "DataBase.xml")))
				{
					using var stream = new StreamReader(Path.Combine(path, "DataBase.xml"));

					if (Global.DataBase == null)
						Global.DataBase = new ItemDataBase();

					Global.DataBase = (ItemDataBase)new XmlSerializer(Global.DataBase.GetType()).Deserialize(stream);
					stream.Close();
				}

				if (File.Exists(Path.Combine(path, "DataBaseSettings.xml")))
				{
					using var stream = new StreamReader(Path.Combine(path, "DataBaseSettings.xml"));

					if (Global.DataBaseSettings == null)
						Global.DataBaseSettings = new ItemDataSettingSettings();

					Global.DataBaseSettings = (ItemDataSettingSettings)new XmlSerializer(Global.DataBaseSettings.GetType()).Deserialize(stream);
					stream.Close();
				}

				if (File.Exists(Path.Combine(path, "DataProduct.xml")))
				{
					using var stream = new StreamReader(Path.Combine(path, "DataProduct.xml"));

					if (Global.DataProduct == null)
						Global.DataProduct = new System.Collections.Generic.List<ItemDataProduct>();

					Global.DataProduct = (System.Collections.Generic.List<ItemDataProduct>)new XmlSerializer(Global.DataProduct.GetType()).Deserialize(stream);
					stream.Close();
				}

				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("DataBaseLoad Error:\r\n" + e);
				return false;
			}
		}

		/// <summary>
		/// Looks only in the piapic subfolder of the personal folder. Returns null when the file is
		/// missing, when it cannot be decoded, or when any exception occurs.
		/// </summary>
		public static Bitmap LoadImage(String fullname)
		{
			try
			{
				var extpath = System.IO.Path.Combine(System.IO.Path.Combine(DataFile.path, "piapic"), fullname);

				if (File.Exists(extpath))
				{
					var bitmap = BitmapFactory.DecodeFile(extpath);

					if (bitmap != null)
					{
						return bitmap;
					}
				}

				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}
    }
}
