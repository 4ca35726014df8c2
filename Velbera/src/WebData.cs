/*
 * Talks to the server over Global.WebClient and stores the replies in Global. WebGet and the two
 * WebPOST overloads send a request and pack the status, body text and a date into an ItemRequest.
 * The public methods block on those tasks with .Result, check for 200 OK, parse the XML reply and
 * write what they find into Global: Settings.App_id, the registration lists, CacheForm and
 * DataReklama. Failures come back as null or false rather than as exceptions. DataInit turns the
 * registration questionnaire and settings XML into the Global lists, and Global.LoadData has to
 * run before any request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Velbera
{
    public static class WebData
    {
        /// <summary>
        /// Values of ItemRequsetPush.mode for the push server.
        /// </summary>
        public static class RequestType
        {
            public const int subscribe = 1;
            public const int unsubscribe = 2;
        }

        /// <summary>
        /// Any exception, including one from a null WebClient, becomes a BadGateway result with the
        /// exception text in Messages and null Content. Every caller treats this as a failed non-OK
        /// reply.
        /// </summary>
        async static Task<ItemRequest> WebGet(string url)
        {
            try
            {
                var item = new ItemRequest();

                var response = await Global.WebClient.GetAsync(url);
                // Non-success statuses are not thrown. Their body is read as well, and the caller
                // is left to check the status.
                var content = response.Content.ReadAsStringAsync().Result;

                item.Code = response.StatusCode;
                item.Content = content;
                // Only the date part of the server's Date header is kept, so a reply stamped 14:30
                // gives midnight of that day. Without the header, the local DateTime.Now is used
                // with its time.
                item.Date = response.Headers.Date == null ? DateTime.Now : response.Headers.Date.Value.Date;

                return item;
            }
            catch (Exception ex)
            {
                return new ItemRequest { Code = System.Net.HttpStatusCode.BadGateway, Messages = ex.ToString(), Content = null };
            }

        }

        /// <summary>
        /// Sends the pairs as a form-encoded body. Only WebException is caught here; any other
        /// exception leaves through the returned task, and the public callers' catch blocks turn it
        /// into null.
        /// </summary>
        async static Task<ItemRequest> WebPOST(string requset, KeyValuePair<string, string>[] value)
        {
            try
            {
                var item = new ItemRequest();

                // Each pair becomes one URL-encoded name=value field, so the + and = characters in
                // a Base64 value are percent-escaped.
                var content = new FormUrlEncodedContent(value);

                var response = await Global.WebClient.PostAsync(requset, content);
                var result = response.Content.ReadAsStringAsync().Result;

                item.Code = response.StatusCode;
                item.Content = result;
                item.Date = response.Headers.Date == null ? DateTime.Now : response.Headers.Date.Value.Date;

                return item;
            }
            catch (System.Net.WebException webException)
            {
                string responseText;
                using (var reader = new StreamReader(webException.Response.GetResponseStream()))
                    responseText = reader.ReadToEnd();

                return new ItemRequest
                {
                    Code = System.Net.HttpStatusCode.BadGateway,
                    Messages = webException.ToString(),
                    Content = responseText
                };
            }
        }

        /// <summary>
        /// Works like the form overload, but sends the string as the body unchanged, with content
        /// type application/json and UTF-8 charset.
        /// </summary>
        async static Task<ItemRequest> WebPOST(string requset, string value)
        {
            try
            {
                var item = new ItemRequest();

                var content = new StringContent(value, Encoding.UTF8, "application/json");

                var response = await Global.WebClient.PostAsync(requset, content);
                var result = response.Content.ReadAsStringAsync().Result;

                item.Code = response.StatusCode;
                item.Content = result;
                item.Date = response.Headers.Date == null ? DateTime.Now : response.Headers.Date.Value.Date;

                return item;
            }
            catch (System.Net.WebException webException)
            {
                string responseText;
                using (var reader = new StreamReader(webException.Response.GetResponseStream()))
                    responseText = reader.ReadToEnd();

                return new ItemRequest
                {
                    Code = System.Net.HttpStatusCode.BadGateway,
                    Messages = webException.ToString(),
                    Content = responseText
                };
            }
        }

        /// <summary>
        /// Sends item as JSON to the push endpoint and returns true only for 200 OK. Json.NET
        /// writes the public fields under their declared names, e.g. {"mode":1,"id_user":7,...}.
        /// </summary>
        public static bool PostRegistrationPush(ItemRequsetPush item)
        {
            try
            {
                // Result wraps a failed task in an AggregateException, which the catch below turns
                // into false.
                var result = WebPOST(Global.APIPush, JsonConvert.SerializeObject(item)).Result;
                if (result.Code != System.Net.HttpStatusCode.OK)
                    return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// запускаем авторизацию
        /// </summary>
        public static int? PostAuth(string _email, string _password, string _product = "mobileDevice")
        {
            try
            {
                // The credentials go out as JSON with keys email, password and product. EncodeTo64
                // then Base64-encodes that JSON, and it is sent as the single form field authdata.
                var data = new Dictionary<string, object>
                {
                    { "email", _email},
                    { "password", _password},
                    { "product", _product}
                };
                var json = JsonConvert.SerializeObject(data);

                var result = WebPOST(Global.APILink + "?method=auth", new[]
                {
                    new KeyValuePair<string, string>("authdata", Global.EncodeTo64(json))
                }).Result;

                if (result.Code != System.Net.HttpStatusCode.OK)
                    return null;

                // The reply is expected to be XML with a status root element whose text is an
                // integer. A missing element or non-numeric text throws, and the method returns
                // null.
                var document = XDocument.Parse(result.Content as string);
                // Settings is created when absent so that App_id has somewhere to go.
                if (Global.Settings == null)
                    Global.Settings = new ItemSettings();

                // могут покуптаь только проверкой ключа!
                if (document.Element("status").Attribute("app_id") != null && document.Element("status").Attribute("app_id").Value != null)
                    Global.Settings.App_id = int.Parse(document.Element("status").Attribute("app_id").Value);

                // App_id is stored before the status text is parsed, so it stays updated even when
                // the status parse fails and null is returned.
                return int.Parse(document.Element("status").Value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same round trip as PostAuth, but with method setanketa and field anketadata. _anketa is
        /// written as a nested JSON object, e.g. "anketa":{"0":"5"}, and no App_id is read from the
        /// reply.
        /// </summary>
        public static int? PostRegistration(string _email, string _password, string _usernameFull, Dictionary<string, string> _anketa)
        {
            try
            {
                var data = new Dictionary<string, object>
                {
                    { "email", _email},
                    { "fio", _usernameFull},
                    { "password", _password},
                    { "anketa", _anketa}
                };
                var json = JsonConvert.SerializeObject(data);

                var result = WebPOST(Global.APILink + "?method=setanketa", new[]
                {
                    new KeyValuePair<string, string>("anketadata", Global.EncodeTo64(json))
                }).Result;

                if (result.Code != System.Net.HttpStatusCode.OK)
                    return null;

                var document = XDocument.Parse(result.Content as string);
                return int.Parse(document.Element("status").Value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same request and reply handling as PostAuth, including the app_id update, with the key
        /// and product sent in the keydata field under method paidkey.
        /// </summary>
        public static int? PostRegistrationKey(string key, string _product = "mobileDevice")
        {
            try
            {
                var data = new Dictionary<string, object>
                {
                    { "key", key},
                    { "product", _product}
                };
                var json = JsonConvert.SerializeObject(data);

                var result = WebPOST(Global.APILink + "?method=paidkey", new[]
                {
                    new KeyValuePair<string, string>("keydata", Global.EncodeTo64(json))
                }).Result;

                if (result.Code != System.Net.HttpStatusCode.OK)
                    return null;

                var document = XDocument.Parse(result.Content as string);

                if (Global.Settings == null)
                    Global.Settings = new ItemSettings();

                // могут покуптаь только проверкой ключа!
                if (document.Element("status").Attribute("app_id") != null && document.Element("status").Attribute("app_id").Value != null)
                    Global.Settings.App_id = int.Parse(document.Element("status").Attribute("app_id").Value);

                return int.Parse(document.Element("status").Value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// загружаем данные для регистрации
        /// </summary>
        public static bool GetProfileData()
        {
            try
            {
                var result = WebGet(Global.APILink + "?method=getanketa").Result;

                if (result.Code != System.Net.HttpStatusCode.OK)
                    return false;

                // The raw XML is cached before parsing, so CacheForm is set even when the parse
                // below fails.
                Global.CacheForm = result.Content;
                return DataInit.ParseDataForRegistration(result.Content as string);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// получаем базу данных
        /// </summary>
        public static ItemDataBase GetDataBase(string nameDb)
        {

            try
            {
                // The database name is appended to the query as given; for example, Global.db
                // yields ...&name=pia.
                var result = WebGet(Global.APIDB + "?method=getversion" + "&name=" + nameDb).Result;

                if (result.Code != System.Net.HttpStatusCode.OK)
                    return null;

                var reader = new System.IO.StringReader(result.Content as string);
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ItemDataBase));
                // A body that does not deserialize to ItemDataBase throws and is returned as null.
                return serializer.Deserialize(reader) as ItemDataBase;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool GetDataReklama()
        {

            try
            {
                var result = WebGet(Global.APILink + "?method=getreklama").Result;

                if (result.Code != System.Net.HttpStatusCode.OK)
                    return false;

                var reader = new System.IO.StringReader(result.Content as string);
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ItemDataReklama));
                var item = serializer.Deserialize(reader) as ItemDataReklama;

                // DataReklama keeps its previous list when nothing was deserialized.
                if (item != null)
                    Global.DataReklama = item.Item;

                return item != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Uses public fields, not properties. Json.NET serializes them under these exact names, which
    /// is the form PostRegistrationPush sends.
    /// </summary>
    public class ItemRequsetPush
    {
        public int mode;
        public int id_user;
        public string deviceID;
        public string deviceToken;
        public int devicePlatform;
        public ItemRequsetPush() { }
    }

    /// <summary>
    /// Content is typed object, but this code stores only strings or null in it, and callers read
    /// it back with as string.
    /// </summary>
    public class ItemRequest
    {
        public ItemRequest() { }

        public System.Net.HttpStatusCode Code { get; set; }

        public string Messages { get; set; }

        public object Content { get; set; }

        public DateTime Date { get; set; }
    }

    public static class DataInit
    {
        /// <summary>
        /// закидываем анкету
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string InputDataForRegistration(string data)
        {
            // Round-trips the text through XDocument. It returns the text re-indented and without
            // the XML declaration, or an empty string when the text is not well-formed XML.
            try
            {
                var document = XDocument.Parse(data);
                return document.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static bool ParseDataForRegistration(string data)
        {
            try
            {
                // The four lists are replaced one after another. If a later group throws, the
                // earlier lists already hold new data, and the method still returns false.
                var document = XDocument.Parse(data);

                // регионы
                Global.Regions = _parseDataForRegistration(document, "0");
                
                // градация для пользователя
                Global.KindOfActivityLivestocks = _parseDataForRegistration(document, "1");

                // должность в хозяйтсве
                Global.KindOfActivityCrops = _parseDataForRegistration(document, "2");

                // должность в компании или ассоциации
                Global.KindOfActivityAnys = _parseDataForRegistration(document, "3");

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Expects an anketa root whose children each carry an id attribute naming a group and hold
        /// option elements with a numeric id attribute. For example, &lt;q id="0"&gt;&lt;option
        /// id="5"&gt;North&lt;/option&gt;&lt;/q&gt; gives Name North and Number 5. A child without
        /// an id attribute, or a non-numeric option id, throws. A group with no matching child
        /// gives an empty list.
        /// </summary>
        private static List<ItemCheck> _parseDataForRegistration(XDocument document, string id)
        {
            return document
                .Element("anketa")
                .Elements()
                .Where(x => x.Attribute("id").Value == id)
                .Elements("option")
                .Select(x => new ItemCheck
                {
                    Name = x.Value,
                    Number = int.Parse(x.Attribute("id").Value)
                })
                .ToList();
        }

        public static bool ParseSettings(string source)
        {
            try
            {
                // Volumes is appended to rather than replaced, so each call adds the options again
                // to whatever the list already holds.
                if (Global.Volumes == null)
                    Global.Volumes = new List<ItemVolume>();

                // Reads the same settings/fields/field layout that the ModelSettings classes
                // describe. A missing settings, fields or id element throws and gives false.
                var xdocument = XDocument.Parse(source).Element("settings");
                var field = xdocument.Element("fields");
                foreach (var item in field.Elements("field"))
                {
                    if (item.Element("id").Value == "type2")
                    {
                        foreach (var val in item.Element("options").Elements("option"))
                        {
                            // Only the type2 field's options are used. Each option's text becomes
                            // a Title, and SubTitle stays null.
                            Global.Volumes.Add(new ItemVolume { Title = val.Value });
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
