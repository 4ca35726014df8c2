using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Velbera.Tests
{
    /// <summary>
    /// Runs the device (stubs/Device) on the server stand-in as the README starts it: commands go in on
    /// standard input, and what the phone printed comes back.
    /// </summary>
    public class Phone
    {
        /// <summary>The phone's storage; a new one is a first launch, and it is kept between runs.</summary>
        public string Data { get; } = Path.Combine(Path.GetTempPath(), "velbera-test-" + Guid.NewGuid().ToString("N"));

        public string Documents => Path.Combine(Data, "Documents");

        public string Run(params string[] commands)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            info.ArgumentList.Add(ServerFixture.Built("Device"));
            info.Environment["VELBERA_SERVER"] = ServerFixture.Start();
            info.Environment["VELBERA_DATA"] = Data;
            using (var process = Process.Start(info))
            {
                process.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(120000), "the device did not quit");
                return output.Result;
            }
        }

        /// <summary>A new user signs in through the app and the data load reaches the main screen.</summary>
        public string SignIn(params string[] then)
        {
            ServerFixture.Use();
            var email = Guid.NewGuid().ToString("N") + "@example.ru";
            Assert.Equal(1, WebData.PostRegistration(email, Droid.Statics.CreateMD5("secret1"), "Иван", new System.Collections.Generic.Dictionary<string, string> { { "0", "2" } }));
            var commands = new[] { "wait StartScreen", "tap buttonStartScreenAuthorization", "type atLogin " + email, "type atPassword secret1", "tap atbutLogin", "wait activity: MainActivity 60" };
            return Run(commands.Concat(then).ToArray());
        }
    }
}
