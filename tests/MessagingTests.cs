/*
 * The static constructor starts one in-memory server for all tests and points API_URL at it, so
 * every Newton_Main call goes there. The server and the static Cache are shared by all tests. Each
 * Login overwrites Cache.AuthToken and Cache.UserId, so each test logs in as the user it needs
 * just before the calls that use that token. Friendships and messages added by one test stay on
 * the server for the rest of the run.
 */
using IxreNex.Library;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace IxreNex.Tests
{
    /// <summary>
    /// Calls Newton_Main and LiveChatManager as the messages page does, against the stand-in
    /// server from stubs/, started here on 127.0.0.1 and named by the API_URL setting.
    /// </summary>
    public class MessagingTests
    {
        static MessagingTests()
        {
            // Port 0 lets the system pick a free port. After StartAsync, server.Urls gives the
            // address actually bound.
            var server = StubServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().Wait();
            // BreakDownApiUrl reads this variable on every call, so setting it once here replaces
            // its default address for every test.
            Environment.SetEnvironmentVariable("API_URL", server.Urls.First() + "/api");
        }

        static async Task<FriendsListResponse> GetFriends(string md5)
        {
            // Converter.Settings keeps dates as the strings the server sent.
            return JsonConvert.DeserializeObject<FriendsListResponse>(await Newton_Main.GetFriendsListResponse(Cache.AuthToken, md5), Converter.Settings);
        }

        [Fact]
        public async Task Login_then_friends_list_holds_the_seeded_friend_and_a_wrong_md5_is_refused()
        {
            // A wrong password gives Sent false, so Login returns false before writing anything to
            // Cache.
            Assert.False(await Newton_Main.Login("alice", "wrong"));
            Assert.True(await Newton_Main.Login("alice", "alice-pw"));
            // Compared as text because the login response carries UserId as a string.
            Assert.Equal("10", Cache.UserId);
            var friends = await GetFriends(Codex_Standard.ToMD5(Cache.AccountInfo.Username));
            Assert.Equal("Bob", Assert.Single(friends.Friends).Nickname);
            // The md5 of another user's name is refused; the reply holds only Sent false, so
            // Friends deserializes to null.
            Assert.Null((await GetFriends(Codex_Standard.ToMD5("bob"))).Friends);
        }

        [Fact]
        public async Task Add_friend_then_the_list_holds_the_new_friend_and_an_unknown_name_changes_nothing()
        {
            await Newton_Main.Login("bob", "bob-pw");
            string md5 = Codex_Standard.ToMD5("bob");
            async Task<IEnumerable<string>> AddFriend(string name)
            {
                // The add-friend call (execute 116) has no Newton_Main wrapper, so the test posts
                // the form itself. Its reply is not checked; only the friends list read afterwards
                // is.
                await Newton_Main.GetStringFromPOST(Extensions.BreakDownApiUrl(), new Dictionary<string, string>
                {
                    { "execute", "116" }, { "token", Cache.AuthToken }, { "md5username", md5 }, { "friend_username", name }
                });
                // Sorting the nicknames makes the comparison independent of the order the server
                // returns.
                return (await GetFriends(md5)).Friends.Select(f => f.Nickname).OrderBy(n => n);
            }
            // An unknown name is refused, so the list still holds only the friend bob had before.
            Assert.Equal(new[] { "Alice" }, await AddFriend("nobody"));
            Assert.Equal(new[] { "Alice", "Carol" }, await AddFriend("carol"));
        }

        [Fact]
        public async Task A_message_sent_over_http_comes_back_in_the_thread_and_a_bad_token_gives_sent_false()
        {
            await Newton_Main.Login("alice", "alice-pw");
            // "2" is the receiver's account id. The empty title is sent, but LiveChatMessage has
            // no title field to bring it back.
            await Newton_Main.GetLiveChatMessageResponse(Cache.AuthToken, "alice", "2", "", "hello 😀 bob");
            // Logging in as bob replaces the token, so the thread below is read with bob's
            // credentials.
            await Newton_Main.Login("bob", "bob-pw");
            var thread = JsonConvert.DeserializeObject<LiveChatThreadResponse>(
                await Newton_Main.GetLiveChatThreadResponse(Cache.AuthToken, "bob", "1"), Converter.Settings);
            Assert.True(thread.Sent);
            var message = Assert.Single(thread.Messages);
            // One tuple comparison checks sender, receiver, text and nickname together.
            Assert.Equal((1, 2, "hello 😀 bob", "Alice"), (message.SenderId, message.Receiver, message.Message, message.SenderNickname));
            Assert.False(string.IsNullOrEmpty(message.DateSent));
            var refused = JsonConvert.DeserializeObject<LiveChatThreadResponse>(
                await Newton_Main.GetLiveChatThreadResponse("bad", "bob", "1"), Converter.Settings);
            Assert.False(refused.Sent);
        }

        [Fact]
        public async Task Live_chat_relays_a_message_and_presence_and_a_blank_url_connects_nothing()
        {
            await Newton_Main.Login("alice", "alice-pw");
            await Newton_Main.GetAndCacheLiveChatUrl(Cache.AuthToken);
            Assert.StartsWith("ws://127.0.0.1:", Cache.NodeApiUrl);
            var alice = new LiveChatManager();
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            // the receive loop when an event handler completes the task.
            var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var presence = new List<string>();
            var online = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var offline = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            alice.OnNewMessage += (senderId, title, message) => received.TrySetResult(senderId + ":" + title + ":" + message);
            alice.OnUserOnline += userId => { presence.Add("+" + userId); online.TrySetResult(); };
            alice.OnUserOffline += userId => { presence.Add("-" + userId); offline.TrySetResult(); };
            // Alice connects while Cache still holds her token, before the next Login overwrites
            // it.
            await alice.ConnectAsync(Cache.NodeApiUrl, Cache.AuthToken, Codex_Standard.ToMD5("alice"), "alice", Cache.UserId);

            await Newton_Main.Login("bob", "bob-pw");
            // Bob uses a raw socket and sends only type and token, which this server accepts as a
            // sign-in.
            using var bob = new ClientWebSocket();
            await bob.ConnectAsync(new Uri(Cache.NodeApiUrl), CancellationToken.None);
            await bob.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { type = "auth", token = Cache.AuthToken }))), WebSocketMessageType.Text, true, CancellationToken.None);
            // WaitAsync throws a TimeoutException if no online push arrives within ten seconds.
            await online.Task.WaitAsync(TimeSpan.FromSeconds(10));
            await bob.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            await offline.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // Exactly one online push and then one offline push for bob's user id, in that order.
            Assert.Equal(new[] { "+20", "-20" }, presence);

            var carol = new LiveChatManager();
            await Newton_Main.Login("carol", "carol-pw");
            await carol.ConnectAsync(Cache.NodeApiUrl, Cache.AuthToken, Codex_Standard.ToMD5("carol"), "carol", Cache.UserId);
            // Alice's handler joins sender id, title and message with colons; carol's account id
            // is 3, so the result is "3:hi:from carol".
            await carol.SendMessageAsync("1", "hi", "from carol");
            Assert.Equal("3:hi:from carol", await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));

            var unconnected = new LiveChatManager();
            // A blank URL returns before a socket is created, so IsConnected stays false.
            await unconnected.ConnectAsync("", Cache.AuthToken, "", "carol", Cache.UserId);
            Assert.False(unconnected.IsConnected);
        }
    }
}
