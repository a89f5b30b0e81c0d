/*
 * Builds a WrapPanel of six fixed emoji buttons. A click on a button raises EmojiSelected with
 * that button's emoji string, and with no subscriber nothing happens.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxreNex.Elements.Popups
{
    /// <summary>
    /// A row of emoji buttons; a click raises EmojiSelected with that emoji.
    /// </summary>
    public class EmojiPicker : UserControl
    {
        public event Action<string> EmojiSelected;

        public Popup ParentPopup { get; set; }

        public EmojiPicker()
        {
            var row = new WrapPanel();
            foreach (var emoji in new[] { "😀", "😂", "😍", "😢", "👍", "🎉" })
            {
                var button = new Button { Content = emoji, FontSize = 18 };
                // Each foreach pass has its own emoji variable, so each lambda reports the emoji
                // of its own button and not the last one in the array.
                button.Click += (s, e) => EmojiSelected?.Invoke(emoji);
                row.Children.Add(button);
            }
            Content = row;
        }
    }
}
