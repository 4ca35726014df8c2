/*
 * Declares the XmlSerializer shapes for the base descriptor, a product record and the reklama
 * list. Fields are kept as raw strings, so conversions such as parsing product ids happen in the
 * Helper converters.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Velbera
{
    [XmlRoot(ElementName = "base")]
    public class ItemDataBase
    {
        [XmlElement(ElementName = "version")]
        public string Version { get; set; }
        [XmlElement(ElementName = "verdate")]
        public string Verdate { get; set; }
        [XmlElement(ElementName = "getsettings")]
        public string Getsettings { get; set; }
        [XmlElement(ElementName = "getbase")]
        public string Getbase { get; set; }
        [XmlElement(ElementName = "app")]
        public string App { get; set; }
        [XmlElement(ElementName = "getapp")]
        public string Getapp { get; set; }


    }

    [XmlRoot(ElementName = "product")]
    public class ItemDataProduct
    {
        [XmlElement(ElementName = "id")]
        public string id { get; set; }
        /// <summary>
        /// ToLocal reads the "title" and "type2" keys from here; a null dictionary gives empty
        /// strings for both.
        /// </summary>
        [XmlElement(ElementName = "data")]
        public Dictionary<string, string> data { get; set; }
    }


    [XmlRoot(ElementName = "reklama")]
    public class ItemDataReklama
    {
        /// <summary>
        /// Each entry is written as a repeated item element directly under reklama.
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<ItemReklama> Item { get; set; }
    }
    [XmlRoot(ElementName = "item")]
    public class ItemReklama
    {
        /// <summary>
        /// Stays a string and is copied unchanged into ItemSpeshal.Number.
        /// </summary>
        [XmlElement(ElementName = "id")]
        public string Id { get; set; }
        [XmlElement(ElementName = "push")]
        public string Push { get; set; }
        [XmlElement(ElementName = "title")]
        public string Title { get; set; }
        [XmlElement(ElementName = "content")]
        public string Content { get; set; }
    }
}
