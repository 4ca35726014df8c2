// Stand-in for the catalogue's mapihandbooks.php and its downloads: version info, and archives zipped from the data folder when asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Velbera.Server
{
    public class Catalogue
    {
        static readonly Regex SafeName = new Regex("^[A-Za-z0-9_-]+$");

        readonly string data;

        public Catalogue(string data)
        {
            this.data = data;
        }

        /// <summary>
        /// mapihandbooks.php?method=getversion&amp;name=N: a handbook is the pair N_s.xml (settings) and
        /// N_bd.xml (database) in the data folder; version, verdate and app are the database root's attributes.
        /// </summary>
        public async Task Version(HttpContext ctx)
        {
            var name = ctx.Request.Query["name"].ToString();
            var db = Path.Combine(data, name + "_bd.xml");
            if (ctx.Request.Query["method"] != "getversion" || !SafeName.IsMatch(name)
                || !File.Exists(db) || !File.Exists(Path.Combine(data, name + "_s.xml")))
            {
                ctx.Response.StatusCode = 404;
                return;
            }

            var root = XDocument.Load(db).Root;
            var files = Reply.BaseUrl(ctx) + "/files/";
            var answer = new XElement("base",
                new XElement("version", (string)root.Attribute("version")),
                new XElement("verdate", (string)root.Attribute("verdate")),
                new XElement("getsettings", files + name + "_s.zip"),
                new XElement("getbase", files + name + "_bd.zip"),
                new XElement("app", (string)root.Attribute("app")));
            await Reply.Xml(ctx, answer.ToString());
        }

        /// <summary>
        /// files/NAME.zip holds data/NAME.xml (a settings file with its links made this server's own)
        /// or the files of the folder data/NAME/, all at the archive's root; other names are data
        /// files served as they are (the help page apps.htm). Anything else is not found.
        /// </summary>
        public async Task Download(HttpContext ctx)
        {
            var name = (string)ctx.Request.RouteValues["name"];
            var stem = Path.GetFileNameWithoutExtension(name);
            var extension = Path.GetExtension(name).ToLowerInvariant();
            byte[] body = null;

            if (SafeName.IsMatch(stem) && extension == ".zip")
            {
                var xml = Path.Combine(data, stem + ".xml");
                var folder = Path.Combine(data, stem);
                if (File.Exists(xml))
                    body = Zip(new[] { new KeyValuePair<string, byte[]>(stem + ".xml", Encoding.UTF8.GetBytes(Rewrite(ctx, xml))) });
                else if (Directory.Exists(folder))
                    body = Zip(Directory.GetFiles(folder).OrderBy(x => x, StringComparer.Ordinal)
                        .Select(x => new KeyValuePair<string, byte[]>(Path.GetFileName(x), File.ReadAllBytes(x))));
            }
            else if (SafeName.IsMatch(stem) && (extension == ".htm" || extension == ".html") && File.Exists(Path.Combine(data, name)))
            {
                body = File.ReadAllBytes(Path.Combine(data, name));
            }

            if (body == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }

            ctx.Response.ContentType = extension == ".zip" ? "application/zip" : "text/html; charset=utf-8";
            ctx.Response.ContentLength = body.Length;
            // Unquoted: WebSupport takes the file name as the text after '='.
            ctx.Response.Headers["Content-Disposition"] = "attachment; filename=" + name;
            await ctx.Response.Body.WriteAsync(body, 0, body.Length);
        }

        /// <summary>
        /// A settings file's url, urlhtml, urlpic and apps are kept as paths (/files/...) and
        /// answered as full links to this server, as the caller reached it.
        /// </summary>
        static string Rewrite(HttpContext ctx, string file)
        {
            var document = XDocument.Load(file);
            if (document.Root.Name == "settings")
            {
                foreach (var link in new[] { "url", "urlhtml", "urlpic", "apps" })
                {
                    var element = document.Root.Element(link);
                    if (element != null && element.Value.StartsWith("/"))
                        element.Value = Reply.BaseUrl(ctx) + element.Value;
                }
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + document;
        }

        static byte[] Zip(IEnumerable<KeyValuePair<string, byte[]>> entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var entry in entries)
                    {
                        using (var output = zip.CreateEntry(entry.Key).Open())
                            output.Write(entry.Value, 0, entry.Value.Length);
                    }
                }
                return stream.ToArray();
            }
        }
    }
}
