/*
 * Tests start-up, sign-in, key entry, data loading and push through a Phone, checking both its
 * transcript and the test server's console lines from ServerFixture.Output. Accounts a test needs
 * are registered directly with WebData after ServerFixture.Use points Global's links at the
 * server. The device's push token is read from a file under phone.Data, so it can be matched
 * against "push: subscribe" and "push: unsubscribe" lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Velbera.Tests
{
    /// <summary>Start, sign-in, key, data load and push, each through the device.</summary>
    public class StartSignInTests
    {
        /// <summary>
        /// The file is read again on each call, so inside SpinUntil every poll sees the token as it
        /// is at that moment.
        /// </summary>
        static string Token(Phone phone) => File.ReadAllText(Path.Combine(phone.Data, ".device", "token"));

        [Fact]
        public void SavedSettingsWithDataOpenMainAndSendThePushToken()
        {
            var phone = new Phone();
            phone.SignIn();
            // Only server lines logged after this count is taken are searched, so a subscribe from
            // an earlier phone cannot match.
            var before = ServerFixture.Output.Count;

            Assert.Contains("activity: MainActivity: Справочник", phone.Run("wait activity: MainActivity", "screen"));
            // SpinUntil polls for up to 5000 ms for this phone's subscribe line.
            Assert.True(SpinWait.SpinUntil(() => ServerFixture.Output.Skip(before).Any(x => x.StartsWith("push: subscribe " + Token(phone))), 5000));
        }

        [Fact]
        public void SignInChecksEachFieldAndTheServersCodesThenLoads()
        {
            // Use must come first so that PostRegistration reaches the test server.
            ServerFixture.Use();
            var email = Guid.NewGuid().ToString("N") + "@example.ru";
            // The password is sent as CreateMD5 of "secret1", and 1 means the account was created.
            Assert.Equal(1, WebData.PostRegistration(email, Droid.Statics.CreateMD5("secret1"), "Иван", new System.Collections.Generic.Dictionary<string, string>()));

            // Attempts in order: a login that is too short, a password that is too short, no
            // network, an unknown user, and a wrong password, each dialog closed with positive.
            // Restore opens the browser and back returns. The right password then waits up to 60 s
            // for MainActivity.
            var shown = new Phone().Run("wait StartScreen", "tap buttonStartScreenAuthorization",
                "type atLogin a", "type atPassword secret1", "tap atbutLogin", "screen", "dialog positive",
                "type atLogin " + email, "type atPassword abc", "tap atbutLogin", "screen", "dialog positive",
                "network off", "type atPassword secret1", "tap atbutLogin", "wait dialog", "screen", "dialog positive", "network on",
                "type atLogin nobody" + email, "type atPassword secret1", "tap atbutLogin", "wait dialog", "screen", "dialog positive",
                "type atLogin " + email, "type atPassword secret2", "tap atbutLogin", "wait dialog", "screen", "dialog positive",
                "tap atbutRestorePassword", "back",
                "type atPassword secret1", "tap atbutLogin", "wait activity: MainActivity 60", "screen");
            // The last entry shows that the final sign-in got through and loaded the data.
            foreach (var message in new[] { "Логин слишком короткий", "Пароль слишком короткий", "Нет подключения к интернету",
                "Пользователь не найден или нет доступа", "Неверный пароль", "mListView[0]: Том 0: Гербициды" })
                Assert.Contains(message, shown);
            Assert.Contains("browser: " + ServerFixture.BaseUrl + "/passremind.html", shown);
            Assert.Contains("toast: Нажмите «Назад» ещё раз для выхода", shown);
        }

        [Fact]
        public void KeyIsRefusedEmptyDoesNothingNoNetworkSaysSoAndBackTwiceLeaves()
        {
            // An empty key tap, then an unused random key, then the network off. Buy-key opens the
            // browser, and two backs close the app.
            var shown = new Phone().Run("wait StartScreen", "tap buttonStartScreenBuyKey", "tap buttonPayEnter", "screen",
                "type editTextPayKey KEY-" + Guid.NewGuid().ToString("N"), "tap buttonPayEnter", "wait dialog", "screen", "dialog positive",
                "network off", "tap buttonPayEnter", "wait dialog", "screen", "dialog positive",
                "tap buttonPayBuyKey", "back", "back", "screen").Replace("\r", "");
            // Four parts means exactly three PayActivity screen dumps, one after each press of
            // buttonPayEnter.
            var parts = shown.Split("activity: PayActivity");
            Assert.Equal(4, parts.Length);
            // An empty key gives no dialog at all.
            Assert.DoesNotContain("dialog:", parts[1]);
            Assert.Contains("dialog: Ошибка\n  Этот ключ уже использован", parts[2]);
            Assert.Contains("dialog: Нет интернета\n  Проверьте подключение к интернету", parts[3]);
            Assert.EndsWith("browser: " + ServerFixture.BaseUrl + "/saleproduct.html\ntoast: Нажмите «Назад» ещё раз для выхода\n(the app is closed)\n", shown);
        }

        [Fact]
        public void LoadSaysNoNetworkAndGoesOnWithoutAMissingPictureArchive()
        {
            var phone = new Phone();
            var shown = phone.SignIn("network off", "menu menu_settings", "row recyclerView 3", "wait dialog", "screen");
            Assert.Contains("activity: LoadActivity: Велбера\ntextload: ", shown.Replace("\r", ""));
            Assert.Contains("dialog: Информация\n  Нет подключения к интернету, данные не загружены", shown.Replace("\r", ""));

            // The server zips piapic.zip from its data folder's piapic/: without it, that archive is not found.
            var pictures = Path.Combine(Path.GetDirectoryName(ServerFixture.Built("Server")), "data", "piapic");
            Directory.Delete(Path.Combine(phone.Documents, "piapic"), true);
            // Moving the folder aside leaves the server without piapic.zip, and finally moves it
            // back even if the run fails.
            Directory.Move(pictures, pictures + ".off");
            try
            {
                shown = phone.Run("wait activity: MainActivity", "menu menu_settings", "row recyclerView 3", "wait activity: MainActivity 60",
                    "row mListView 1", "row mListView 0", "screen");
            }
            finally
            {
                Directory.Move(pictures + ".off", pictures);
            }
            // The record still lists its image row, and no error dialog appeared during the load.
            Assert.Contains("recyclerView[5]: image\n", shown.Replace("\r", ""));
            Assert.DoesNotContain("dialog:", shown);
            Assert.False(Directory.Exists(Path.Combine(phone.Documents, "piapic")));
        }

        [Fact]
        public void PushedMessageNotifiesOpensMainAndUnregistersTheToken()
        {
            var phone = new Phone();
            var shown = phone.Run("wait StartScreen", "push Привет", "notification", "screen");
            Assert.Contains("notification: GCM Message: Привет", shown);
            Assert.Contains("activity: MainActivity", shown);
            // WaitForOutput waits up to its default five seconds for this token's unsubscribe
            // line.
            Assert.True(ServerFixture.WaitForOutput("push: unsubscribe " + Token(phone)));
        }
    }
}
