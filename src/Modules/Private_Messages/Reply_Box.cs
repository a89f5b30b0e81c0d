/*
 * Wraps one multi-line, wrapping TextBox and exposes its text as ReplyText, so callers can read or
 * clear a reply without touching the TextBox.
 */
using System.Windows.Controls;

namespace IxreNex.Modules.Private_Messages
{
    /// <summary>
    /// The box in which a reply is written.
    /// </summary>
    public class Reply_Box : UserControl
    {
        /// <summary>
        /// AcceptsReturn makes Enter insert a line break inside the reply.
        /// </summary>
        readonly TextBox replyTextBox = new TextBox { AcceptsReturn = true, TextWrapping = System.Windows.TextWrapping.Wrap };

        public Reply_Box()
        {
            Content = replyTextBox;
        }

        public string ReplyText
        {
            get => replyTextBox.Text;
            set => replyTextBox.Text = value;
        }
    }
}
