/*
 * Dialog that edits one value as text and hands the result back through public fields. The
 * constructor fills in the labels and shows the value's text; for the multiline type it enlarges
 * the field and grows the form and buttons to match. OK stores either a parsed integer or the raw
 * text, sets m_changed and closes. A failed integer parse shows an error and leaves the dialog
 * open. After the dialog closes, the caller reads m_value and m_changed.
 */
using System;
using System.Windows.Forms;

namespace BelriTia
{
    /*
     * General-purpose, text-based input dialog box
     * 
     * This provide simple input dialog box.
     *  
     * Title: title of dialog box
     * Caption: caption label above the field
     * FieldLabel: field name label
     * Field: input field to enter a string
     */
    public partial class TextFieldEntry : Form
    {
        public const int TYPE_INTEGER = 1;
        public const int TYPE_STRING = 2;
        public const int TYPE_MULTILINE_STRING = 3;

        /// <summary>
        /// Holds the starting value until OK succeeds. It then becomes an int for TYPE_INTEGER and
        /// a string otherwise.
        /// </summary>
        public object  m_value = 0;
        public int m_type = TYPE_INTEGER;
        /// <summary>
        /// True only after OK has stored a value; Cancel, Escape or closing the form leave it
        /// false.
        /// </summary>
        public bool m_changed = false;
        // constructor
        public TextFieldEntry(string title, string caption, string fieldLabel, int type, object value, bool cancelButtonEn) :
            this(title, caption, fieldLabel, type, value)
        {
            // Only the button is disabled; the Escape path in FieldValue_KeyDown calls
            // CancelButton_Click directly.
            this.CancelButton.Enabled = cancelButtonEn;
        }

        public TextFieldEntry(string title, string caption, string fieldLabel, int type, object value)
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterParent;
            ColorMgr.UpdateColors(this);
            this.Text = title;
            CaptionLabel.Text = caption;
            FieldLabel.Text = fieldLabel;
            this.m_type = type;
            this.m_value = value;

            if (m_type == TYPE_MULTILINE_STRING)
            {
                // With the designer's 115x20 field, the box becomes 345x80. The form grows by 230
                // wide and 60 tall, the buttons move down 60, and they move right 115 so they stay
                // centred under the field.
                int deltaHeight = FieldValue.Height;
                int deltaWidth = FieldValue.Width;
                FieldValue.Width *= 3;
                FieldValue.Height *= 4;
                FieldValue.Multiline = true;
                deltaHeight = FieldValue.Height - deltaHeight;
                deltaWidth = FieldValue.Width - deltaWidth;
                this.Width += deltaWidth;
                this.Height += deltaHeight;
                OKButton.Top += deltaHeight;
                CancelButton.Top += deltaHeight;
                OKButton.Left += deltaWidth / 2;
                CancelButton.Left += deltaWidth / 2;
                this.Refresh();
            }

            // value must be non-null, since its ToString supplies the starting text.
            FieldValue.Text = value.ToString();
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            if (m_type == TYPE_INTEGER)
            {
                try
                {
                    // Non-numeric, empty or out-of-range text throws here. The catch leaves
                    // m_value and m_changed untouched and keeps the dialog open.
                    m_value = System.Convert.ToInt32(FieldValue.Text);
                    m_changed = true;
                    this.Close();
                }
                catch
                {
                    MsgBox.OK("Can't parse integer value", "Error", MsgBox.ERROR);
                }
            }
            else
            {
                m_value = FieldValue.Text;
                m_changed = true;
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void FieldValue_KeyDown(object sender, KeyEventArgs e)
        {
            // MyTextBox raises KeyDown after turning Return into Tab, so for the integer type
            // Return also submits. For other types it only moves focus.
            if (e.KeyCode == Keys.Return && m_type == TYPE_INTEGER)
            {                
                this.OKButton_Click(null, null);
            }
            if (e.KeyCode == Keys.Escape)
            {
                this.CancelButton_Click(null, null);
            }
        }

        private void TextFieldEntry_Shown(object sender, EventArgs e)
        {
            // Focus goes to the field once the form is visible, and MyTextBox's OnEnter then
            // selects the starting text.
            this.FieldValue.Focus();
        }
    }
}
