// Stand-in for the portal's api.php: sign-in (auth, setanketa), the licence check (paidkey), the registration form (getanketa) and promotions (getreklama).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Velbera.Server
{
    public class Portal
    {
        // Status codes as the app reads them.
        const int Ok = 1, Unknown = 2, Refused = 2, WrongPassword = 5, Bad = 0;

        readonly string data, usersFile;

        // Users by e-mail; kept in usersFile too, so a restart remembers them.
        readonly ConcurrentDictionary<string, User> users = new ConcurrentDictionary<string, User>(StringComparer.OrdinalIgnoreCase);

        class User
        {
            public string Email;
            public string Name;
            public string Password;
            public Dictionary<string, string> Answers;
        }

        static readonly JsonSerializerOptions Kept = new JsonSerializerOptions { IncludeFields = true };

        public Portal(string data, string usersFile)
        {
            this.data = data;
            this.usersFile = usersFile;
            if (File.Exists(usersFile))
            {
                foreach (var user in JsonSerializer.Deserialize<User[]>(File.ReadAllText(usersFile), Kept))
                    users[user.Email] = user;
            }
        }

        public async Task Handle(HttpContext ctx)
        {
            var method = ctx.Request.Query["method"].ToString();
            switch (method)
            {
                case "auth":
                case "setanketa":
                case "paidkey":
                    var field = method == "auth" ? "authdata" : method == "setanketa" ? "anketadata" : "keydata";
                    var item = await ReadForm(ctx, field);
                    if (item == null)
                    {
                        await Reply.Status(ctx, Bad, 400);
                        return;
                    }
                    var status = method == "auth" ? Auth(item.Value) : method == "setanketa" ? Register(item.Value) : Key(item.Value);
                    await Reply.Status(ctx, status);
                    return;
                case "getanketa":
                    await Reply.Xml(ctx, XDocument.Load(Path.Combine(data, "anketa.xml")).ToString());
                    return;
                case "getreklama":
                    await Reply.Xml(ctx, XDocument.Load(Path.Combine(data, "reklama.xml")).ToString());
                    return;
                default:
                    await Reply.Status(ctx, Bad, 404);
                    return;
            }
        }

        /// <summary>
        /// The form field holds UTF-8 JSON in Base64 (Global.EncodeTo64); null when missing or broken.
        /// </summary>
        static async Task<JsonElement?> ReadForm(HttpContext ctx, string field)
        {
            if (!ctx.Request.HasFormContentType)
                return null;
            var form = await ctx.Request.ReadFormAsync();
            try
            {
                var json = Encoding.UTF8.GetString(Convert.FromBase64String(form[field].ToString()));
                using (var document = JsonDocument.Parse(json))
                    return document.RootElement.Clone();
            }
            catch (FormatException)
            {
                return null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// 1 for a registered e-mail with its password hash, 5 for a wrong password, 2 for an unknown e-mail.
        /// </summary>
        int Auth(JsonElement item)
        {
            var email = Reply.Text(item, "email").Trim();
            User user;
            if (!users.TryGetValue(email, out user))
            {
                Console.WriteLine("auth: unknown " + email);
                return Unknown;
            }
            var right = user.Password == Reply.Text(item, "password");
            Console.WriteLine("auth: " + (right ? "signed in " : "wrong password ") + email);
            return right ? Ok : WrongPassword;
        }

        /// <summary>
        /// Keeps e-mail, name, the password hash as sent and the form's answers; an e-mail already kept is refused.
        /// </summary>
        int Register(JsonElement item)
        {
            var user = new User
            {
                Email = Reply.Text(item, "email").Trim(),
                Name = Reply.Text(item, "fio").Trim(),
                Password = Reply.Text(item, "password"),
                Answers = new Dictionary<string, string>()
            };
            if (user.Email == string.Empty || user.Password == string.Empty)
                return Bad;

            JsonElement anketa;
            if (item.TryGetProperty("anketa", out anketa) && anketa.ValueKind == JsonValueKind.Object)
            {
                foreach (var answer in anketa.EnumerateObject())
                    user.Answers[answer.Name] = Reply.Text(anketa, answer.Name);
            }

            if (!users.TryAdd(user.Email, user))
            {
                Console.WriteLine("registration refused: " + user.Email + " is already registered");
                return Refused;
            }
            lock (users)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(usersFile));
                File.WriteAllText(usersFile, JsonSerializer.Serialize(users.Values, Kept));
            }
            Console.WriteLine("registered: " + user.Email + " " + user.Name + " " + JsonSerializer.Serialize(user.Answers, Reply.Readable));
            return Ok;
        }

        /// <summary>
        /// A licence server's stand-in: no key passes.
        /// </summary>
        int Key(JsonElement item)
        {
            Console.WriteLine("paidkey: refused " + Reply.Text(item, "key"));
            return Refused;
        }
    }
}
