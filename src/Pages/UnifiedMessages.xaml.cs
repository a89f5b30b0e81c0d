/*
 * Lists the user's friends, shows the thread with the selected friend, sends messages and adds
 * friends. Load first shows the page and fills the friend list, then asks for a live chat URL.
 * When Cache.NodeApiUrl is filled, it connects the shared LiveChatManager, attaches its event
 * handlers once, and starts a poll that reloads the open thread every 5 seconds; otherwise it sets
 * Cache.UseLegacyMessaging. The selected friend is shared by thread loading, polling, sending and
 * incoming-message routing, while per-friend unread counts are summed into Cache.TotalUnread.
 * Unload clears the page and stops polling but leaves the live chat connection and its handlers in
 * place.
 */
using IxreNex.Library;
using IxreNex.Modules.Private_Messages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using IxreNex.Elements.Control;
using IxreNex.Elements.Popups;

namespace IxreNex.Pages
{
    public partial class UnifiedMessages : UserControl
    {
        /// <summary>
        /// Evaluated once, when the class is first used, and used by AddFriend as the POST target.
        /// </summary>
        public static string APIUrl = Extensions.BreakDownApiUrl();
        /// <summary>
        /// The friend whose thread is shown, or null. LoadConversation sets it before its await and
        /// Unload clears it, so a change made meanwhile shows up when the response arrives.
        /// </summary>
        FriendModel selectedFriend = null;
        /// <summary>
        /// Built on the first emoji click and reused by every later click.
        /// </summary>
        Popup emojiPopup = null;
        /// <summary>
        /// Null means no poll is running; StartChatPolling and StopChatPolling both rely on that.
        /// </summary>
        DispatcherTimer chatPollingTimer = null;
        /// <summary>
        /// Set once the shared manager's events are hooked; nothing resets it.
        /// </summary>
        bool liveChatHandlersAttached = false;

        public UnifiedMessages()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Errors from the URL lookup or the connect land in the catch below. There,
        /// Cache.UseLegacyMessaging keeps whatever value it had and polling is not started.
        /// LoadFriendList shows its own errors, so a failed friend list does not stop the live chat
        /// step.
        /// </summary>
        public async void Load()
        {
            this.Visibility = Visibility.Visible;
            Animations.FadeIn(this, 300);
            await LoadFriendList();
            try
            {
                // The awaited result is not used; the outcome is read back from Cache.NodeApiUrl
                // just below.
                await Newton_Main.GetAndCacheLiveChatUrl(Cache.AuthToken);
                if (String.IsNullOrWhiteSpace(Cache.NodeApiUrl))
                {
                    MessageBox.Show("Live chat is currently unavailable. Legacy messaging will be used.");
                    Cache.UseLegacyMessaging = true;
                }
                else
                {
                    Cache.UseLegacyMessaging = false;
                    await InitializeLiveChat();
                    // Polling runs only on the live chat path; in legacy mode a thread is fetched
                    // only when a friend is selected.
                    StartChatPolling();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error connecting to live chat: " + ex.Message);
            }
        }

        /// <summary>
        /// After ItemsSource is set to null the list holds no items, so a live message arriving
        /// after Unload matches no friend and is ignored by the handler.
        /// </summary>
        public void Unload()
        {
            Animations.FadeOut(this, 300);
            this.Visibility = Visibility.Hidden;
            spConversation.Children.Clear();
            lbFriends.ItemsSource = null;
            tbConversationTitle.Text = string.Empty;
            replyBox.ReplyText = string.Empty;
            // Clearing this also makes any LoadConversation still awaiting its response drop that
            // response.
            selectedFriend = null;
            StopChatPolling();
        }

        /// <summary>
        /// The unread count is reset only after the thread loaded; if loading throws, the count
        /// stays.
        /// </summary>
        private async void lbFriends_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbFriends.SelectedItem is FriendModel friend)
            {
                try
                {
                    await LoadConversation(friend);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error loading conversation: " + ex.Message);
                    return;
                }
                friend.UnreadMessagesCount = 0;
                // Refresh rebuilds the item views so the changed count appears.
                lbFriends.Items.Refresh();
                RecalculateTotalUnread();
            }
        }

