// Stand-in for Voicemod Desktop's local WebSocket API: listens on ws://localhost:PORT/vmpapi/ (--port, default 59125),
// holds the voices of a JSON file (--voices, default stubs/Voicemod/voices.json, read again at each getVoices), the
// current voice and the mic mute, voice changer and hear-my-voice toggles, and prints each request and each change.
// A line `load ID` on standard input changes the current voice as a click in Voicemod Desktop would.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

// Each accepted WebSocket gets its own Serve loop, which joins possibly split frames into one JSON
// request and hands it to Answer; Answer switches on the action. A shared semaphore lets only one
// send run at a time across all clients. LoadVoice, whether from a request or from a typed `load
// ID` line, sends currentUpdated to every connected client.
int port = args.Contains("--port") ? int.Parse(args[Array.IndexOf(args, "--port") + 1]) : 59125;
string voicesFile = args.Contains("--voices") ? args[Array.IndexOf(args, "--voices") + 1] : "stubs/Voicemod/voices.json";
var clients = new List<WebSocket>();
var sendLock = new SemaphoreSlim(1);
string currentVoice = "";
bool muteMic = false, voiceChanger = true, hearMyVoice = false;

JsonArray ReadVoices() => JsonNode.Parse(File.ReadAllText(voicesFile))!.AsArray();

async Task Send(WebSocket client, JsonObject message)
{
    await sendLock.WaitAsync();
    try { await client.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, default); }
    catch (WebSocketException) { }
    finally { sendLock.Release(); }
}

async Task LoadVoice(string id)
{
    if (!ReadVoices().Any(v => (string)v!["id"]! == id))
    {
        Console.WriteLine($"[Voicemod] unknown voice {id}");
        return;
    }
    currentVoice = id;
    Console.WriteLine($"[Voicemod] current voice: {id}");
    WebSocket[] all;
    lock (clients) all = clients.ToArray();
    foreach (var client in all)
        await Send(client, new JsonObject { ["eventType"] = "currentUpdated", ["payload"] = new JsonObject { ["id"] = id } });
}

async Task Answer(WebSocket client, JsonNode request)
{
    var payload = request["payload"];
    string action = (string?)payload?["action"] ?? (payload?["clientKey"] != null ? "registerClient" : "?");
    Console.WriteLine($"[Voicemod] request {action}");
    JsonNode? answer = null;
    switch (action)
    {
        case "registerClient":
            answer = new JsonObject { ["status"] = new JsonObject { ["code"] = 200, ["description"] = "Connection authorized" } };
            break;
        case "getVoices":
            answer = new JsonObject { ["voices"] = new JsonObject { ["user"] = ReadVoices() } };
            break;
        case "getCurrentVoice":
            answer = new JsonObject { ["voiceId"] = currentVoice };
            break;
        case "loadVoice":
            await LoadVoice((string?)payload?["voiceID"] ?? "");
            break;
        case "toggleMuteMic":
            Console.WriteLine($"[Voicemod] mic muted: {muteMic = !muteMic}");
            break;
        case "toggleVoiceChanger":
            Console.WriteLine($"[Voicemod] voice changer on: {voiceChanger = !voiceChanger}");
            break;
        case "toggleHearMyVoice":
            Console.WriteLine($"[Voicemod] hear my voice: {hearMyVoice = !hearMyVoice}");
            break;
    }
    if (answer != null)
        await Send(client, new JsonObject { ["actionID"] = (string?)request["actionID"], ["actionType"] = action, ["payload"] = answer });
}

async Task Serve(WebSocket client)
{
    lock (clients) clients.Add(client);
    Console.WriteLine("[Voicemod] client connected");
    var buffer = new byte[64 * 1024];
    try
    {
        while (true)
        {
            var message = new MemoryStream();
            WebSocketReceiveResult received;
            do
            {
                received = await client.ReceiveAsync(buffer, default);
                message.Write(buffer, 0, received.Count);
            } while (!received.EndOfMessage);
            if (received.MessageType == WebSocketMessageType.Close) break;
            await Answer(client, JsonNode.Parse(message.ToArray())!);
        }
    }
    catch (WebSocketException) { }
    lock (clients) clients.Remove(client);
    Console.WriteLine("[Voicemod] client gone");
}

currentVoice = (string)ReadVoices()[0]!["id"]!;
var listener = new HttpListener();
listener.Prefixes.Add($"http://localhost:{port}/vmpapi/");
listener.Start();
Console.WriteLine($"[Voicemod] listening on ws://localhost:{port}/vmpapi/ with the voices of {voicesFile}");

_ = Task.Run(async () =>
{
    string? line;
    while ((line = Console.ReadLine()) != null)
        if (line.StartsWith("load ")) await LoadVoice(line.Substring(5).Trim());
});

while (true)
{
    var context = await listener.GetContextAsync();
    if (!context.Request.IsWebSocketRequest)
    {
        context.Response.StatusCode = 400;
        context.Response.Close();
        continue;
    }
    var webSocket = (await context.AcceptWebSocketAsync(null)).WebSocket;
    _ = Task.Run(() => Serve(webSocket));
}
