/*
 * Drives the app's drawer screens through a Phone scripted with command strings and checks the
 * text it returns, in which every screen dump starts with an "activity:" line. Each test starts a
 * new Phone, signs in, then runs its steps in order. Asserts look for a line anywhere in the
 * transcript or split it on "activity:" to pick out one screen. The settings test also reads the
 * Settings.xml the app saves under phone.Documents, then keeps using the same phone so that its
 * saved files carry over.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace Velbera.Tests
{
    /// <summary>The drawer's screens, each job through the device on the server stand-in.</summary>
    public class ScreensTests
    {
        [Fact]
        public void FiltersEditEveryRowKindThenSearchAndClear()
        {
            // Each filter row opens a dialog. Typing "гли" narrows row 1's list before row 0 is
            // picked. Row 3 takes list item 1. Row 10's 360 is kept with positive, and row 13's
            // zzz is dropped with negative. Row 5 gets a date. Then search runs, back returns, and
            // clear resets the rows.
            var shown = new Phone().SignIn("menu menu_filter_list",
                "row mRecyclerView1 1", "type EditText гли", "screen", "row ListView 0",
                "row mRecyclerView1 3", "row ListView 1",
                "row mRecyclerView1 10", "type EditText 360", "dialog positive",
                "row mRecyclerView1 13", "type EditText zzz", "dialog negative",
                "row mRecyclerView1 5", "date 2015-03-12", "screen",
                "tap buttonSearch", "screen", "back", "tap buttonClear", "screen");

            // The captured dialog shows the typed text and the one matching item, and Отмена is
            // its only button.
            Assert.Contains("dialog: действующее вещество\n  EditText: гли\n  ListView[0]: Глифосат\n  buttons: Отмена\n", shown);
            Assert.Contains("mRecyclerView1[1]: Действующее вещество | Глифосат\n", shown);
            Assert.Contains("mRecyclerView1[3]: Новинка | Зарегистрирован ранее\n", shown);
            // The month is written as a word whose exact form is not checked, so 2015-03-12 only
            // has to show as "12 <word> 2015".
            Assert.Matches(@"mRecyclerView1\[5\]: Дата регистрации \| 12 \S+ 2015\n", shown);
            Assert.Contains("mRecyclerView1[10]: Концентрация действующего вещества | 360\n", shown);
            // The entry cancelled with "dialog negative" must leave no value behind, so no row may
            // read "ПАВ |" with a value.
            Assert.DoesNotContain("ПАВ |", shown);
            // Search results replace the filter rows: Агрострел is row 0 of mListView, and its
            // line is followed directly by action_search.
            Assert.Matches(@"activity: MainActivity: Фильтры\nmListView\[0\]: Агрострел [^\n]*\naction_search", shown);
            // Only the last screen dump is checked, the one taken after buttonClear. Its rows must
            // show bare labels with no " | value".
            var cleared = shown.Substring(shown.LastIndexOf("activity:"));
            Assert.Contains("mRecyclerView1[1]: Действующее вещество\n", cleared);
            Assert.Contains("mRecyclerView1[5]: Дата регистрации\n", cleared);
        }

        [Fact]
        public void PromotionsComeFromTheServerOpenOneAndSayWhenOffline()
        {
            // Row 1's "more" button opens its promotion. Back returns to the list, row 0's "more"
            // is pressed, and back returns again. With the network off the menu is reopened.
            var shown = new Phone().SignIn("menu menu_speshal", "screen", "rowtap mListView 1 butMore", "screen",
                "back", "rowtap mListView 0 butMore", "back", "screen", "network off", "menu menu_speshal", "screen");

            Assert.Contains("activity: MainActivity: Акции\nmListView[0]: Скидка 10% на гербициды | До конца месяца", shown);
            Assert.Contains("mListView[1]: Новинка сезона: Жукобой | Жукобой  защищает ячмень", shown);
            Assert.Contains("activity: MainActivity: Акция\ntvTitle: Новинка сезона: Жукобой\ntVTitleSub: Жукобой  защищает", shown);
            // Shown again, the list's "more" opens its promotion once: one back returns to the list.
            Assert.StartsWith("MainActivity: Акции\n", shown.Split("activity: ")[3]);
            // With the network off, opening the promotions menu gives an error dialog instead of a
            // list.
            Assert.Contains("dialog: Ошибка\n  Нет подключения к интернету\n", shown);
        }

        [Fact]
        public void SettingsSwitchesAreSavedKeptAfterRestartAndFullReloadResetsThem()
        {
            var phone = new Phone();
            // Rows 0, 1 and 2 each open a field list, and one switch is flipped in each: item 1,
            // item 2 and item 6.
            phone.SignIn("menu menu_settings", "row recyclerView 0", "rowtap recyclerView 1 swSetting", "back",
                "row recyclerView 1", "rowtap recyclerView 2 swSetting", "back", "row recyclerView 2", "rowtap recyclerView 6 swSetting");
            using (var file = File.OpenRead(Path.Combine(phone.Documents, "Settings.xml")))
            {
                var shows = ((ItemSettings)new XmlSerializer(typeof(ItemSettings)).Deserialize(file)).SettingsShows;
                // Expected values after one flip each: list field 1 is off, while search field 2
                // and field 6 of the third list are on.
                Assert.Equal(new[] { false, true, true }, new[] { shows[0].Items[1].IsShow, shows[1].Items[2].IsShow, shows[2].Items[6].IsShow });
            }
            File.Delete(Path.Combine(phone.Documents, "apps.htm"));

            // The same phone keeps going, so the settings saved above are read back before row 3
            // reloads everything.
            var shown = phone.Run("wait MainActivity", "row mListView 0", "screen", "menu menu_settings",
                "row recyclerView 0", "screen", "back", "row recyclerView 1", "screen", "back", "row recyclerView 2", "screen",
                "back", "row recyclerView 3", "wait activity: MainActivity 60", "menu menu_settings", "row recyclerView 0", "screen");

            // Main list row 0 shows the fields chosen in the saved settings, as "name: value"
            // pairs after the title.
            Assert.Contains("mListView[0]: Агрострел | название препарата: Агрострел / действующее вещество: Глифосат", shown);
            // recyclerView[1] being "[off]" matches Items[1] being false in the file read above.
            Assert.Contains("activity: MainActivity: Поля списка просмотра\nrecyclerView[0]: Название препарата | [on]\nrecyclerView[1]: Том | [off]\n", shown);
            Assert.Contains("activity: MainActivity: Поля результатов поиска\n", shown);
            Assert.Contains("recyclerView[2]: Тип действия | [on]\n", shown);
            Assert.Contains("recyclerView[6]: Концентрация действующего вещества | [on]\n", shown);
            // After the full reload the last settings screen shows Том back "[on]", so the reload
            // reset the switch.
            Assert.Contains("recyclerView[1]: Том | [on]\n", shown.Substring(shown.LastIndexOf("activity:")));
            Assert.True(File.Exists(Path.Combine(phone.Documents, "apps.htm")));
        }

        [Fact]
        public void HelpShowsTheDownloadedPage()
        {
            var phone = new Phone();
            var shown = phone.SignIn("menu menu_more_info", "screen");
            Assert.Contains("activity: MainActivity: Справка\nwebView: file://" + phone.Documents + "/apps.htm | Справка Справочник пестицидов", shown);
        }

        [Fact]
        public void NavigationGoesByDrawerUpAndBackAndLeavesOnBackTwice()
        {
            // Home opens the drawer and back closes it. Then Справка, Главная, list rows 0 and 1,
            // home going up a level, and three backs.
            var shown = new Phone().SignIn("home", "screen", "back", "screen", "menu menu_more_info", "menu menu_main",
                "row mListView 0", "row mListView 1", "screen", "home", "screen", "back", "screen", "back", "back", "screen");

            // Skip(1) drops the text before the first screen, so each item begins with one
            // screen's title.
            var screens = shown.Split("activity: MainActivity: ").Skip(1).ToArray();

            // The five screens in order: drawer open, drawer closed, the product, one level up to
            // the volume, and the main list again.
            Assert.Equal(new[] { "Справочник", "Справочник", "Полеон Экстра", "Том 0: Гербициды", "Справочник" }, screens.Select(x => x.Split('\n')[0]));
            Assert.Contains("drawer: menu_main Главная | menu_filter_list Фильтры", screens[0]);
            // The back pressed just before this dump closed the drawer instead of leaving the
            // screen.
            Assert.DoesNotContain("drawer:", screens[1]);
            // The first of the two final backs only shows this toast. The second one closes the
            // app.
            Assert.Contains("toast: Нажмите «Назад» ещё раз для выхода\n", shown);
            Assert.EndsWith("(the app is closed)", shown.Trim());
        }
    }
}
