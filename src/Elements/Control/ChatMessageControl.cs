/*
 * Shows a live-chat message as white, wrapped text: a header line of "#", the sender id and the
 * title, then the message body.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxreNex.Elements.Control
{
    /// <summary>
    /// A message that arrived over live chat.
    /// </summary>
    public class ChatMessageControl : UserControl
    {
        public void SetMessage(string senderId, string title, string message)
        {
            Content = new TextBlock
            {
                Text = ("#" + senderId + " " + title).Trim() + "\n" + message,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap
            };
        }
    }
}
