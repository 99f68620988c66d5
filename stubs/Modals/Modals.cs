// Stand-in for the maker's dialog library TalvoTia.UI.Modals, which is not in the project: the
// members the ProjectPreviewer page calls. Content, Owner and ShowDialog are the Window's own.
using System.Windows;
using System.Windows.Controls;

namespace TalvoTia.UI.Modals
{
    public enum ModalWindowDoNotShowBehaviour
    {
        DoNotShowNo
    }

    /// <summary>
    /// A window sized to its message.
    /// </summary>
    public class MessageDialog : Window
    {
        public MessageDialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Padding = new Thickness(12);
        }
    }

    /// <summary>
    /// The message with a Yes and a No button under it; ShowDialog answers which was clicked. The
    /// do-not-show key and behaviour are kept; this stand-in offers no do-not-show choice.
    /// </summary>
    public class ConfirmDialog : MessageDialog
    {
        public string YesButtonText { get; set; }
        public string NoButtonText { get; set; }
        public ModalWindowDoNotShowBehaviour DoNotShowBehaviour { get; set; }
        private string _doNotShowKey;

        public ConfirmDialog()
        {
            Loaded += (sender, e) => Content = new StackPanel
            {
                Children =
                {
                    new ContentControl { Content = Content },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Children = { Answer(YesButtonText, true), Answer(NoButtonText, false) }
                    }
                }
            };
        }

        public void SetDoNotShowKey(string key)
        {
            _doNotShowKey = key;
        }

        private Button Answer(string text, bool result)
        {
            var button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(6, 12, 0, 0) };
            button.Click += (sender, e) => DialogResult = result;
            return button;
        }
    }
}
