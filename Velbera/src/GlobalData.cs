/*
 * Keeps the app's shared state in static members of Global and declares the XML-serializable model
 * classes that this state holds. The state covers service endpoints, the one HttpClient,
 * registration reference lists, settings, loaded data and the favorites list. LoadData must run
 * first, because it creates the HttpClient that every WebData request uses and sets the device
 * type. WebData and DataInit fill most of the lists and settings from server replies. The
 * favorites helpers create ReferenceFavorite on first use and identify products by Number only,
 * while ItemProduct maps its Info dictionary onto repeated Info elements so it can pass through
 * XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Net.Http;

namespace Velbera
{
    public static class Global
    {
        // API connection
        public static string APILink = "https://portal.example/api.php";
        public static string APIDB = "https://catalog.example/mapihandbooks.php"; 
        public static string APIRestore = "https://portal.example/passremind.html";
        public static string APIBuyKey = "https://catalog.example/saleproduct.html";
        public static string APIPush = "https://push.example/device.php";

        /// <summary>
        /// Holds this default until LoadData replaces it with the caller's value.
        /// </summary>
        public static string Devicetype = "mobileDevice";

        // global connect to database
        public const string db = "pia";
        
        /// <summary>
        /// Null until LoadData runs. WebData's GetAsync and PostAsync calls go through this
        /// instance, so a request made before LoadData throws inside the callers' try blocks and
        /// they report failure.
        /// </summary>
        public static HttpClient WebClient { get; set; }

        // регионы для регистрации
        public static List<ItemCheck> Regions { get; set; }

        // градация для пользователя
        public static List<ItemCheck> KindOfActivityLivestocks { get; set; }
        
        // должность в хозяйтсве
        public static List<ItemCheck> KindOfActivityCrops { get; set; }

        // должность в компании или ассоциации
        public static List<ItemCheck> KindOfActivityAnys { get; set; }

        // объемы продукции в кг
        public static List<ItemVolume> Volumes { get; set; }

        // активатор для параметров
        public static List<ItemProduct> ReferenceNormals { get; set; }

        // данные по избранному
        public static List<ItemProduct> ReferenceFavorite { get; set; }

        public static List<ItemSpeshal> Speshals { get; set; }

        public static ItemSettings Settings { get; set; }

        public static ItemDataBase DataBase { get; set; }

        public static ItemDataSettingSettings DataBaseSettings { get; set; }

        public static List<ItemDataProduct> DataProduct { get; set; }

        public static List<ItemReklama> DataReklama { get; set; }

        /// <summary>
        /// запуск инициализации
        /// </summary>
        /// <param name="devicetype"></param>
        public static void LoadData(string devicetype)
        {
            // Each call creates a new client and replaces the previous one in WebClient.
            WebClient = new HttpClient();
            Devicetype = devicetype;
        }

        // временное хранение данных регистрации
        public static object CacheForm { get; set; }

        // иднтификатор устройства
        public static string DeviceId { get; set; }

        /// <summary>
        /// кеш последнего действия - пуше
        /// </summary>
        public static ItemRequsetPush cacheData { get; set; }

        /// <summary>
        /// управление избранными
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool ReferenceFavoriteAdd(ItemProduct item)
        {
            // Any exception is caught and reported as false, for example one from a null item once
            // the list has entries.
            try
            {
                if (ReferenceFavorite == null)
                    ReferenceFavorite = new List<ItemProduct>();
                // Matched by Number, like Remove and Check, so a copy of a stored product is not
                // added again.
                if (ReferenceFavorite.FirstOrDefault(x => x.Number == item.Number) == null)
                    ReferenceFavorite.Add(item);
                // Also true when a product with the same Number was already stored and nothing was
                // added.
                return true;
            }
            catch
            {
                return false;
            }        
        }

        public static bool ReferenceFavoriteRemove(ItemProduct item)
        {
            try
            {
                if (ReferenceFavorite == null)
                    ReferenceFavorite = new List<ItemProduct>();

                // The stored entry may be a different instance from item. Only the first entry
                // with that Number is removed, and Add never inserts a second one.
                var favor = ReferenceFavorite.FirstOrDefault(x => x.Number == item.Number);
                if (favor != null)
                    ReferenceFavorite.Remove(favor);

                // Also true when no stored product had that Number.
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool ReferenceFavoriteCheck(ItemProduct item)
        {
            try
            {
                // Even a plain check creates the empty list as a side effect.
                if (ReferenceFavorite == null)
                    ReferenceFavorite = new List<ItemProduct>();

                return ReferenceFavorite.FirstOrDefault(x => x.Number == item.Number) != null;
            }
            catch
            {
                return false;
            }       
        }

        /// <summary>
        /// encode utf 8 to b 64
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string EncodeTo64(string text)
        {
            // WebData uses this to wrap JSON payloads in form fields. For example, "Hi" becomes
            // bytes 0x48 0x69 and then "SGk=". A null text throws from GetBytes.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }
    }

    [XmlRoot(ElementName = "Product")]
    public class ItemProduct
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances when reading.
        /// </summary>
        public ItemProduct() { }

        /// <summary>
        /// Инит по списку
        /// </summary>
        public ItemProduct(ItemProduct item)
        {
            Number = item.Number;
            Title = item.Title;
            SubTitle = item.SubTitle;
            Description = item.Description;
            // Info is shared, not duplicated: both products reference the same dictionary, so
            // editing one product's Info changes the other's.
            Info = item.Info;
            Favorite = item.Favorite;
        }

        [XmlElement(ElementName = "Number")]
        public int Number { get; set; }

        [XmlElement(ElementName = "Title")]
        public string Title { get; set; }

        [XmlElement(ElementName = "SubTitle")]
        public string SubTitle { get; set; }

        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// XmlSerializer cannot serialize a Dictionary, so it skips this one and writes InfoList
        /// in its place, one Info element a pair.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> Info { get; set; }

        /// <summary>
        /// An array, not a List: XmlSerializer fills a List through its getter, which here is a
        /// copy, but assigns an array through the setter, which rebuilds Info.
        /// </summary>
        [XmlElement(ElementName = "Info")]
        public ItemInfoPair[] InfoList
        {
            // A new array is built on every read. For example, Info {"Color": "red"} yields one
            // element written as <Info Key="Color" Value="red" />, and a null Info writes no Info
            // elements.
            get { return Info?.Select(x => new ItemInfoPair { Key = x.Key, Value = x.Value }).ToArray(); }
            // A null array sets Info to null. Two Info elements with the same Key make
            // ToDictionary throw ArgumentException, which fails the whole deserialization.
            set { Info = value?.ToDictionary(x => x.Key, x => x.Value); }
        }

        [XmlElement(ElementName = "Favorite")]
        public bool Favorite { get; set; }
    }

    public class ItemInfoPair
    {
        [XmlAttribute(AttributeName = "Key")]
        public string Key { get; set; }

        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }
    }

    [XmlRoot(ElementName = "volume")]
    public class ItemVolume
    {
        public ItemVolume() { }

        [XmlElement(ElementName = "title")]
        public string Title { get; set; }

        [XmlElement(ElementName = "subtitle")]
        public string SubTitle { get; set; }
    }

    public class ItemUpdate
    {
        public ItemUpdate() { }

        public int Version { get; set; }

        public DateTime Date { get; set; }

        public int LisDay { get; set; }
    }


    [XmlRoot(ElementName = "settings")]
    public class ItemSettings
    {
        public ItemSettings() { }
        /// <summary>
        /// Filled by WebData.PostAuth and PostRegistrationKey from the app_id attribute of the
        /// server's status element.
        /// </summary>
        [XmlElement(ElementName = "App_id")]
        public int App_id { get; set; }

        [XmlElement(ElementName = "db_loaded")]
        public bool db_loaded { get; set; }

        [XmlElement(ElementName = "SettingsShows")]
        public List<ItemSettingsShow> SettingsShows { get; set; }

        [XmlElement(ElementName = "user")]
        public ItemUser User { get; set; }
    }

    public class ItemSpeshal
    {
        public ItemSpeshal() { }

        public string Title { get; set; }

        public string TitleSub { get; set; }

        public string Number { get; set; }
    }

    #region классы
    [XmlRoot(ElementName = "settings")]
    public class ItemUser
    {
        public ItemUser() { }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "Region")]
        public ItemCheck Region { get; set; }

        [XmlElement(ElementName = "KindOfActivityLivestock")]
        public List<ItemCheck> KindOfActivityLivestock { get; set; }

        [XmlElement(ElementName = "KindOfActivityCrop")]
        public List<ItemCheck> KindOfActivityCrop { get; set; }

        [XmlElement(ElementName = "KindOfActivityAny")]
        public List<ItemCheck> KindOfActivityAny { get; set; }
    }

    [XmlRoot(ElementName = "check")]
    public class ItemCheck
    {
        public ItemCheck() { }

        [XmlAttribute(AttributeName = "Number")]
        public int Number { get; set; }

        /// <summary>
        /// Name is the element's text, while Number and Alternative are attributes, so a region
        /// serializes as &lt;Region Number="3"&gt;text&lt;/Region&gt; inside ItemUser.
        /// </summary>
        [XmlText]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Alternative")]
        public string Alternative { get; set; }

        /// <summary>
        /// Selection state lives only in memory and is never written to or read from XML; DataInit
        /// leaves it false.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected { get; set; }
    }
    #endregion
}
