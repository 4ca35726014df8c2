/*
 * Calls WebData directly against the test server and checks status codes, the lists it fills in
 * Global, and the null or false answers it gives on failure. Non-OK answers, unparsable answers
 * and a missing client are each tested. Tests that change Global.APILink, Global.APIDB,
 * Global.APIPush or Global.WebClient depend on the constructor putting them back before the next
 * test runs.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xunit;

namespace Velbera.Tests
{
    public class WebDataTests
    {
        public WebDataTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test and resets
            // the links and the client.
            ServerFixture.Use();
        }

        [Fact]
        public void RegistrationThenAuth()
        {
            var email = Guid.NewGuid().ToString("N") + "@example.ru";
            var answers = new Dictionary<string, string> { { "0", "2" }, { "1", "11,13" } };
            Assert.Equal(1, WebData.PostRegistration(email, "HASH1", "Иван Петров", answers));
            // Registering the same email a second time must not return 1.
            Assert.NotEqual(1, WebData.PostRegistration(email, "HASH2", "Иван", answers));
            Assert.True(ServerFixture.WaitForOutput("registered: " + email + " Иван Петров {\"0\":\"2\",\"1\":\"11,13\"}"));

            // Auth codes: 1 for the right hash, 5 for a wrong hash, and 2 for an unknown email.
            Assert.Equal(1, WebData.PostAuth(email, "HASH1"));
            Assert.Equal(5, WebData.PostAuth(email, "HASH2"));
            Assert.Equal(2, WebData.PostAuth("nobody" + email, "HASH1"));
        }

        [Fact]
        public void KeyIsRefused()
        {
            // A non-null status means the server answered. A status other than 1 means the key was
            // refused.
            var status = WebData.PostRegistrationKey("ABCD-1234-EFGH");
            Assert.NotNull(status);
            Assert.NotEqual(1, status);
        }

        [Fact]
        public void ProfileDataFillsTheLists()
        {
            Assert.True(WebData.GetProfileData());
            Assert.Contains(Global.Regions, x => x.Name == "Краснодарский край" && x.Number == 2);
            Assert.NotEmpty(Global.KindOfActivityLivestocks);
            Assert.NotEmpty(Global.KindOfActivityCrops);
            Assert.NotEmpty(Global.KindOfActivityAnys);
        }

        [Fact]
        public async Task DataBaseNamesTheArchives()
        {
            // Both archive addresses are rebuilt on this server under /files/.
            var data = WebData.GetDataBase(Global.db);
            Assert.Equal(ServerFixture.BaseUrl + "/files/pia_s.zip", data.Getsettings);
            Assert.Equal(ServerFixture.BaseUrl + "/files/pia_bd.zip", data.Getbase);

            // The settings archive holds pia_s.xml with its links on this server.
            var response = await Global.WebClient.GetAsync(data.Getsettings);
            Assert.Equal("attachment; filename=pia_s.zip", string.Join(";", response.Content.Headers.GetValues("Content-Disposition")));
            var zip = new ZipArchive(await response.Content.ReadAsStreamAsync());
            var settings = (ItemDataSettingSettings)new XmlSerializer(typeof(ItemDataSettingSettings)).Deserialize(zip.GetEntry("pia_s.xml").Open());
            Assert.Equal(ServerFixture.BaseUrl + "/files/piapic.zip", settings.Urlpic);
            // The settings XML inside the zip has a field type2 with three options.
            Assert.Equal(3, settings.Fields.Field.Single(x => x.Id == "type2").Options.Option.Count);
        }

        [Fact]
        public void ReklamaFillsDataReklama()
        {
            // Clearing the list first shows that this call is what filled it.
            Global.DataReklama = null;
            Assert.True(WebData.GetDataReklama());
            Assert.Equal(2, Global.DataReklama.Count);
            Assert.Contains(Global.DataReklama, x => x.Content.Contains("<b>"));
        }

        [Fact]
        public void PushReachesTheServer()
        {
            var token = Guid.NewGuid().ToString("N");
            // Unsubscribing afterwards with the same item removes the token again.
            var item = new ItemRequsetPush { mode = WebData.RequestType.subscribe, id_user = 1, deviceID = "dev", deviceToken = token };
            Assert.True(WebData.PostRegistrationPush(item));
            Assert.True(ServerFixture.WaitForOutput("push: subscribe " + token + " (device dev)"));
            item.mode = WebData.RequestType.unsubscribe;
            Assert.True(WebData.PostRegistrationPush(item));
            Assert.True(ServerFixture.WaitForOutput("push: unsubscribe " + token));
        }

        [Fact]
        public void NonOkAnswersGiveFailures()
        {
            // An unknown database name gives null rather than an empty result.
            Assert.Null(WebData.GetDataBase("nosuch"));
            // Both links point to a path that does not exist, so each post gets a non-OK answer.
            Global.APILink = ServerFixture.BaseUrl + "/nosuch.php";
            Global.APIPush = Global.APILink;
            Assert.Null(WebData.PostAuth("a@example.ru", "HASH"));
            Assert.False(WebData.GetProfileData());
            Assert.False(WebData.PostRegistrationPush(new ItemRequsetPush { mode = 1, deviceToken = "t" }));
        }

        [Fact]
        public void UnparsableAnswersGiveFailures()
        {
            // An archive is a 200 answer that is not the XML asked for.
            Global.APILink = Global.APIDB = ServerFixture.BaseUrl + "/files/pia_bd.zip";
            // The archive comes back with status 200 but cannot be read as XML, so each call
            // fails.
            Assert.Null(WebData.GetDataBase(Global.db));
            Assert.False(WebData.GetProfileData());
            Assert.False(WebData.GetDataReklama());
        }

        [Fact]
        public void NoClientGivesFailures()
        {
            // With no client, every method returns null or false instead of throwing.
            Global.WebClient = null;
            Assert.Null(WebData.PostAuth("a@example.ru", "HASH"));
            Assert.Null(WebData.PostRegistration("a@example.ru", "HASH", "Иван", new Dictionary<string, string>()));
            Assert.Null(WebData.PostRegistrationKey("KEY"));
            Assert.False(WebData.GetProfileData());
            Assert.Null(WebData.GetDataBase(Global.db));
            Assert.False(WebData.GetDataReklama());
            Assert.False(WebData.PostRegistrationPush(new ItemRequsetPush()));
        }
    }
}
