/*
 * Declares XML-serializable classes for a settings document. Its settings root holds url, urlhtml,
 * urlpic and apps texts plus a fields list, and each field carries name, id, default, tom and
 * group texts and an options list of option elements. Global.DataBaseSettings holds the root type.
 * DataInit.ParseSettings reads the same settings/fields/field/options/option layout with XDocument
 * instead of these classes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Velbera
{
    #region Для подключения лиценцей

    [XmlRoot(ElementName = "option")]
    public class ItemDataSettingOption
    {
        public ItemDataSettingOption()
        {
        }

        /// <summary>
        /// Val comes from the val attribute and Text from the element text, as in &lt;option
        /// val="2"&gt;label&lt;/option&gt;.
        /// </summary>
        [XmlAttribute(AttributeName = "val")] public string Val { get; set; }

        [XmlText] public string Text { get; set; }
    }

    [XmlRoot(ElementName = "options")]
    public class ItemDataSettingOptions
    {
        public ItemDataSettingOptions()
        {
        }

        /// <summary>
        /// XmlElement on the list makes each option element a direct child of options, with no
        /// extra wrapper element.
        /// </summary>
        [XmlElement(ElementName = "option")] public List<ItemDataSettingOption> Option { get; set; }
    }

    [XmlRoot(ElementName = "field")]
    public class ItemDataSettingField
    {
        public ItemDataSettingField()
        {
        }

        [XmlElement(ElementName = "name")] public string Name { get; set; }

        [XmlElement(ElementName = "id")] public string Id { get; set; }

        [XmlElement(ElementName = "default")] public string Default { get; set; }

        [XmlElement(ElementName = "tom")] public string Tom { get; set; }

        [XmlElement(ElementName = "group")] public string Group { get; set; }

        [XmlElement(ElementName = "options")] public ItemDataSettingOptions Options { get; set; }
    }

    [XmlRoot(ElementName = "fields")]
    public class ItemDataSettingFields
    {
        public ItemDataSettingFields()
        {
        }

        [XmlElement(ElementName = "field")] public List<ItemDataSettingField> Field { get; set; }
    }

    [XmlRoot(ElementName = "settings")]
    public class ItemDataSettingSettings
    {
        public ItemDataSettingSettings()
        {
        }

        [XmlElement(ElementName = "url")] public string Url { get; set; }

        [XmlElement(ElementName = "urlhtml")] public string Urlhtml { get; set; }

        [XmlElement(ElementName = "urlpic")] public string Urlpic { get; set; }

        [XmlElement(ElementName = "apps")] public string Apps { get; set; }

        [XmlElement(ElementName = "fields")] public ItemDataSettingFields Fields { get; set; }
    }

    #endregion
}
