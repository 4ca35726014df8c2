/*
 * Tests of the main screens: volume lists, search, each kind of filter, the product card with
 * favourites, and the field switches. Each test signs in a new user through Phone and cuts the
 * printed output into screens, one per "activity: " header. Titles pulls the product titles out of
 * one screen's list rows, so a whole list can be compared in order as a single string.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Velbera.Tests
{
    public class MainScreensTests
    {
        // Each printed screen, and the product titles of its list.
        static string[] Screens(string shown) => shown.Split("activity: ").Skip(1).ToArray();

        /// <summary>
        /// A product row looks like "mListView[3]: Title | …". The lazy group stops at the first "
        /// |", so only Title is taken. Volume rows have no " |" and are not matched.
        /// </summary>
        static string Titles(string screen) =>
            string.Join(", ", Regex.Matches(screen, @"mListView\[\d+\]: ([^|\n]+?) \|").Select(m => m.Groups[1].Value));

        [Fact]
        public void AVolumeListsItsProducts()
        {
            // screens[0] is main right after sign-in, and screens[1] is volume 1 once opened.
            var screens = Screens(new Phone().SignIn("screen", "row mListView 1", "screen"));
            Assert.Contains("mListView[2]: Том 2: Инсектициды", screens[0]);
            Assert.StartsWith("MainActivity: Том 1: Фунгициды", screens[1]);
            Assert.Equal("Фунгимакс, Листозащит", Titles(screens[1]));
        }

        [Fact]
        public void ASearchFindsByTitleAndInsideAVolumeOnlyItsOwn()
        {
            var screens = Screens(new Phone().SignIn("menu menu_filter_list", "search СТ", "screen",
                "menu menu_main", "row mListView 1", "search ст", "screen"));
            Assert.StartsWith("MainActivity: СТ", screens[0]);
            Assert.Equal("Агрострел, Полеон Экстра, Листозащит", Titles(screens[0]));
            Assert.StartsWith("MainActivity: Том 1: Фунгициды", screens[1]);
            Assert.Equal("Листозащит", Titles(screens[1]));
        }

        [Fact]
        public void FiltersOfEachKindNarrowTheResultsAndCombine()
        {
            // Each block picks one filter row by index, sets a value, searches, prints the
            // results, goes back and clears, so each screen reflects one filter. The last block
            // does not clear after the date, so that filter stays and combines with Новинка.
            var screens = Screens(new Phone().SignIn("menu menu_filter_list",
                "row mRecyclerView1 11", "type EditText ка", "row ListView 0", "tap buttonSearch", "screen", "back", "tap buttonClear",
                "row mRecyclerView1 3", "row ListView 0", "tap buttonSearch", "screen", "back", "tap buttonClear",
                "row mRecyclerView1 13", "type EditText адью", "dialog positive", "tap buttonSearch", "screen", "back", "tap buttonClear",
                "row mRecyclerView1 5", "date 2015-03-12", "tap buttonSearch", "screen", "back",
                "row mRecyclerView1 3", "row ListView 0", "tap buttonSearch", "screen"));
            // Combox: culture "Картофель", chosen through the dialog's search box.
            Assert.Equal("Листозащит, Инсектор", Titles(screens[0]));
            // ComboxWithVal: "Новинка" is the option whose code 1 the products hold.
            Assert.Equal("Полеон Экстра, Фунгимакс, Жукобой", Titles(screens[1]));
            // EditText: contained, case aside ("Адью, 0,2 л/га").
            Assert.Equal("Полеон Экстра, Жукобой", Titles(screens[2]));
            // Date: the same day; then with "Новинка" too, both must hold.
            Assert.Equal("Агрострел, Жукобой", Titles(screens[3]));
            // Жукобой is in both the date results and the Новинка results, so it is the only
            // product left when both must hold.
            Assert.Equal("Жукобой", Titles(screens[4]));
            // The results screen is titled Фильтры, not with a query.
            Assert.StartsWith("MainActivity: Фильтры", screens[4]);
        }

        [Fact]
        public void ACardShowsItsFieldsWithCodesAsTextsAndTogglesAFavourite()
        {
            // Before the card opens, row 13's switch in the third settings list is toggled, and
            // the card is then expected to have no "новинка" line. Then volume 0, product 1
            // (Полеон Экстра) is opened and marked, back shows the list, then it is unmarked and
            // the list is shown again.
            var screens = Screens(new Phone().SignIn("menu menu_settings", "row recyclerView 2", "rowtap recyclerView 13 swSetting",
                "menu menu_main", "row mListView 0", "row mListView 1", "screen", "tap buttonFavorite", "screen", "back", "screen",
                "row mListView 1", "tap buttonFavorite", "screen", "back", "screen"));
            Assert.StartsWith("MainActivity: Полеон Экстра", screens[0]);
            // The product's stored codes are shown as the options' texts.
            Assert.Contains("вредный объект | Однолетние двудольные сорняки", screens[0]);
            Assert.Contains("производитель | ТОО «Полеон» (Казахстан)", screens[0]);
            Assert.DoesNotContain("новинка", screens[0]);
            Assert.Contains("piapic/blank.png", screens[0]);
            Assert.Contains("pia/reglament.htm | Регламент применения", screens[0]);
            Assert.Contains("buttonFavorite: Добавить в избранное", screens[0]);
            Assert.Contains("buttonFavorite: Убрать из избранного", screens[1]);
            // Back on the volume list, the marked product's row ends with the favourite star.
            Assert.Matches(@"mListView\[1\]: Полеон Экстра \|.*\| ★ В избранном", screens[2]);
            Assert.Contains("buttonFavorite: Добавить в избранное", screens[3]);
            // After the product is unmarked, no row in the list has the star.
            Assert.DoesNotContain("★", screens[4]);
        }

        [Fact]
        public void AFieldSwitchedOffLeavesTheCardAndTheListButNotTheResults()
        {
            // Row 5's switch is turned off in the first and the third settings lists. "культура"
            // then goes missing from the volume list (screens[0]) and from the card (screens[1]),
            // but a search result (screens[2]) still shows it.
            var screens = Screens(new Phone().SignIn("menu menu_settings", "row recyclerView 0", "rowtap recyclerView 5 swSetting", "back",
                "row recyclerView 2", "rowtap recyclerView 5 swSetting", "menu menu_main", "row mListView 0", "screen", "row mListView 0", "screen",
                "menu menu_filter_list", "search агро", "screen"));
            Assert.Contains("вредный объект: Многолетние злаковые сорняки", screens[0]);
            Assert.DoesNotContain("культура", screens[0]);
            Assert.Contains("вредный объект | Многолетние злаковые сорняки", screens[1]);
            Assert.DoesNotContain("культура", screens[1]);
            Assert.Contains("культура: Пшеница яровая", screens[2]);
        }
    }
}
