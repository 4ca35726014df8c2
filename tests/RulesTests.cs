/*
 * Tests that call the app's rules in the test process, on the Host that imitates Android
 * activities, dialogs and network: the full load with its failure paths, parsing, unzipping,
 * saving and reading back, downloading, hashing, filter rows and the detail card. Doc resolves
 * names under DataFile.path. Load starts LoadActivity and waits for its end. A throwaway TCP
 * catalogue lets a test name a settings archive that does not exist. Tests share Global state and
 * the one Host, so each sets the globals it depends on before acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Velbera.Droid;
using Xunit;

namespace Velbera.Tests
{
    /// <summary>The rules under the screens' jobs, called in-process; the app's storage is a fresh $HOME/Documents.</summary>
    public class RulesTests
    {
        /// <summary>
        /// A module initializer runs when the assembly loads, before any test, so every path the
        /// app derives from HOME during this run falls under the new folder.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void FreshHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "velbera-rules-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
        }

        /// <summary>
        /// Lazy starts the Host once per process, however many tests read host.Value, and only when
        /// a test needs it.
        /// </summary>
        static readonly Lazy<bool> host = new Lazy<bool>(() =>
        {
            // The Host gets the app's assembly and the folder that holds the storage.
            Host.Start(typeof(MainActivity).Assembly, Path.GetDirectoryName(DataFile.path));
            // Gives the app's statics a ConnectivityManager before any load checks the network.
            Statics.ConnectivityManager = new Android.Net.ConnectivityManager();
            return true;
        });

        /// <summary>
        /// Keeps every progress report in order, so the download test can check the last report
        /// apart from all the earlier ones.
        /// </summary>
        class Reports : List<DownloadBytesProgress>, IProgress<DownloadBytesProgress>
        {
            public void Report(DownloadBytesProgress value) => Add(value);
        }

        static string Doc(string name) => Path.Combine(DataFile.path, name);

        /// <summary>
        /// Option codes start at 11: Field("vendor", "производитель", "агрохим") has one option
        /// with Val "11" and Text "агрохим", and a second option would get "12".
        /// </summary>
        static ItemDataSettingField Field(string id, string name, params string[] options) => new ItemDataSettingField
        {
            Id = id, Name = name,
            Options = new ItemDataSettingOptions { Option = options.Select((x, i) => new ItemDataSettingOption { Val = (11 + i).ToString(), Text = x }).ToList() }
        };

        // Starts LoadActivity and waits until a new MainActivity is on top, or a dialog shows where the load ends in one.
        static Activity Load(bool endsInDialog = false)
        {
            Assert.True(host.Value);
            // A snapshot of the activities and the dialog count lets the wait tell a new
            // MainActivity or a new dialog from earlier ones.
            var (before, dialogs) = (Host.Activities.ToArray(), Host.Dialogs.Count);
            Host.Run(() => Application.Context.StartActivity(new Intent(Application.Context, typeof(LoadActivity))));
            // Polls every 50 ms for up to 30 s. It stops when a MainActivity that is not in the
            // snapshot is on top or, with endsInDialog, when the dialog count changes. On timeout
            // it still returns the top activity, and the caller's type check fails.
            for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end && (!endsInDialog || Host.Dialogs.Count == dialogs) && !(Host.Top is MainActivity && !before.Contains(Host.Top)); Thread.Sleep(50)) { }
            // Lets queued work finish before the asserts read Global and the files.
            Host.WaitIdle();
            return Host.Top;
        }

        // A catalogue whose version answer names a settings archive that the server doesn't have.
        static string CatalogueWithoutSettings()
        {
            // Port 0 lets the system pick a free port, which is read back for the URL below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var answer = Encoding.UTF8.GetBytes("<base><getsettings>" + ServerFixture.BaseUrl + "/files/none_s.zip</getsettings><getbase>" + ServerFixture.BaseUrl + "/files/pia_bd.zip</getbase></base>");
            ThreadPool.QueueUserWorkItem(o =>
            {
                // Serves connections one at a time for the rest of the run. It reads and ignores
                // lines up to the blank one that ends the headers, then sends the same answer each
                // time and closes.
                while (true)
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        for (var reader = new StreamReader(stream); !string.IsNullOrEmpty(reader.ReadLine());) { }
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n"));
                        stream.Write(answer);
                    }
            });
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/mapihandbooks.php";
        }

        [Fact]
        public void LoadActivity_DownloadsUnpacksParsesSavesAndOpensMain_OrFailsSafely()
        {
            ServerFixture.Use();
            // Only a user is set, so the checks after the load show that the load keeps the user
            // while it fills in the rest of the settings.
            Global.Settings = new ItemSettings { User = new ItemUser { Name = "Иван" } };
            Assert.IsType<MainActivity>(Load());
            foreach (var file in new[] { "pia_s.xml", "pia_bd.xml", "piapic/blank.png", "pia/reglament.htm", "apps.htm", "Settings.xml" })
                Assert.True(File.Exists(Doc(file)), file);
            // The downloaded archives are deleted once they are unpacked.
            Assert.Empty(Directory.GetFiles(DataFile.path, "pia*.zip"));
            Assert.True(Global.Settings.db_loaded);
            Assert.Equal("Иван", Global.Settings.User.Name);
            Assert.Equal(6, Global.ReferenceNormals.Count);

            // With the network off, the load stays on LoadActivity and shows Message2. finally
            // turns the network back on even if the assert fails, so later loads are not cut off.
            Host.NetworkOn = false;
            try { Assert.IsType<LoadActivity>(Load(true)); }
            finally { Host.NetworkOn = true; }
            Assert.Contains(Host.Dialogs, d => d.MessageText == Host.GetString(Resource.String.Message2));
            // A failed load leaves no wake lock held.
            Assert.Empty(Host.WakeLocks);

            // A catalogue URL that answers with nothing usable: the load still reaches main from
            // local files, but db_loaded is false and a warning is shown.
            Global.APIDB = ServerFixture.BaseUrl + "/missing.php";
            Assert.IsType<MainActivity>(Load());
            Assert.False(Global.Settings.db_loaded);
            Assert.Contains(Host.Dialogs, d => d.MessageText == "Неудалось получить последнию версию базы данных!");

            // A settings archive that can't be had only warns; the local settings are parsed, and when they name no
            // picture or page archive, nothing is unpacked for them.
            Global.Settings.User = new ItemUser { Name = "Иван" };
            Global.APIDB = CatalogueWithoutSettings();
            var settings = File.ReadAllText(Doc("pia_s.xml"));
            // Two passes: the local settings as saved, then with every urlpic and urlhtml element
            // removed. \1 makes the closing tag match the opening one.
            foreach (var local in new[] { settings, Regex.Replace(settings, "<(urlpic|urlhtml)>.*?</\\1>", "") })
            {
                File.WriteAllText(Doc("pia_s.xml"), local);
                var warnings = Host.Dialogs.Count(d => d.MessageText == "Неудалось получить последнию версию базы данных!");
                Assert.IsType<MainActivity>(Load());
                // Each pass adds exactly one warning.
                Assert.Equal(warnings + 1, Host.Dialogs.Count(d => d.MessageText == "Неудалось получить последнию версию базы данных!"));
                Assert.True(Global.Settings.db_loaded);
                Assert.Equal("Иван", Global.Settings.User.Name);
            }
        }

        [Fact]
        public void DataBaseLoad_ParsesProductsVolumesAndDefaultFieldLists()
        {
            // Settings with title on by default, and type2 off by default with two volume options.
            File.WriteAllText(Doc("t_s.xml"), "<settings><fields><field><name>название</name><id>title</id><default>1</default></field>"
                + "<field><name>том</name><id>type2</id><default>0</default><options><option val=\"1\">Гербициды</option><option val=\"2\">фунгициды</option></options></field></fields></settings>");
            // Product 7 has two urlhtml elements and a pav, product 8 has reklama 1, and product 9
            // has only an id.
            File.WriteAllText(Doc("t_bd.xml"), "<base><prep><id>7</id><title>А</title><type2>гербициды</type2><urlhtml>a.htm</urlhtml><urlhtml>b.htm</urlhtml><pav>x</pav></prep>"
                + "<prep><id>8</id><title>Б</title><type2>фунгициды</type2><reklama>1</reklama></prep><prep><id>9</id></prep></base>");
            Global.Settings = new ItemSettings { User = new ItemUser { Name = "Иван" }, db_loaded = true };

            DataBase.Load("t_s.xml", "t_bd.xml");

            var first = Global.DataProduct[0].data;
            // Keys keep document order without id. The second urlhtml is stored as urlhtml2, and a
            // missing reklama is added as "0".
            Assert.Equal(new[] { "title", "type2", "urlhtml", "urlhtml2", "pav", "reklama" }, first.Keys);
            Assert.Equal("b.htm", first["urlhtml2"]);
            Assert.Equal("0", first["reklama"]);
            Assert.Equal("1", Global.DataProduct[1].data["reklama"]);
            Assert.Equal("0", Global.DataProduct[2].data["reklama"]);
            // Product 9 has no title, so its local item is blank with Number 0.
            Assert.Equal(new[] { 7, 8, 0 }, Global.ReferenceNormals.Select(x => x.Number));
            // Volumes are numbered from 0 in option order.
            Assert.Equal(new[] { "Том 0: гербициды", "Том 1: фунгициды" }, Global.Volumes.Select(x => x.Title + " " + x.SubTitle));
            Assert.Equal("Иван", Global.Settings.User.Name);
            // Load clears db_loaded but keeps the user.
            Assert.False(Global.Settings.db_loaded);
            // Default field lists are built for three view types. Each follows the fields' default
            // flags, title on and type2 off, with the names capitalised.
            Assert.Equal(3, Global.Settings.SettingsShows.Select(x => x.TypeView).Distinct().Count());
            Assert.All(Global.Settings.SettingsShows, x => Assert.Equal(new[] { "Название:True", "Том:False" }, x.Items.Select(y => y.Name + ":" + y.IsShow)));
        }

        [Fact]
        public void UnZipFile_FillsTheSubfolderAndSkipsAnEntryLeavingIt()
        {
            // An archive with a top-level entry, one in a subfolder, and "../out.htm", whose path
            // climbs out of the target folder.
            using (var zip = ZipFile.Open(Doc("t.zip"), ZipArchiveMode.Create))
            {
                foreach (var name in new[] { "a.htm", "in/b.htm", "../out.htm" })
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write(name);
            }
            Assert.True(DataZip.UnZipFile("t.zip", "pages"));
            Assert.Equal("a.htm", File.ReadAllText(Doc("pages/a.htm")));
            Assert.Equal("in/b.htm", File.ReadAllText(Doc("pages/in/b.htm")));
            // The climbing entry must not land beside Documents or anywhere else through the
            // relative path.
            Assert.False(File.Exists(Doc("../out.htm")));
            Assert.False(File.Exists(Doc("pages/../out.htm")));
        }

        [Fact]
        public void DataFile_SavesAllAndLoadsThemBack()
        {
            // No favourites, so saving and reading back must cope with a null list.
            Global.ReferenceFavorite = null;
            Global.ReferenceNormals = new List<ItemProduct> { new ItemProduct { Number = 3, Title = "Жукобой" } };
            Global.Settings = new ItemSettings { db_loaded = true, SettingsShows = new List<ItemSettingsShow> { new ItemSettingsShow { TypeView = ItemSettingsShowType.SettingsTypeSearch, Items = new List<ItemSettingsShowCell> { new ItemSettingsShowCell { groupType = "pav", IsShow = true } } } } };
            Global.DataBase = new ItemDataBase { Getbase = "http://x/pia_bd.zip" };
            Global.DataBaseSettings = new ItemDataSettingSettings { Apps = "http://x/apps.htm" };
            DataFile.SaveAll();
            // The globals are nulled so the asserts can only pass on what DataBaseLoad reads back.
            Global.ReferenceNormals = null; Global.Settings = null; Global.DataBase = null; Global.DataBaseSettings = null;

            Assert.True(DataFile.DataBaseLoad());
            Assert.Equal("Жукобой", Global.ReferenceNormals.Single().Title);
            Assert.True(Global.Settings.db_loaded);
            Assert.Equal(ItemSettingsShowType.SettingsTypeSearch, Global.Settings.SettingsShows[0].TypeView);
            Assert.True(Global.Settings.SettingsShows[0].Items[0].IsShow);
            Assert.Equal("http://x/pia_bd.zip", Global.DataBase.Getbase);
            Assert.Equal("http://x/apps.htm", Global.DataBaseSettings.Apps);
        }

        [Fact]
        public void Download_ReportsProgressSavesUnderItsNameAndGives404()
        {
            ServerFixture.Use();
            var reports = new Reports();
            // 0 means success; a failure gives the HTTP status, as the 404 below shows.
            Assert.Equal(0, WebSupport.CreateDownloadTask(ServerFixture.BaseUrl + "/files/apps.htm", reports).Result);
            Assert.True(File.Exists(Doc("apps.htm")));
            Assert.True(reports.Last().IsFinished);
            Assert.Equal(1f, reports.Last().PercentComplete);
            // Only the last report is marked finished.
            Assert.All(reports.SkipLast(1), x => Assert.False(x.IsFinished));
            // A null progress is accepted.
            Assert.Equal(404, WebSupport.CreateDownloadTask(ServerFixture.BaseUrl + "/files/none.zip", null).Result);
        }

        [Fact]
        public void CreateMD5_GivesUpperHexOfTheAsciiBytes()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Statics.CreateMD5("abc"));
            // ASCII encoding turns each non-ASCII character into '?', so "яю" hashes the same as
            // "??".
            Assert.Equal(Statics.CreateMD5("??"), Statics.CreateMD5("яю"));
        }

        [Fact]
        public void FilterRows_FollowTheSettingsFields()
        {
            Global.DataBaseSettings = null;
            // With no settings there are no filter rows.
            Assert.Null(new FragmentFilterList(new MainActivity()).ItemFilters);

            Global.DataBaseSettings = new ItemDataSettingSettings { Fields = new ItemDataSettingFields { Field = new List<ItemDataSettingField> {
                Field("vendor", "производитель", "агрохим"), Field("concentration", "концентрация"), Field("title", "название"),
                Field("regdate", "дата"), Field("new", "новинка", "новинка"), Field("actionmaterial", "вещество", "глифосат", "манкоцеб") } } };
            var rows = new FragmentFilterList(new MainActivity()).ItemFilters;

            // The rows fall into two sections. The two-option field becomes Combox, the one-option
            // fields new and vendor become ComboxWithVal, regdate becomes Date and concentration
            // becomes EditText. title gets no row.
            Assert.Equal(new[] { ":Section1", "actionmaterial:Combox", "new:ComboxWithVal", "regdate:Date", ":Section2", "concentration:EditText", "vendor:ComboxWithVal" },
                rows.Select(x => x.Type + ":" + x.TypeEdit));
            // Combox values get their first letter raised.
            Assert.Equal(new[] { "Глифосат", "Манкоцеб" }, rows[1].ListValue);
            // A Date row has no value list.
            Assert.Null(rows[3].ListValue);
            Assert.Equal("производитель", rows[6].Name);
        }

        [Fact]
        public void DetailCard_ShowsSwitchedOnFilledFieldsAndCodesAsTexts()
        {
            Assert.True(host.Value);
            Global.DataBaseSettings = new ItemDataSettingSettings { Fields = new ItemDataSettingFields { Field = new List<ItemDataSettingField> {
                Field("title", "название"), Field("vendor", "производитель", "ооо «агрохим»"), Field("new", "новинка", "новинка"), Field("pav", "пав"), Field("culture", "культура") } } };
            Global.Settings = new ItemSettings { SettingsShows = new List<ItemSettingsShow> { new ItemSettingsShow { TypeView = ItemSettingsShowType.SettingsInfoProduct,
                Items = new[] { "title", "vendor", "new", "pav", "reklama", "id", "dose" }.Select(x => new ItemSettingsShowCell { groupType = x, IsShow = true }).ToList() } } };
            var info = new Dictionary<string, string> { { "id", "1" }, { "title", "агрострел" }, { "culture", "ячмень" }, { "vendor", "11" }, { "new", "99" },
                { "pav", " " }, { "reklama", "1" }, { "dose", "2 л/га" }, { "urlpic", "blank.png" }, { "urlhtml", "a.htm" }, { "urlhtml2", "b.htm" } };
            var activity = new MainActivity();
            var adapter = new DetailAdapter(activity, new ItemProduct { Info = info });

            // View type 0 is a field row, 1 the picture, and 2 each page (urlhtml, urlhtml2). The
            // four field rows are title, vendor, new and dose; pav is only a space, and reklama
            // and id are left out.
            Assert.Equal(new[] { 0, 0, 0, 0, 1, 2, 2 }, Enumerable.Range(0, adapter.ItemCount).Select(adapter.GetItemViewType));
            var shown = Enumerable.Range(0, 4).Select(i =>
            {
                // Each row is bound to its own fresh holder.
                var holder = (DetailHolder)adapter.OnCreateViewHolder(new Android.Support.V7.Widget.RecyclerView(activity), 0);
                adapter.OnBindViewHolder(holder, i);
                return holder.Title.Text + ":" + holder.TitleSub.Text;
            });
            // The code 11 shows as its option's text with a raised first letter. The code 99
            // matches no option and shows empty. dose has no settings field, so its id is the
            // label.
            Assert.Equal(new[] { "название:Агрострел", "производитель:Ооо «агрохим»", "новинка:", "dose:2 л/га" }, shown);

            // After a failed load the settings have no field lists: the card keeps its picture and pages, and the switches list nothing.
            Global.Settings = new ItemSettings();
            // Settings without field lists give an empty switch list.
            Assert.Equal(0, new SettingsInfoProductAdapter(activity, ItemSettingsShowType.SettingsInfoProduct).ItemCount);
            adapter = new DetailAdapter(activity, new ItemProduct { Info = info });
            // The card keeps only the picture and the two pages.
            Assert.Equal(new[] { 1, 2, 2 }, Enumerable.Range(0, adapter.ItemCount).Select(adapter.GetItemViewType));
        }
    }
}
