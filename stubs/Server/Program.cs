// Stand-in for the app's portal, catalogue and push servers (api.php, mapihandbooks.php, device.php): start-up and routes.
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Velbera.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            if (string.IsNullOrEmpty(app.Configuration["urls"]))
                app.Urls.Add("http://127.0.0.1:5080");

            // The data folder is copied beside Server.dll, so the server runs from any folder.
            var data = Path.Combine(AppContext.BaseDirectory, "data");
            // Registered users are kept in the phone's storage, so a first launch (that folder deleted) starts with none.
            var storage = Environment.GetEnvironmentVariable("VELBERA_DATA") ?? Path.Combine(Path.GetTempPath(), "velbera-device");
            var portal = new Portal(data, Path.Combine(storage, "server-users.json"));
            var catalogue = new Catalogue(data);
            var push = new Push();

            app.MapMethods("/api.php", new[] { "GET", "POST" }, portal.Handle);
            app.MapGet("/mapihandbooks.php", catalogue.Version);
            app.MapGet("/files/{name}", catalogue.Download);
            app.MapPost("/device.php", push.Handle);
            app.MapGet("/", () => "Velbera server stand-in: /api.php, /mapihandbooks.php, /files/NAME, /device.php");

            app.Run();
        }
    }

    /// <summary>
    /// What the handlers share: answers, the request's own base URL and reading JSON fields.
    /// </summary>
    public static class Reply
    {
        public static Task Xml(HttpContext ctx, string xml, int code = 200)
        {
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            return ctx.Response.WriteAsync(xml, Encoding.UTF8);
        }

        public static Task Status(HttpContext ctx, int status, int code = 200)
        {
            return Xml(ctx, "<status>" + status + "</status>", code);
        }

        /// <summary>
        /// Scheme, host and port as the caller reached this server, e.g. http://127.0.0.1:5080.
        /// </summary>
        public static string BaseUrl(HttpContext ctx)
        {
            return ctx.Request.Scheme + "://" + ctx.Request.Host + ctx.Request.PathBase;
        }

        /// <summary>
        /// A property as text: empty when missing or null, numbers as written.
        /// </summary>
        public static string Text(JsonElement item, string name)
        {
            JsonElement value;
            if (item.ValueKind != JsonValueKind.Object || !item.TryGetProperty(name, out value) || value.ValueKind == JsonValueKind.Null)
                return string.Empty;
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString();
        }

        public static readonly JsonSerializerOptions Readable = new JsonSerializerOptions
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
    }
}
