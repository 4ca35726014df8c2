/*
 * Loads the product catalogue and its field settings from XML files in the app's personal folder
 * and fills the shared Global state from them. The settings file is read whole with XmlSerializer;
 * the product file is walked element by element so that each product becomes an id plus a
 * name-to-value dictionary. After both are read, Load builds the reference list, the volume list
 * and three display setting groups, all from Global.DataBaseSettings. It therefore has to run
 * after the settings file has been read, or after Global.DataBaseSettings has been set some other
 * way.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Linq;

namespace Velbera.Droid
{
    public class DataBase
    {
        private static readonly String path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public DataBase()
        {

        }

		/// <summary>
		/// Each file is optional. A missing file leaves the matching Global field as it was, and
		/// the later steps use whatever value is already there.
		/// </summary>
		public static void Load(string nameFileSettings, string nameFileDB)
        {
            if (File.Exists(Path.Combine(path, nameFileSettings)))
            {
                using var stream = new StreamReader(Path.Combine(path, nameFileSettings));
                Global.DataBaseSettings = (ItemDataSettingSettings)new XmlSerializer(typeof(ItemDataSettingSettings)).Deserialize(stream);
                stream.Close();
            }

            if (File.Exists(Path.Combine(path, nameFileDB)))
            {      
                using var stream = new StreamReader(Path.Combine(path, nameFileDB));
                var data = XDocument.Parse(stream.ReadToEnd());
                Global.DataProduct = new System.Collections.Generic.List<ItemDataProduct>();
                // Expects a root element named base whose prep children are the products. Each
                // child element of a prep becomes one dictionary entry, keyed by its local name.
                foreach (var prep in data.Element("base").Elements("prep")) 
                {
                    var product = new ItemDataProduct() { data = new System.Collections.Generic.Dictionary<string, string>() };
                    foreach (var item in prep.Elements()) 
                    {
                        if (item.Name.LocalName == "id")
                            product.id = item.Value;
                        else
                        {
                            if(product.data == null)
                                product.data = new System.Collections.Generic.Dictionary<string, string>();
                            
                            // A second urlhtml element in one product is stored as urlhtml2. Any
                            // other repeated element name, including a third urlhtml, makes
                            // Dictionary.Add throw, and this part of Load has no catch.
                            if (item.Name.LocalName == "urlhtml" && product.data.Keys.FirstOrDefault(x => x == "urlhtml") != null) 
                            {
                                product.data.Add("urlhtml2", item.Value);
                                continue;
                            }
                            product.data.Add(item.Name.LocalName, item.Value);
                        }
                    }
                    // Products with no reklama element get "0", so later code can read that key
                    // for every product.
                    if (!product.data.Keys.Contains("reklama")) 
                    {
                        product.data.Add("reklama", "0");
                    }
                    Global.DataProduct.Add(product);
                }
                stream.Close();
            }


            Global.ReferenceNormals = Helper.ToLocal(Global.DataProduct);

            try
            {
                // Creates one volume per option of the field with id type2. The index starts at 0,
                // so three options give titles numbered 0, 1 and 2, each with the option text in
                // lower case as the subtitle.
                Global.Volumes = new System.Collections.Generic.List<ItemVolume>();
                var types = Global.DataBaseSettings.Fields.Field.FirstOrDefault(x => x.Id == "type2").Options.Option;
                for (int i = 0; i < types.Count; i++)
                {
                    Global.Volumes.Add(new ItemVolume()
                    {
                        Title = String.Format("Том {0}:", i),
                        SubTitle = types[i].Text.ToLower()
                    });
                }

                // Replaces the whole settings object and keeps only the previous User. A null
                // Settings gives a null User.
                Global.Settings = new ItemSettings() { User = Global.Settings?.User };
                Global.Settings.SettingsShows =
                    new System.Collections.Generic.List<ItemSettingsShow>()
                    {
                        new ItemSettingsShow()
                        {
                            // The three groups are built in the same way, but each Select/ToList
                            // call creates its own cells, so switching IsShow in one view does not
                            // change the others. A field is shown by default only when its Default
                            // is exactly "1".
                            TypeView = ItemSettingsShowType.SettingsBrowerInfo,
                            Items = Global.DataBaseSettings.Fields.Field.Select(
                                x => new ItemSettingsShowCell()
                                {
                                Name = x.Name.UppercaseFirst(),
                                    groupType = x.Id,
                                    IsShow = x.Default == "1"
                                }).ToList()
                        },
                        new ItemSettingsShow()
                        {
                            TypeView = ItemSettingsShowType.SettingsTypeSearch,
                            Items = Global.DataBaseSettings.Fields.Field.Select(
                                x => new ItemSettingsShowCell()
                                {
                                Name = x.Name.UppercaseFirst(),
                                    groupType = x.Id,
                                    IsShow = x.Default == "1"
                                }).ToList()
                        },
                        new ItemSettingsShow()
                        {
                            TypeView = ItemSettingsShowType.SettingsInfoProduct,
                            Items = Global.DataBaseSettings.Fields.Field.Select(
                                x => new ItemSettingsShowCell()
                                {
                                Name = x.Name.UppercaseFirst(),
                                    groupType = x.Id,
                                    IsShow = x.Default == "1"
                                }).ToList()
                        }
                    };
            }
            catch (Exception e) 
            {
                // Any failure while building the volumes or the settings is only logged. Whatever
                // was assigned before the failure stays in Global.
                Console.WriteLine(e);
            }
        }
    }
}
