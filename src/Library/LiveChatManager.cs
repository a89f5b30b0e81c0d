/*
 * Opens one socket per instance and sends an auth payload first. It then starts a receive loop
 * that joins frames into whole JSON messages and dispatches each by its "type" to one of three
 * events. Outgoing messages go through Send only while the socket is open.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IxreNex.Library
{
    /// <summary>
    /// Client of the live-chat socket, in JSON text messages: it signs in with the token, sends to
    /// a receiver's account id and raises the events for what the server pushes, on the context
    /// that called ConnectAsync. With no URL it stays unconnected and sends nothing, which leaves
    /// messaging to HTTP.
    /// </summary>
    public class LiveChatManager
    {
        /// <summary>
        /// A shared instance; the tests create their own instances instead, each with its own
        /// socket.
        /// </summary>
        public static LiveChatManager Instance { get; } = new LiveChatManager();

        ClientWebSocket socket;

        public event Action<string, string, string> OnNewMessage;
        public event Action<string> OnUserOnline;
        public event Action<string> OnUserOffline;

        /// <summary>
        /// False before ConnectAsync, because a null socket gives null rather than Open, and false
        /// again once the socket closes.
        /// </summary>
        public bool IsConnected => socket?.State == WebSocketState.Open;

        public async Task ConnectAsync(string url, string token, string md5, string username, string userId)
        {
            // A blank URL returns without creating a socket, so SendMessageAsync then sends
            // nothing. An open socket makes a second call do nothing, so each instance keeps one
            // connection.
            if (string.IsNullOrWhiteSpace(url) || IsConnected)
                return;
            socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri(url), CancellationToken.None);
            // The auth payload is sent before the receive loop starts. Its JSON names come from
            // the anonymous type: type, token, md5username, username and userId.
            await Send(new { type = "auth", token, md5username = md5, username, userId });
            // The loop is discarded rather than awaited, so ConnectAsync returns once auth is
            // sent. An exception inside the loop ends it without reaching the caller.
            _ = ReceiveLoop(socket);
        }

        public async Task SendMessageAsync(string receiverId, string title, string message)
        {
            if (IsConnected)
                await Send(new { type = "message", receiverId, title, message });
        }

        /// <summary>
        /// Relies on socket being set. Each payload goes out as a single text frame, with
        /// endOfMessage true.
        /// </summary>
        Task Send(object payload)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));
            return socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        async Task ReceiveLoop(ClientWebSocket ws)
        {
            // Each read takes at most 4096 bytes, so a 10,000-byte message needs at least three
            // reads, each appended to received until EndOfMessage.
            var buffer = new byte[4096];
            var received = new MemoryStream();
            while (true)
            {
                var result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                // A Close frame ends the loop without sending a close reply; IsConnected then
                // follows the socket state.
                if (result.MessageType == WebSocketMessageType.Close)
                    return;
                received.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                var push = JObject.Parse(Encoding.UTF8.GetString(received.ToArray()));
                // Clears the stream so the next message starts empty instead of being appended to
                // the last one.
                received.SetLength(0);
                // A missing or unknown type matches no case and is ignored. A missing field casts
                // to a null string rather than throwing.
                switch ((string)push["type"])
                {
                    case "message":
                        OnNewMessage?.Invoke((string)push["senderId"], (string)push["title"], (string)push["message"]);
                        break;
                    case "online":
                        OnUserOnline?.Invoke((string)push["userId"]);
                        break;
                    case "offline":
                        OnUserOffline?.Invoke((string)push["userId"]);
                        break;
                }
            }
        }
    }
}
