// Stand-in for the launcher's API and live-chat servers, which can't be had here. It serves the
// execute forms that Newton_Main posts to /api and the socket that LiveChatManager opens at /chat,
// keeping accounts (seeded from accounts.json), tokens, friendships and messages in memory.
// Start it with --urls http://127.0.0.1:5000; --LiveChat false offers no live chat.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public class Account
{
    public int UserId { get; set; }
    public int AccountId { get; set; }
    public string Username { get; set; }
    public string Nickname { get; set; }
    public string Password { get; set; }
    public List<int> Friends { get; set; }
}

public record StoredMessage(int SenderId, int Receiver, string Message, string DateSent, string SenderNickname, string SenderAvatarUrl);

public static class StubServer
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")));
        var tokens = new ConcurrentDictionary<string, Account>();
        var messages = new List<StoredMessage>();
        var sockets = new ConcurrentDictionary<WebSocket, Account>();
        var sending = new SemaphoreSlim(1);

        async Task Push(IEnumerable<WebSocket> to, object payload)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(payload);
            await sending.WaitAsync();
            try
            {
                foreach (var ws in to.Where(ws => ws.State == WebSocketState.Open))
                    await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, default);
            }
            finally { sending.Release(); }
        }

        app.MapPost("/api", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var refused = Results.Json(new { Sent = false });
            if (form["execute"] == "100")
            {
                var account = accounts.FirstOrDefault(a => a.Username == form["username"] && a.Password == form["password"]);
                if (account == null)
                    return refused;
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                tokens[token] = account;
                return Results.Json(new { Sent = true, Token = token, UserId = account.UserId.ToString(), Account = new { Id = account.AccountId, account.Username, AvatarUrl = "" } });
            }
            if (!tokens.TryGetValue(form["token"].ToString(), out var me))
                return refused;
            switch (form["execute"].ToString())
            {
                case "110":
                    if (form["md5username"] != Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(me.Username))))
                        return refused;
                    lock (accounts)
                        return Results.Json(new
                        {
                            Sent = true,
                            Friends = accounts.Where(a => me.Friends.Contains(a.AccountId))
                                .Select(a => new { Id = a.UserId, a.AccountId, a.Nickname, IsOnline = sockets.Values.Contains(a) }).ToList()
                        });
                case "116":
                    var friend = accounts.FirstOrDefault(a => a.Username == form["friend_username"]);
                    if (friend == null || friend == me)
                        return refused;
                    lock (accounts)
                    {
                        if (!me.Friends.Contains(friend.AccountId)) me.Friends.Add(friend.AccountId);
                        if (!friend.Friends.Contains(me.AccountId)) friend.Friends.Add(me.AccountId);
                    }
                    return Results.Json(new { Sent = true });
                case "120":
                    int other = int.Parse(form["friend_account_id"]);
                    lock (messages)
                        return Results.Json(new
                        {
                            Sent = true,
                            Messages = messages.Where(m => (m.SenderId == me.AccountId && m.Receiver == other) || (m.SenderId == other && m.Receiver == me.AccountId)).ToList()
                        });
                case "121":
                    lock (messages)
                        messages.Add(new StoredMessage(me.AccountId, int.Parse(form["receiver_id"]), form["message"], DateTime.Now.ToString("g"), me.Nickname, ""));
                    return Results.Json(new { Sent = true });
                case "130":
                    return Results.Json(new { Sent = true, Url = app.Configuration["LiveChat"] == "false" ? "" : $"ws://{request.Host}/chat" });
            }
            return refused;
        });

        // A socket signs in with its token, hears who else is online, and relays messages to the
        // receiver's sockets; the others hear when its user comes online or goes offline.
        app.UseWebSockets();
        app.Map("/chat", async (HttpContext context) =>
        {
            using var ws = await context.WebSockets.AcceptWebSocketAsync();
            var signIn = await Receive(ws);
            if (signIn == null || !tokens.TryGetValue((string)signIn["token"] ?? "", out var me))
                return;
            // Joining and leaving are taken one at a time, so each user hears of another once.
            List<Account> online;
            List<WebSocket> hearing;
            lock (sockets)
            {
                online = sockets.Values.Where(a => a != me).Distinct().ToList();
                hearing = sockets.Values.Contains(me) ? [] : sockets.Keys.ToList();
                sockets[ws] = me;
            }
            foreach (var account in online)
                await Push([ws], new { type = "online", userId = account.UserId.ToString() });
            await Push(hearing, new { type = "online", userId = me.UserId.ToString() });
            JsonNode message;
            while ((message = await Receive(ws)) != null)
            {
                if ((string)message["type"] == "message")
                    await Push(sockets.Where(s => s.Value.AccountId.ToString() == (string)message["receiverId"]).Select(s => s.Key),
                        new { type = "message", senderId = me.AccountId.ToString(), title = (string)message["title"], message = (string)message["message"] });
            }
            lock (sockets)
            {
                sockets.TryRemove(ws, out _);
                hearing = sockets.Values.Contains(me) ? [] : sockets.Keys.ToList();
            }
            await Push(hearing, new { type = "offline", userId = me.UserId.ToString() });
            if (ws.State == WebSocketState.CloseReceived)
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);
        });
        return app;
    }

    static async Task<JsonNode> Receive(WebSocket ws)
    {
        var buffer = new byte[4096];
        var received = new MemoryStream();
        while (true)
        {
            WebSocketReceiveResult result;
            try { result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), default); }
            catch (WebSocketException) { return null; }
            if (result.MessageType == WebSocketMessageType.Close)
                return null;
            received.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
                return JsonNode.Parse(received.ToArray());
        }
    }
}