        /// <summary>
        /// Sums the list's current items, so an empty list gives 0; for example counts 2, 0 and 3
        /// give 5.
        /// </summary>
        private void RecalculateTotalUnread()
        {
            Cache.TotalUnread = lbFriends.Items
                                  .Cast<FriendModel>()
                                  .Sum(f => f.UnreadMessagesCount);
        }

        /// <summary>
        /// Every failure ends in a message box and no exception leaves this method. A missing token
        /// or username hash leaves an empty list.
        /// </summary>
        private async Task LoadFriendList()
        {
            try
            {
                string token = Cache.AuthToken;
                string md5 = Codex_Standard.ToMD5(Cache.AccountInfo.Username);
                if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(md5))
                {
                    MessageBox.Show("Username or MD5 username is missing. Please log in again.");
                    lbFriends.ItemsSource = new List<FriendModel>();
                    return;
                }
                string jsonResponse = await Newton_Main.GetFriendsListResponse(token, md5);
                var friendsResponse = JsonConvert.DeserializeObject<FriendsListResponse>(jsonResponse, Converter.Settings);
                if (friendsResponse == null)
                {
                    MessageBox.Show("Failed to deserialize friend list response.");
                    lbFriends.ItemsSource = new List<FriendModel>();
                    return;
                }
                // Counts start at 0 for every loaded friend, so after each load Cache.TotalUnread
                // is 0 until live messages arrive.
                foreach (var friend in friendsResponse.Friends)
                {
                    friend.UnreadMessagesCount = 0;
                }
                lbFriends.ItemsSource = friendsResponse.Friends;
                RecalculateTotalUnread();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading friend list: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the whole visible thread with the server's copy. Exceptions propagate: the
        /// selection handler shows them and the poll discards them. The thread request sends the
        /// plain username, not the hash.
        /// </summary>
        private async Task LoadConversation(FriendModel friend)
        {
            selectedFriend = friend;
            tbConversationTitle.Text = friend.Nickname;
            string jsonResponse = await Newton_Main.GetLiveChatThreadResponse(
                Cache.AuthToken,
                Cache.AccountInfo.Username,
                friend.AccountId.ToString());
            // A response for a friend no longer selected, or for a page unloaded meanwhile, is
            // dropped.
            if (selectedFriend != friend)
                return;
            var chatResponse = JsonConvert.DeserializeObject<LiveChatThreadResponse>(jsonResponse, Converter.Settings);
            spConversation.Children.Clear();
            // The placeholder appears when the response is null, Sent is false or Messages is
            // null; a Sent response with an empty list shows an empty thread instead.
            if (chatResponse != null && chatResponse.Sent && chatResponse.Messages != null)
            {
                foreach (var chatMsg in chatResponse.Messages)
                {
                    var messageSpan = new Message_Span(chatMsg)
                    {
                        Margin = new Thickness(0, 0, 0, 15)
                    };
                    spConversation.Children.Add(messageSpan);
                }
            }
            else
            {
                spConversation.Children.Add(new TextBlock
                {
                    Text = "No messages found.",
                    Foreground = Brushes.White,
                    Margin = new Thickness(5)
                });
            }
            // Runs on every rebuild, so each poll tick also scrolls to the bottom.
            svMessages.ScrollToEnd();
        }

        /// <summary>
        /// Connects on every call; only the first call attaches handlers.
        /// </summary>
        private async Task InitializeLiveChat()
        {
            string liveChatUrl = Cache.NodeApiUrl;
            string token = Cache.AuthToken;
            string md5 = Codex_Standard.ToMD5(Cache.AccountInfo.Username);
            string username = Cache.AccountInfo.Username;
            string userId = Cache.UserId;
            await LiveChatManager.Instance.ConnectAsync(liveChatUrl, token, md5, username, userId);
            // The manager is shared and outlives Unload, so a later Load attaches nothing more.
            if (liveChatHandlersAttached)
                return;
            liveChatHandlersAttached = true;
            LiveChatManager.Instance.OnNewMessage += (senderId, title, message) =>
            {
                Dispatcher.Invoke(() =>
                {
                    // Senders are matched by the string form of AccountId; a sender not in the
                    // list is ignored.
                    var friend = lbFriends.Items.Cast<FriendModel>().FirstOrDefault(f => f.AccountId.ToString() == senderId);
                    if (friend != null)
                    {
                        // A message from anyone other than the open friend raises that friend's
                        // unread count; a message from the open friend is appended to the thread.
                        if (selectedFriend == null || selectedFriend.AccountId.ToString() != senderId)
                        {
                            friend.UnreadMessagesCount++;
                            lbFriends.Items.Refresh();
                            RecalculateTotalUnread();
                        }
                        else if (selectedFriend.AccountId.ToString() == senderId)
                        {
                            // The live copy is shown as a ChatMessageControl until the next poll
                            // clears the thread and redraws it from the server.
                            var chatControl = new ChatMessageControl();
                            chatControl.SetMessage(senderId, title, message);
                            spConversation.Children.Add(chatControl);
                            svMessages.ScrollToEnd();
                        }
                    }
                });
            };
            // Presence updates touch controls too, so they also run on the UI dispatcher.
            LiveChatManager.Instance.OnUserOnline += (onlineUserId) =>
            {
                Dispatcher.Invoke(() => UpdateFriendOnlineStatus(onlineUserId, true));
            };
            LiveChatManager.Instance.OnUserOffline += (offlineUserId) =>
            {
                Dispatcher.Invoke(() => UpdateFriendOnlineStatus(offlineUserId, false));
            };
        }

        /// <summary>
        /// The id is compared against both Id and AccountId, so a presence event carrying either
        /// one marks the friend. The list is refreshed once after the loop, even when nothing
        /// matched.
        /// </summary>
        private void UpdateFriendOnlineStatus(string userId, bool isOnline)
        {
            foreach (var item in lbFriends.Items)
            {
                if (item is FriendModel friend)
                {
                    if (friend.Id.ToString() == userId || friend.AccountId.ToString() == userId)
                    {
                        friend.IsOnline = isOnline;
                    }
                }
            }
            lbFriends.Items.Refresh();
        }

        /// <summary>
        /// A second call while a timer exists does nothing, so repeated Loads never stack timers.
        /// </summary>
        private void StartChatPolling()
        {
            if (chatPollingTimer != null)
                return;
            chatPollingTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            // DispatcherTimer ticks on the UI thread. Every 5 seconds the open thread is fully
            // rebuilt from the server. A failed poll leaves the thread as it is until the next tick.
            chatPollingTimer.Tick += async (s, e) =>
            {
                if (selectedFriend != null)
                {
                    try
                    {
                        await LoadConversation(selectedFriend);
                    }
                    catch (Exception)
                    {
                    }
                }
            };
            chatPollingTimer.Start();
        }

        /// <summary>
        /// Nulling the field lets the next StartChatPolling create a fresh timer.
        /// </summary>
        private void StopChatPolling()
        {
            if (chatPollingTimer != null)
            {
                chatPollingTimer.Stop();
                chatPollingTimer = null;
            }
        }

        /// <summary>
        /// With no friend selected the user is told; blank text is dropped without notice. If the
        /// manager has lost its connection, it is reconnected with the same cached values
        /// InitializeLiveChat uses.
        /// </summary>
        private async void btnSendMessage_Click(object sender, RoutedEventArgs e)
        {
            if (selectedFriend == null)
            {
                MessageBox.Show("Please select a friend first.");
                return;
            }
            string message = replyBox.ReplyText;
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            try
            {
                if (!LiveChatManager.Instance.IsConnected)
                {
                    string md5 = Codex_Standard.ToMD5(Cache.AccountInfo.Username);
                    string username = Cache.AccountInfo.Username;
                    await LiveChatManager.Instance.ConnectAsync(Cache.NodeApiUrl, Cache.AuthToken, md5, username, Cache.UserId);
                }
                // The message goes out over the socket and then over HTTP. The reply box is cleared
                // only after both awaits have finished; on an error the text stays in it.
                await LiveChatManager.Instance.SendMessageAsync(selectedFriend.AccountId.ToString(), "", message);
                await Newton_Main.GetLiveChatMessageResponse(Cache.AuthToken, Cache.AccountInfo.Username, selectedFriend.AccountId.ToString(), "", message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error sending message: " + ex.Message);
                return;
            }
            // The local copy is built from Cache.AccountInfo so the message shows at once; the
            // next poll replaces it with the server's version. "g" gives the current culture's
            // short date and short time.
            var newMsg = new Message_Span(new LiveChatMessage
            {
                SenderId = Cache.AccountInfo.Id,
                Receiver = selectedFriend.AccountId,
                Message = message,
                DateSent = DateTime.Now.ToString("g"),
                SenderNickname = Cache.AccountInfo.Username,
                SenderAvatarUrl = Cache.AccountInfo.AvatarUrl
            });
            newMsg.Margin = new Thickness(0, 0, 0, 15);
            spConversation.Children.Add(newMsg);
            replyBox.ReplyText = string.Empty;
            svMessages.ScrollToEnd();
        }

        /// <summary>
        /// Appends the chosen emoji text to the reply and closes the popup.
        /// </summary>
        private void EmojiPicker_EmojiSelected(string token)
        {
            replyBox.ReplyText += token;
            EmojiPopup.IsOpen = false;
        }

        private async void btnAddFriend_Click(object sender, RoutedEventArgs e)
        {
            string newFriendUsername = Microsoft.VisualBasic.Interaction.InputBox("Enter friend username:", "Add Friend", "");
            if (!string.IsNullOrWhiteSpace(newFriendUsername))
            {
                try
                {
                    await AddFriend(newFriendUsername);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error sending friend request: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The popup and picker are built once, above the button, with a handler that appends the
        /// emoji and closes the popup; later clicks only reopen it.
        /// </summary>
        private void btnEmoji_Click(object sender, RoutedEventArgs e)
        {
            if (emojiPopup == null)
            {
                emojiPopup = new Popup();
                var picker = new EmojiPicker
                {
                    ParentPopup = emojiPopup
                };
                picker.EmojiSelected += (token) =>
                {
                    replyBox.ReplyText += token;
                    emojiPopup.IsOpen = false;
                };
                emojiPopup.Child = picker;
                emojiPopup.PlacementTarget = btnEmoji;
                emojiPopup.Placement = PlacementMode.Top;
                emojiPopup.AllowsTransparency = true;
            }
            emojiPopup.IsOpen = true;
        }

        /// <summary>
        /// Sends the request as form fields to APIUrl. Errors other than a refused request
        /// propagate to btnAddFriend_Click.
        /// </summary>
        private async Task AddFriend(string friendUsername)
        {
            string token = Cache.AuthToken;
            string md5 = Codex_Standard.ToMD5(Cache.AccountInfo.Username);
            var postCollection = new Dictionary<string, string>
            {
                { "execute", "116" },
                { "token", token },
                { "md5username", md5 },
                { "friend_username", friendUsername }
            };
            string jsonResponse = await Newton_Main.GetStringFromPOST(APIUrl, postCollection);
            // Sent tells whether the server accepted the request; an unreadable response reaches
            // the user as an exception caught by the caller.
            if (!(bool)Newtonsoft.Json.Linq.JObject.Parse(jsonResponse)["Sent"])
            {
                MessageBox.Show("Friend request was not accepted.");
                return;
            }
            MessageBox.Show("Friend request sent.");
            // Reloading replaces the list and, through LoadFriendList, sets every unread count
            // back to 0.
            await LoadFriendList();
        }
    }
}
