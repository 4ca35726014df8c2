// Stand-in for the push server's device.php: subscribes and unsubscribes device tokens (ItemRequsetPush as JSON).
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Velbera.Server
{
    public class Push
    {
        // The values of WebData.RequestType.
        const int Subscribe = 1, Unsubscribe = 2;

        // Subscribed tokens and the device each came from.
        readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        public async Task Handle(HttpContext ctx)
        {
            JsonElement item;
            try
            {
                using (var document = await JsonDocument.ParseAsync(ctx.Request.Body))
                    item = document.RootElement.Clone();
            }
            catch (JsonException)
            {
                await Reply.Status(ctx, 0, 400);
                return;
            }

            var token = Reply.Text(item, "deviceToken");
            var mode = Reply.Text(item, "mode");
            if (token == string.Empty || (mode != Subscribe.ToString() && mode != Unsubscribe.ToString()))
            {
                await Reply.Status(ctx, 0, 400);
                return;
            }

            var device = Reply.Text(item, "deviceID");
            if (mode == Subscribe.ToString())
            {
                tokens[token] = device;
                Console.WriteLine("push: subscribe " + token + " (device " + device + ")");
            }
            else
            {
                string old;
                tokens.TryRemove(token, out old);
                Console.WriteLine("push: unsubscribe " + token);
            }
            await Reply.Status(ctx, 1);
        }
    }
}
