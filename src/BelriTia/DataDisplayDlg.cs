/*
 * Shows a read-only text view of either an int array or a byte array, with a count label and a
 * Save button that writes the shown text to a .txt file. The constructor stores the source arrays
 * and formatting options and calls ParseData, which builds m_text and m_count once. The Load event
 * then calls SetData, which pushes m_text into the text box through DisplayData. On OK, leaving
 * the box or saving, GetData copies the box text back into m_text, so callers read the result from
 * m_text and m_fileName after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace BelriTia
{
    public class DataDisplayDlg : Form
    {
        /// <summary>
        /// True only while SetData is running DisplayData; nothing in this class reads it.
        /// </summary>
        public bool m_lock;
        public string m_text = "";
        public byte[] m_srcByteData;
        public int[] m_srcIntData;
        public int m_count;
        public bool m_hex = true;
        public int m_maxHexDigits = 2;
        public string m_fileName = "";

        private IContainer components;
        private Font m_dataFont = new Font("Courier New", 10);
        private MyTextBox DataEntryTextBox;
        private Button OKButton;
        private Button CnclButton;
        private StatusStrip statusStrip1;
        private Label DataLenLabel;
        private Button SaveButton;

        /// <summary>
        /// With the default of -1 every nonzero value starts a new line, while zero values stay on
        /// the current line.
        /// </summary>
        public int m_newLineCodeMask = -1; // bit mask of int data (must be at least 2 bytes) that when set
        // indicates to place a <cr> <lf> characters insert and start a new line.
        public DataDisplayDlg(string title, byte[] srcByteData, int[] srcIntData, int maxHexDigits, bool hex, int newLineCodeMask) 
        {
            InitializeComponent();
            CenterToParent();

            // Leaving the box re-reads and redisplays its text; m_count is not recomputed.
            DataEntryTextBox.Leave += new EventHandler(TextBox_Leave);
            m_srcIntData = srcIntData;
            m_srcByteData = srcByteData;
            m_hex = hex;
            m_maxHexDigits = maxHexDigits;
            m_newLineCodeMask = newLineCodeMask;
            Text = title;
            // ParseData must run before the Load event, because SetData only shows whatever m_text
            // already holds.
            ParseData();
            Util.SetDefaultTextBoxKeyDown(this);
            ColorMgr.UpdateColors(this);
        }

        /// <summary>
        /// Int data takes priority: byte data is formatted only when m_srcIntData is null, and one
        /// of the two must be non-null.
        /// </summary>
        private void ParseData()
        {
            bool truncated = false;
            int start = 0;
            int len;
            int i;

            m_text = "";

            if(m_srcIntData != null) // display one line of data for each run of data points; a new line
                // starts at every data point that has a bit of m_newLineCodeMask set
            {
                // The buffer is reused for every run, so only its first len entries belong to the
                // current run.
                int[] extracted = new int[m_srcIntData.Length];

                for(start = 0; start < m_srcIntData.Length; )
                {
                    // The scan starts one past start, so a run's first value stays in that run
                    // even when it has a mask bit set. With mask 0x100 and data 0x101, 0x02,
                    // 0x103, 0x04 this gives two lines: 0x101 0x02 and 0x103 0x04.
                    for(i = start + 1; i < m_srcIntData.Length && (m_srcIntData[i] & m_newLineCodeMask) == 0; i++){}
                    len = i - start;
                    Array.Copy(m_srcIntData, start, extracted, 0, len);
                    m_text += FileIO.FormatIntListData(extracted, m_hex, len, m_maxHexDigits, ref truncated);
                    m_text += Environment.NewLine;
                    start = i;
                }
                // The count is the total number of values, not the number of lines.
                m_count = m_srcIntData.Length;
            }
            else // whole set will be placed on one line unlimited
            {
                m_text = FileIO.FormatByteListData(m_srcByteData, m_hex, int.MaxValue, ref truncated);
                m_count = m_srcByteData.Length;
            }

        }
        private void DisplayData()
        {
            Status("");
            DataEntryTextBox.ReadOnly = true;
            DataEntryTextBox.ForeColor = Color.Black;
            DataEntryTextBox.Font = m_dataFont;
            DataEntryTextBox.Text = m_text;
            // Shows the count set by ParseData, even if the user has edited the text since.
            DataLenLabel.Text = "(data count = " + m_count.ToString() + ")";
            DataEntryTextBox.SelectionLength = 0; // not sure why it and SelectionStart are both needed
            DataEntryTextBox.SelectionStart = 0;
            OKButton.Focus();
        }

        private void SetData()
        {
            m_lock = true;
            DisplayData();
            m_lock = false;
        }
        private void GetData()
        {
            m_text = DataEntryTextBox.Text;
        }

        public void TextBox_Leave(object sender, EventArgs e)
        {
            GetData();
            SetData();
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            GetData();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void DataDisplayDlg_Load(object sender, EventArgs e)
        {
            SetData();
        }

        private void Status(string txt)
        {
            statusStrip1.Text = txt;
        }

        /// <summary>
        /// Passing null opens a save dialog, and cancelling it returns 0, the same value as saving
        /// nothing.
        /// </summary>
        public int SaveData(string fileName) // return error < 0 or length of data saved >= 0
        {
            string[] fileTypes = { "txt" }; // add filter for .txt files

            if (fileName == null)
            {
                if (!FileIO.BrowseSaveFile("", ".txt", ref fileName, fileTypes))
                    return 0;
            }

            GetData();
            // Callers that passed null read the chosen path from here.
            m_fileName = fileName; // bubble up return value to caller

            // The file is deleted first because the write below appends and would otherwise add to
            // the old contents.
            if (File.Exists(fileName))
                File.Delete(fileName);

            return FileIO.FileAppendString(fileName, m_text, false); // do not overwrite
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            SaveData(null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The font is created by this form and is disposed only when disposing is true.
            base.Dispose(disposing);
            if (disposing)
                m_dataFont.Dispose();
        }

        /// <summary>
        /// The Cancel button also has DialogResult.Cancel, so it closes the form as Cancel even
        /// apart from its click handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.DataEntryTextBox = new MyTextBox();
            this.OKButton = new Button();
            this.CnclButton = new Button();
            this.statusStrip1 = new StatusStrip();
            this.DataLenLabel = new Label();
            this.SaveButton = new Button();
            this.SuspendLayout();
            // 
            // DataEntryTextBox
            // 
            this.DataEntryTextBox.Location = new Point(31, 24);
            this.DataEntryTextBox.Multiline = true;
            this.DataEntryTextBox.Name = "DataEntryTextBox";
            this.DataEntryTextBox.ScrollBars = ScrollBars.Vertical;
            this.DataEntryTextBox.Size = new Size(426, 207);
            this.DataEntryTextBox.TabIndex = 5;
            this.DataEntryTextBox.TabStop = false;
            // 
            // OKButton
            // 
            this.OKButton.Location = new Point(140, 249);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new Size(63, 37);
            this.OKButton.TabIndex = 6;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new EventHandler(this.OKButton_Click);
            // 
            // CnclButton
            // 
            this.CnclButton.DialogResult = DialogResult.Cancel;
            this.CnclButton.Location = new Point(220, 249);
            this.CnclButton.Name = "CnclButton";
            this.CnclButton.Size = new Size(62, 37);
            this.CnclButton.TabIndex = 7;
            this.CnclButton.Text = "Cancel";
            this.CnclButton.UseVisualStyleBackColor = true;
            this.CnclButton.Click += new EventHandler(this.CancelButton_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new Point(0, 307);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(502, 22);
            this.statusStrip1.TabIndex = 8;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // DataLenLabel
            // 
            this.DataLenLabel.AutoSize = true;
            this.DataLenLabel.Location = new Point(386, 240);
            this.DataLenLabel.Name = "DataLenLabel";
            this.DataLenLabel.Size = new Size(56, 13);
            this.DataLenLabel.TabIndex = 15;
            this.DataLenLabel.Text = "(bytes = 0)";
            // 
            // SaveButton
            // 
            this.SaveButton.Cursor = Cursors.Arrow;
            this.SaveButton.Location = new Point(299, 249);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new Size(62, 37);
            this.SaveButton.TabIndex = 16;
            this.SaveButton.Text = "Save...";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new EventHandler(this.SaveButton_Click);
            // 
            // DataDisplayDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(502, 329);
            this.ControlBox = false;
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.DataLenLabel);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.CnclButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.DataEntryTextBox);
            this.MaximizeBox = false;
            this.Name = "DataDisplayDlg";
            this.Text = "DataTextBox";
            this.Load += new EventHandler(this.DataDisplayDlg_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
