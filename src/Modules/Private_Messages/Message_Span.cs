using IxreNex.Library;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxreNex.Modules.Private_Messages
{
    /// <summary>
    /// One message of a thread: the sender's nickname, the date sent, then the text.
    /// </summary>
    public class Message_Span : UserControl
    {
        public Message_Span(LiveChatMessage message)
        {
            var text = new TextBlock { Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap };
            text.Inlines.Add(new Bold(new Run(message.SenderNickname)));
            text.Inlines.Add(new Run("  " + message.DateSent + "\n" + message.Message));
            Content = text;
        }
    }
}
