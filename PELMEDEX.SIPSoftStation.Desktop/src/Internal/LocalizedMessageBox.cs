/*
 * Provides two kinds of message box. Show passes straight to the WinForms MessageBox.Show, so its
 * buttons and their texts are the system's. Create starts a builder: AddButton and SetImage each
 * return the same instance for chaining, and ShowDialog then builds a fixed-size form from the
 * collected caption, message, details, icon and buttons. ShowDialog returns the result of the
 * button that was pressed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>
    /// Message boxes whose button texts come from the program's own resources: Show is the WinForms
    /// message box; Create builds a small dialog with the buttons added to it.
    /// </summary>
    public class LocalizedMessageBox
    {
        private readonly string _caption;
        private readonly string _details;
        private readonly string _message;
        /// <summary>
        /// Buttons are laid out left to right in the order they were added, and the last one added
        /// also supplies the default result.
        /// </summary>
        private readonly List<KeyValuePair<string, LocalizedMessageBoxResult>> _buttons = new List<KeyValuePair<string, LocalizedMessageBoxResult>>();
        private Icon _icon;

        private LocalizedMessageBox(string caption, string details, string message)
        {
            _caption = caption;
            _details = details;
            _message = message;
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }

        public static LocalizedMessageBox Create(string caption, string details, string message)
        {
            return new LocalizedMessageBox(caption, details, message);
        }

        public LocalizedMessageBox AddButton(string text, LocalizedMessageBoxResult result)
        {
            _buttons.Add(new KeyValuePair<string, LocalizedMessageBoxResult>(text, result));
            return this;
        }

        /// <summary>
        /// Maps a WPF MessageBoxImage to a System.Drawing system icon. Hand and Stop share Error's
        /// enum value, and Exclamation and Asterisk share those of Warning and Information, so they
        /// map to the same icons. None and any other value leave the dialog without an icon.
        /// </summary>
        public LocalizedMessageBox SetImage(System.Windows.MessageBoxImage image)
        {
            switch (image)
            {
                case System.Windows.MessageBoxImage.Error: _icon = SystemIcons.Error; break;
                case System.Windows.MessageBoxImage.Warning: _icon = SystemIcons.Warning; break;
                case System.Windows.MessageBoxImage.Question: _icon = SystemIcons.Question; break;
                case System.Windows.MessageBoxImage.Information: _icon = SystemIcons.Information; break;
                default: _icon = null; break;
            }
            return this;
        }

        /// <summary>The result of the button chosen; closing the dialog otherwise answers the last button's.</summary>
        public LocalizedMessageBoxResult ShowDialog()
        {
            // The form is disposed when ShowDialog returns; the result is held in a local
            // variable, so it outlives the form.
            using (var form = new Form())
            {
                form.Text = _caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = form.MinimizeBox = false;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new Size(380, 150);
                if (_icon != null)
                    form.Controls.Add(new PictureBox { Image = _icon.ToBitmap(), Bounds = new Rectangle(12, 12, 32, 32) });
                form.Controls.Add(new Label { Text = _message, Bounds = new Rectangle(56, 12, 312, 40) });
                form.Controls.Add(new Label { Text = _details, Bounds = new Rectangle(56, 56, 312, 48) });
                // Closing the dialog by its frame keeps this value. With no buttons at all the
                // answer is No.
                var result = _buttons.Count > 0 ? _buttons[_buttons.Count - 1].Value : LocalizedMessageBoxResult.No;
                // Buttons are 85 wide on a 93 pitch and right-aligned. With two buttons: 380 - 12
                // - 186 = 182, so they sit at 182 and 275, and the last ends at 360.
                int left = form.ClientSize.Width - 12 - _buttons.Count * 93;
                foreach (var button in _buttons)
                {
                    // Copied to a local inside the loop so that each Click handler keeps the value
                    // of its own button.
                    var choice = button.Value;
                    var control = new Button { Text = button.Key, Bounds = new Rectangle(left, 114, 85, 26) };
                    control.Click += (s, e) => { result = choice; form.Close(); };
                    form.Controls.Add(control);
                    left += 93;
                }
                form.ShowDialog();
                return result;
            }
        }
    }
}
