/*
 * Registration jobs through the device: a full form with a region and activity picks, checked both
 * on screen and in the server's log after a restart and sign-in; form checks on a short e-mail or
 * password and a refused duplicate; and a pick toggled on and off. Form is the command prefix that
 * takes the app from StartScreen to the registration screen.
 */
using System;
using System.Linq;
using Xunit;

namespace Velbera.Tests
{
    public class RegistrationTests
    {
        static readonly string[] Form = { "wait StartScreen", "tap buttonStartScreenAuthorization", "tap atbutRegistration", "wait regRegion" };

        static string NewEmail() => Guid.NewGuid().ToString("N") + "@example.ru";

        [Fact]
        public void ANewUserRegistersWithARegionAndPicksAndAfterARestartSignsIn()
        {
            var email = NewEmail();
            var phone = new Phone();
            // Picks region row 2, livestock row 1 and "any" rows 0 and 2. Each back returns one
            // level, the last to the form.
            var shown = phone.Run(Form.Concat(new[] { "type regName Пётр", "type regEmail " + email, "type regPassword secret1",
                "tap regRegion", "row ListView 2", "tap regKindOfActivity",
                "tap ButtonChoiceOfKindOfActivityLivestock", "row mListView 1", "back",
                "tap ButtonChoiceOfKindOfActivityAny", "row mListView 0", "row mListView 2", "back", "back", "screen",
                "tap regButton", "wait AuthorizationActivity" }).ToArray());
            Assert.Contains("regRegionText: Ростовская область", shown);
            // The picks are joined with ", ", livestock before "any".
            Assert.Contains("regKindOfActivityText: Свиноводство, Агроном, Дистрибьютор средств защиты растений", shown);
            Assert.Contains("toast: Регистрация прошла успешно", shown);
            // A second Run is a restart; registering does not sign in, so the app opens
            // StartScreen and this Run signs in.
            shown = phone.Run("wait StartScreen", "screen", "tap buttonStartScreenAuthorization", "type atLogin " + email, "type atPassword secret1",
                "tap atbutLogin", "wait activity: MainActivity 60", "screen");
            Assert.StartsWith("activity: StartScreen", shown);
            Assert.Contains("mListView[0]: Том 0: Гербициды", shown);
            // The server logs the answers by question id, with the chosen option ids: region 3,
            // livestock 12, no crop, and "any" 31 and 33 joined by a comma.
            Assert.True(ServerFixture.WaitForOutput("registered: " + email + " Пётр {\"0\":\"3\",\"1\":\"12\",\"2\":\"\",\"3\":\"31,33\"}"));
        }

        [Fact]
        public void AShortEmailOrPasswordStopsTheFormAndAnEmailRegisteredTwiceIsRefused()
        {
            ServerFixture.Use();
            var email = NewEmail();
            // Registered directly through WebData, so the form's third attempt uses an e-mail that
            // is already taken.
            Assert.Equal(1, WebData.PostRegistration(email, Droid.Statics.CreateMD5("secret1"), "Иван", new System.Collections.Generic.Dictionary<string, string>()));
            // Three attempts are made: the e-mail "a" is too short, then the password "abc", then
            // the taken e-mail with a valid password, which the server refuses. "wait dialog:"
            // waits for the dialog that follows the server's answer.
            var screens = new Phone().Run(Form.Concat(new[] { "type regEmail a", "type regPassword secret1", "tap regButton", "screen", "dialog positive",
                "type regEmail " + email, "type regPassword abc", "tap regButton", "screen", "dialog positive",
                "type regPassword secret1", "tap regButton", "wait dialog:", "screen" }).ToArray()).Split("activity: ");
            Assert.Contains("Логин слишком короткий", screens[1]);
            Assert.Contains("Пароль слишком короткий", screens[2]);
            Assert.Contains("Возможно, этот e-mail уже зарегистрирован", screens[3]);
            Assert.True(ServerFixture.WaitForOutput("registration refused: " + email));
            // Only one refusal is logged for this e-mail, so the two short attempts never reached
            // the server.
            Assert.Single(ServerFixture.Output, x => x.Contains("registration refused: " + email));
            // The e-mail "a" was never registered.
            Assert.DoesNotContain(ServerFixture.Output, x => x.Contains("registered: a "));
        }

        [Fact]
        public void APickTogglesOnAndOff()
        {
            // Crop row 1 is tapped twice, on and then off, and row 2 once. Each home and screen
            // pair prints the next level up: the crop screen's text, then the form.
            var screens = new Phone().Run(Form.Concat(new[] { "tap regKindOfActivity", "tap ButtonChoiceOfKindOfActivityCrop",
                "row mListView 1", "row mListView 2", "row mListView 1", "screen", "home", "screen", "home", "screen" }).ToArray()).Split("activity: ");
            // Row 1 ends with no check mark after being toggled twice; row 2 carries
            // ItemRegionNormalCheck.
            Assert.Contains("mListView[1]: Овощеводство\n", screens[1]);
            Assert.Contains("mListView[2]: Садоводство | ItemRegionNormalCheck", screens[1]);
            Assert.Contains("EditTextKindOfActivityCrop: Садоводство\n", screens[2]);
            Assert.Contains("regKindOfActivityText: Садоводство\n", screens[3]);
        }
    }
}
