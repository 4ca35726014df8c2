/*
 * Unit tests that call the app's code in the test process, with no device or server: parsing the
 * registration questionnaire and the settings XML into Global lists, turning catalogue and
 * promotion items into local items, raising a first letter, and favourites. Products match as
 * favourites by Number, and their Info survives an XML round trip. All tests read and write the
 * static Global fields, so each test first sets or nulls the fields it checks; otherwise an
 * earlier test's result could pass for this one's.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Velbera;
using Xunit;

namespace Velbera.Tests
{
    public class DataInitTests
    {
        /// <summary>
        /// The four questions with ids 0 to 3 are expected to fill Regions,
        /// KindOfActivityLivestocks, KindOfActivityCrops and KindOfActivityAnys in that order. Each
        /// option's id becomes Number and its text becomes Name.
        /// </summary>
        const string Anketa = "<anketa><question id=\"0\"><option id=\"1\">Минск</option><option id=\"2\">Гомель</option></question>"
            + "<question id=\"1\"><option id=\"3\">a</option></question><question id=\"2\"><option id=\"4\">b</option></question>"
            + "<question id=\"3\"><option id=\"5\">c</option></question></anketa>";

        [Fact]
        public void ParseDataForRegistration_FillsTheFourLists()
        {
            // The four lists are nulled first, so the asserts can only pass if this parse fills
            // them.
            Global.Regions = Global.KindOfActivityLivestocks = Global.KindOfActivityCrops = Global.KindOfActivityAnys = null;
            Assert.True(DataInit.ParseDataForRegistration(Anketa));
            Assert.Equal(new[] { "Минск", "Гомель" }, Global.Regions.ConvertAll(x => x.Name));
            // Гомель is the option with id 2, so the second region's Number is 2, not its
            // position.
            Assert.Equal(2, Global.Regions[1].Number);
            Assert.Equal(3, Global.KindOfActivityLivestocks[0].Number);
            Assert.Equal(4, Global.KindOfActivityCrops[0].Number);
            Assert.Equal("c", Global.KindOfActivityAnys[0].Name);
        }

        [Fact]
        public void ParseDataForRegistration_BadOptionIdFails()
        {
            Global.Regions = null;
            // The option id "x" is not a number, and the parse is expected to report false rather
            // than throw.
            Assert.False(DataInit.ParseDataForRegistration("<anketa><question id=\"0\"><option id=\"x\">a</option></question></anketa>"));
        }

        [Fact]
        public void ParseSettings_TakesOnlyType2Options()
        {
            Global.Volumes = null;
            // Only the field whose id is type2 feeds Volumes, so the type1 field's "no" must not
            // appear.
            Assert.True(DataInit.ParseSettings("<settings><fields>"
                + "<field><id>type1</id><options><option>no</option></options></field>"
                + "<field><id>type2</id><options><option>Том 1</option><option>Том 2</option></options></field>"
                + "</fields></settings>"));
            Assert.Equal(new[] { "Том 1", "Том 2" }, Global.Volumes.ConvertAll(x => x.Title));
        }

        [Fact]
        public void InputDataForRegistration_GoodXmlComesBack()
        {
            // The XML is expected back as written out again: single quotes become double quotes,
            // and the empty element takes the self-closing form with a space. That shows it was
            // parsed, not just passed through.
            Assert.Equal("<a x=\"1\" />", DataInit.InputDataForRegistration("<a x='1'/>"));
        }

        [Fact]
        public void InputDataForRegistration_BadXmlGivesEmpty()
        {
            // An unclosed element is not well-formed, and the expected answer is an empty string
            // rather than an exception.
            Assert.Equal(string.Empty, DataInit.InputDataForRegistration("<a>"));
        }
    }

    public class ToLocalTests
    {
        /// <summary>
        /// Builds a product from alternating keys and values: ("title", "t", "type2", "v") gives
        /// data {title: t, type2: v}. The arguments must come in pairs, because i + 1 is read for
        /// each key.
        /// </summary>
        static ItemDataProduct Product(string id, params string[] pairs)
        {
            var data = new Dictionary<string, string>();
            for (var i = 0; i < pairs.Length; i += 2)
                data[pairs[i]] = pairs[i + 1];
            return new ItemDataProduct { id = id, data = data };
        }

        [Fact]
        public void Product_TakesNumberTitleAndSubTitle()
        {
            // The id "12" parses to Number 12, title goes to Title and type2 to SubTitle.
            var item = Product("12", "title", "Препарат", "type2", "Том 1").ToLocal();
            Assert.Equal(12, item.Number);
            Assert.Equal("Препарат", item.Title);
            Assert.Equal("Том 1", item.SubTitle);
        }

        [Fact]
        public void Product_BadIdGivesBlank()
        {
            // A non-numeric id is expected to leave the whole item blank, with Number 0 and no
            // Title, rather than half filled.
            var item = Product("x", "title", "t", "type2", "v").ToLocal();
            Assert.Equal(0, item.Number);
            Assert.Null(item.Title);
        }

        [Fact]
        public void Product_MissingTitleGivesBlank()
        {
            // Without a title the item also stays blank, so SubTitle is null even though type2 is
            // present.
            var item = Product("12", "type2", "v").ToLocal();
            Assert.Equal(0, item.Number);
            Assert.Null(item.SubTitle);
        }

        [Fact]
        public void Promotions_KeepOrder()
        {
            // The ids "2" and "1" keep their input order as Number strings, so the conversion does
            // not sort.
            var items = new List<ItemReklama> { new ItemReklama { Id = "2", Title = "b" }, new ItemReklama { Id = "1", Title = "a" } }.ToLocal();
            Assert.Equal(new[] { "2", "1" }, items.ConvertAll(x => x.Number));
        }

        [Fact]
        public void UppercaseFirst_RaisesOnlyTheFirstLetter()
        {
            // Only the first character changes, and "тест" keeps its case; Cyrillic input shows
            // the raise is not limited to ASCII.
            Assert.Equal("Том тест", "том тест".UppercaseFirst());
        }
    }

    public class FavoriteTests
    {
        [Fact]
        public void Check_MatchesByNumber()
        {
            // The list starts null, so Add must create it.
            Global.ReferenceFavorite = null;
            Assert.True(Global.ReferenceFavoriteAdd(new ItemProduct { Number = 7 }));
            // A different instance with the same Number counts as a favourite, so matching is by
            // Number and not by reference.
            Assert.True(Global.ReferenceFavoriteCheck(new ItemProduct { Number = 7 }));
            Assert.False(Global.ReferenceFavoriteCheck(new ItemProduct { Number = 8 }));
        }

        [Fact]
        public void Remove_MatchesByNumber()
        {
            Global.ReferenceFavorite = new List<ItemProduct> { new ItemProduct { Number = 7 }, new ItemProduct { Number = 8 } };
            // Remove matches by Number as well: the argument is not the instance held in the list.
            Assert.True(Global.ReferenceFavoriteRemove(new ItemProduct { Number = 7 }));
            Assert.Equal(8, Assert.Single(Global.ReferenceFavorite).Number);
        }

        [Fact]
        public void Xml_RoundTripKeepsInfo()
        {
            // The empty value checks that an empty entry survives the round trip and is not
            // dropped or turned into null.
            var info = new Dictionary<string, string> { ["title"] = "t", ["empty"] = "" };
            // XmlSerializer cannot write an IDictionary member directly, so this checks
            // ItemProduct's own way of storing Info as XML.
            var serializer = new XmlSerializer(typeof(List<ItemProduct>));
            var writer = new StringWriter();
            serializer.Serialize(writer, new List<ItemProduct> { new ItemProduct { Number = 7, Info = info } });
            var back = (List<ItemProduct>)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(info, Assert.Single(back).Info);
        }
    }
}
