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
                foreach (var book in data.Element("base").Elements("prep")) 
                {
                    var item1 = new ItemDataProduct() { data = new System.Collections.Generic.Dictionary<string, string>() };
                    foreach (var item in book.Elements()) 
                    {
                        if (item.Name.LocalName == "id")
                            item1.id = item.Value;
                        else
                        {
                            if(item1.data == null)
                                item1.data = new System.Collections.Generic.Dictionary<string, string>();
                            
                            if (item.Name.LocalName == "urlhtml" && item1.data.Keys.FirstOrDefault(x => x == "urlhtml") != null) 
                            {
                                item1.data.Add("urlhtml2", item.Value);
                                continue;
                            }
                            item1.data.Add(item.Name.LocalName, item.Value);
                        }
                    }
                    if (!item1.data.Keys.Contains("reklama")) 
                    {
                        item1.data.Add("reklama", "0");
                    }
                    Global.DataProduct.Add(item1);
                }
                stream.Close();
            }


            Global.ReferenceNormals = Helper.ToLocal(Global.DataProduct);

            try
            {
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

                Global.Settings = new ItemSettings() { User = Global.Settings?.User };
                Global.Settings.SettingsShows =
                    new System.Collections.Generic.List<ItemSettingsShow>()
                    {
                        new ItemSettingsShow()
                        {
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
                Console.WriteLine(e);
            }
        }
    }
}
