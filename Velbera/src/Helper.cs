/*
 * Converts deserialized data records into local display items and defines XML-mapped settings and
 * filter types. Each list overload projects its items through the matching single-item ToLocal,
 * and each converter catches exceptions, returning an empty list or a default-constructed item
 * instead of throwing. Element names and enum member names on the settings types form the stored
 * XML format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml;
using System.Xml.Serialization;

namespace Velbera
{
    public static class Helper
    {
        /// <summary>
        /// Projects each element through ToLocal; a null list makes Select throw, which is caught
        /// and becomes an empty list.
        /// </summary>
        public static List<T> ToLocal<T>(this List<T> items) where T :new()
        {
            try
            {
                return items.Select(ToLocal).ToList();
            }
            catch (Exception)
            {

                return new List<T>();
            }

        }
        /// <summary>
        /// Uppercases only the first character using the current culture, so "abc" becomes "Abc";
        /// null and empty strings come back unchanged.
        /// </summary>
        public static string UppercaseFirst(this string s)
        {
            return string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);
        }
        /// <summary>
        /// Returns a new default-constructed T; the incoming item is not read.
        /// </summary>
        public static T ToLocal<T>(this T item) where T : new()
        {
            try
            {
                return new T();
            }
            catch (Exception)
            {

                return new T();
            }

        }
        /// <summary>
        /// The single-item converter catches its own failures, so this catch only turns a null list
        /// into an empty one.
        /// </summary>
        public static List<ItemProduct> ToLocal(this List<ItemDataProduct> items)
        {
            try
            {
                return items.Select(ToLocal).ToList();
            }
            catch (Exception)
            {
                
                return new List<ItemProduct>();
            }
            
        }

        /// <summary>
        /// Number is 42 for id "42" and 0 for null or blank ids. A non-numeric id such as "4a", a
        /// missing "title" or "type2" key, or a null item throws, and the catch returns a default
        /// ItemProduct instead of a partly filled one.
        /// </summary>
        public static ItemProduct ToLocal(this ItemDataProduct item)
        {
            try
            {
                return new ItemProduct()
                {
                    Number = !string.IsNullOrEmpty(item.id) & !string.IsNullOrWhiteSpace(item.id) ? int.Parse(item.id) : 0,
                    Title = item.data != null ? item.data["title"] : string.Empty,
                    SubTitle = item.data != null ? item.data["type2"] : string.Empty,
                    Info = item.data,
                    Favorite = false
                };
            }
            catch (Exception)
            {
                return new ItemProduct();
            }
        }

        public static List<ItemSpeshal> ToLocal(this List<ItemReklama> items)
        {
            try
            {
                return items.Select(ToLocal).ToList();
            }
            catch (Exception)
            {
                return new List<ItemSpeshal>();
            }
        }

        /// <summary>
        /// Copies Id, Title and Content unchanged; a null item is caught and replaced by a default
        /// ItemSpeshal.
        /// </summary>
        public static ItemSpeshal ToLocal(this ItemReklama item)
        {
            try
            {
                return new ItemSpeshal()
                {
                    Number = item.Id,
                    Title = item.Title,
                    TitleSub = item.Content
                };
            }
            catch (Exception)
            {

                return new ItemSpeshal();
            }
        }
    }
    public class ItemFilter
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        public List<string> ListValue { get; set; }
        public ItemFilterType TypeEdit { get; set; }
    }

    [XmlRoot(ElementName = "SettingsShow")]
    public class ItemSettingsShow
    {
        [XmlElement(ElementName = "TypeView")]
        public ItemSettingsShowType TypeView { get; set; }
        /// <summary>
        /// XmlElement on a list makes XmlSerializer write each cell as a repeated Items element
        /// directly under SettingsShow, with no wrapper element.
        /// </summary>
        [XmlElement(ElementName = "Items")]
        public List<ItemSettingsShowCell> Items { get; set; }
    }
    /// <summary>
    /// XmlSerializer stores enum values by member name, so renaming a member breaks existing XML.
    /// </summary>
    public enum ItemSettingsShowType
    {
        SettingsBrowerInfo,
        SettingsTypeSearch,
        SettingsInfoProduct
    }

    [XmlRoot(ElementName = "Item")]
    public class ItemSettingsShowCell
    {
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "grouptype")]
        public string groupType { get; set; }
        [XmlElement(ElementName = "isshow")]
        public bool IsShow { get; set; }
    }
    public enum ItemFilterType
    {
        Section1,
        Section2,
        Combox,
        ComboxWithVal,
        EditText,
        Date,
        incDate,
        endDate
    }
}
