/*
 * A TextBox that shows one mask character per typed character and keeps the real text in a private
 * field. Reading or writing Text works on that field. OnTextChanged maps each edit of the masked
 * display back into the field and redraws the mask. Writes to the mask go through OriginalText,
 * which sets a flag so that OnTextChanged ignores the change events those writes raise.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public class CustomizedPasswordBox : TextBox
    {
        private char _pwdChar = '●';
        private string _pwdPassword = string.Empty;
        /// <summary>
        /// Set only while OriginalText writes base.Text, so the TextChanged event that write raises
        /// is not read as user input.
        /// </summary>
        private bool isSettingOriginalText = false;

        public CustomizedPasswordBox()
            : base()
        {
        }

        private string OriginalText
        {
            get
            {
                return base.Text;
            }
            set
            {
                this.isSettingOriginalText = true;
                base.Text = value;
                this.isSettingOriginalText = false;
            }
        }

        public new string Text
        {
            get { return this._pwdPassword; }
            set
            {
                this._pwdPassword = value;
                this.OriginalText = new string(this._pwdChar, value.Length);
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (this.isSettingOriginalText)
                return;

            string tmp = this.OriginalText;
            int start = this.SelectionStart;
            // delete
            if (tmp.Length < this._pwdPassword.Length)
            {
                // Example: the secret "abcd" is shown as four masks, and a backspace at position 2
                // leaves the caret at 1, so Remove(1, 4 - 3) gives "acd".
                this._pwdPassword = this._pwdPassword.Remove(start, this._pwdPassword.Length - tmp.Length);
            }

            if (!string.IsNullOrEmpty(tmp))
            {
                for (int i = 0; i < tmp.Length; i++)
                {
                    // Any character that is not the mask is new input. If the display and the
                    // secret have the same length, it overwrites position i; otherwise it is
                    // inserted. For example, typing "x" after "ab" gives the display "●●x" and the
                    // secret "abx".
                    if (tmp[i] != this._pwdChar)
                    {
                        if (this.OriginalText.Length == this._pwdPassword.Length)
                        {
                            this._pwdPassword = this._pwdPassword.Remove(i, 1).Insert(i, tmp[i].ToString());
                        }
                        else
                        {
                            this._pwdPassword = this._pwdPassword.Insert(i, tmp[i].ToString());
                        }
                    }
                }
                this.OriginalText = new string(this._pwdChar, this._pwdPassword.Length);
                this.SelectionStart = start;
            }
            base.OnTextChanged(e);
        }
    }
}
