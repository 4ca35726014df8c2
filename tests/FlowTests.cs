using System.IO;
using Xunit;

namespace Velbera.Tests
{
    /// <summary>Jobs across restarts and the drawer: favourites kept, the partial load, each drawer screen, full version and the token refresh, each through the device.</summary>
    public class FlowTests
    {
        [Fact]
        public void RestartKeepsFavouritesAndOpensMain()
        {
            var phone = new Phone();
            // Signs in, opens volume 1, opens its first product and marks it as a favourite; the
            // button's label then switches to the remove text.
            Assert.Contains("buttonFavorite: Убрать из избранного", phone.SignIn("row mListView 1", "row mListView 0", "tap buttonFavorite", "screen"));

            // A second Run on the same storage is a restart. With the sign-in and data kept, the
            // app is expected to open MainActivity directly, titled Справочник, and the favourites
            // screen still lists Фунгимакс.
            var shown = phone.Run("wait activity: MainActivity", "screen", "menu menu_favorite", "screen");
            Assert.StartsWith("activity: MainActivity: Справочник", shown);
            Assert.Contains("recyclerView[0]: Фунгимакс | название препарата: Фунгимакс", shown);
        }

        [Fact]
        public void SettingsWithoutDataRunThePartialLoadToMain()
        {
            var phone = new Phone();
            phone.SignIn();
            var settings = Path.Combine(phone.Documents, "Settings.xml");
            // Turning db_loaded to false in Settings.xml makes the next launch take the partial
            // load rather than opening main directly.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("<db_loaded>true<", "<db_loaded>false<"));
            // Deleting the log leaves only this launch's lines for the asserts below.
            File.Delete(Path.Combine(phone.Data, "app.log"));

            // The wait is given a longer limit because this launch includes the load.
            var shown = phone.Run("wait activity: MainActivity 30", "screen");
            Assert.Contains("mListView[2]: Том 2: Инсектициды", shown);
            // Once the load finishes, Settings.xml holds db_loaded true again.
            Assert.Contains("<db_loaded>true<", File.ReadAllText(settings));
            var log = File.ReadAllText(Path.Combine(phone.Data, "app.log"));
            Assert.Contains("db_loaded = False", log);
            // The log has no download line, so the partial load worked from the files already in
            // storage.
            Assert.DoesNotContain("[CreateDownloadTask]", log);
        }

        [Fact]
        public void GoodLoadReachesMainWithoutErrorDialog()
        {
            var phone = new Phone();
            var shown = phone.SignIn("screen");
            Assert.Contains("mListView[0]: Том 0: Гербициды", shown);
            Assert.DoesNotContain("dialog:", shown);
            // The picture and page archives were unpacked into piapic and pia under Documents.
            Assert.True(File.Exists(Path.Combine(phone.Documents, "piapic", "blank.png")));
            Assert.True(File.Exists(Path.Combine(phone.Documents, "pia", "fungimaks.htm")));
        }

        [Fact]
        public void DrawerOpensAndEachItemsScreenComesUpWithTheProfilesUser()
        {
            // Each menu step is followed by "screen", so the output holds one printout per drawer
            // item in order. The printout after "home" is expected to show the drawer's items.
            var shown = new Phone().SignIn("home", "screen", "menu menu_filter_list", "screen", "menu menu_more_info", "screen",
                "menu menu_favorite", "screen", "menu menu_speshal", "screen", "menu menu_settings", "screen",
                "menu menu_profile", "screen", "menu menu_item6", "screen", "menu menu_main", "screen");
            Assert.Contains("drawer: menu_main Главная | menu_filter_list Фильтры", shown);
            foreach (var title in new[] { "Фильтры", "Справка", "Избранное", "Акции", "Настройки", "Профиль", "Полная версия" })
                Assert.Contains("activity: MainActivity: " + title, shown);
            Assert.Contains("webView: file://", shown);
            // The profile's second row is the signed-in e-mail, which SignIn builds from a GUID at
            // example.ru; that is why the pattern has \w+.
            Assert.Matches(@"activity: MainActivity: Профиль\n.*\nRecyclerView\[1\]: \w+@example\.ru", shown.Replace("\r", ""));
            // The run ends on menu_main, so the last printout is the volume list.
            Assert.EndsWith("mListView[2]: Том 2: Инсектициды\n", shown.Replace("\r", ""));
        }

        [Fact]
        public void FullVersionRowsGiveTheirMessageAndTheThirdTheSpinner()
        {
            // The first two rows each raise the same message, and dialog positive dismisses it.
            // The third row opens a progress dialog, which is still showing when the run ends.
            var shown = new Phone().SignIn("menu menu_item6", "row recyclerView 0", "screen", "dialog positive",
                "row recyclerView 1", "screen", "dialog positive", "row recyclerView 2", "screen");
            // Splitting on the message and taking one away counts how often it appears, which must
            // be twice.
            Assert.Equal(2, shown.Split("dialog: Внимание\n  Раздел в разработке").Length - 1);
            Assert.EndsWith("progress: Проверка: Пожалуйста, подождите…\n", shown.Replace("\r", ""));
        }

        [Fact]
        public void TokenRefreshReachesThePushServer()
        {
            var phone = new Phone();
            phone.Run("wait StartScreen", "tokenrefresh");
            Assert.True(ServerFixture.WaitForOutput("push: subscribe " + File.ReadAllText(Path.Combine(phone.Data, ".device", "token"))));
        }
    }
}
