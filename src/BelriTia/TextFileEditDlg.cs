/*
 * Shows and edits text held in a FileNamePlus, which is either kept in memory (the "internal
 * file") or read from the disk file named in the dialog. The constructor works on a copy of the
 * passed FileNamePlus, so the dialog's results live in m_fileNamePlus, with m_changed telling
 * whether OK or Cancel closed it. SetControls pushes that state into the controls under m_lock,
 * and GetControls pulls control values back. Most handlers pair the two: they store what the user
 * entered, then redisplay, which may reread the disk file. Edit mode unlocks the text box, a
 * right-click menu of script templates, and Ctrl-key caret movement in PreviewKey. SaveToFile
 * writes either the byte data or the text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BelriTia
{
    /// <summary>
    /// Change handlers check m_lock so that control updates made by SetControls are not mistaken
    /// for user input.
    /// </summary>
    public class TextFileEditDlg : System.Windows.Forms.Form 
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set for the whole of SetControls, so the CheckedChanged and Leave handlers return at
        /// once instead of calling GetControls or showing prompts.
        /// </summary>
        public bool m_lock = false;
        /// <summary>
        /// Edit mode. When false, the text box is read-only, the Clear button is disabled, and
        /// template insertion and PreviewKey do nothing.
        /// </summary>
        public bool m_edit = false;
        /// <summary>
        /// Set by any user change, including file name edits and browsing. Together with
        /// m_textModified, it makes Cancel ask before discarding.
        /// </summary>
        public bool m_modified = false;
        /// <summary>
        /// Set by key presses, Clear and template insertion, and reset when editing starts. When it
        /// is set, ending an edit of a disk file asks whether to save.
        /// </summary>
        public bool m_textModified = false;
        /// <summary>
        /// True only after OK. Cancel sets it false once any discard prompt is accepted.
        /// </summary>
        public bool m_changed = false;
        public bool m_queryDiscard = true;
        public bool m_querySave = true;
        /// <summary>
        /// Replaced in the constructor by a copy of the caller's object, so edits never reach the
        /// object that was passed in.
        /// </summary>
        public FileNamePlus m_fileNamePlus = new FileNamePlus();
        System.Windows.Forms.TextBox TextBox;
        System.Windows.Forms.Button ClearButton;
        System.Windows.Forms.Button CmdCancelButton;
        System.Windows.Forms.CheckBox InternalFileCheckBox;
        System.Windows.Forms.Button CmdBrowseButton;
        System.Windows.Forms.TextBox FileNameTextBox;
        System.Windows.Forms.StatusStrip mainStatus;
        System.Windows.Forms.ToolStripStatusLabel statusLabel;
        System.Windows.Forms.Button OKButton;
        System.Windows.Forms.Label label11;
        System.Windows.Forms.RadioButton ASCIIRadioButton;
        System.Windows.Forms.RadioButton BinaryRadioButton;
        System.Windows.Forms.Button EditButton;
        System.Windows.Forms.Label EditingLabel;
        /// <summary>
        /// Right-click menu of script templates. UpdateCmdEditMenu builds it once and attaches it
        /// to TextBox.
        /// </summary>
        ContextMenuStrip m_cmdEditStrip = new ContextMenuStrip();

        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        public TextFileEditDlg(string title, FileNamePlus fileNamePlus)
        {
            // Must run first: every following line wires or configures controls that
            // InitializeComponent creates.
            InitializeComponent();

            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ColorMgr.UpdateColors(this);
            Text = title;

            // The file name box has two KeyDown handlers. This class's TextBox_KeyDown is one of
            // them, so typing a file name also sets m_textModified.
            FileNameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(Util.TextBox_KeyDown);
            FileNameTextBox.Leave += new System.EventHandler(FileNameTextBox_Leave);
            FileNameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(TextBox_KeyDown);

            TextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(TextBox_KeyDown);
            Util.SetTabStops(TextBox.Handle, 3 * 4);
            // With KeyPreview the form sees each key before the text box, so PreviewKey can act on it.
            KeyDown += new System.Windows.Forms.KeyEventHandler((s, e) => PreviewKey(s, ref e));
            // The menu is attached once here. CmdInsertTextMenu_Click ignores clicks unless m_edit
            // is set, so the menu stays harmless outside edit mode.
            UpdateCmdEditMenu();
            TextBox.ContextMenuStrip = m_cmdEditStrip;

            // The copy is taken before Load runs, so the first SetControls already sees the
            // caller's values.
            m_fileNamePlus = new FileNamePlus(fileNamePlus);
        }
        //--------------------------------------------------------------------
        private void TextFileEditDlg_Load(Object sender, System.EventArgs e)
        {
            // Fills the controls only once the form is loading, and puts the caret at the start of
            // the text.
            SetControls(true);
        }
        //--------------------------------------------------------------------
        public void SetControls(bool initSelection)
        {
            // Assigning Checked below raises CheckedChanged. The lock makes those handlers return
            // early.
            m_lock = true;

            EditingLabel.Visible = m_edit;
            TextBox.ReadOnly = !m_edit;
            EditButton.Text = (m_edit ? "End Edit" : "Start Edit");
            ClearButton.Enabled = m_edit;

            FileNameTextBox.Text = m_fileNamePlus.m_fileName;
            BinaryRadioButton.Checked = m_fileNamePlus.m_binary;
            ASCIIRadioButton.Checked = !m_fileNamePlus.m_binary;
            InternalFileCheckBox.Checked = m_fileNamePlus.m_internalFile;
            // In-memory text is shown while editing or for an internal file. Otherwise the file is
            // reread from disk on each call, so the view always reflects the file currently named.
            if (m_edit || m_fileNamePlus.m_internalFile)
            {
                TextBox.Text = m_fileNamePlus.m_text;
            }
            else
            {
                string[] lines = FileIO.SplitFileByLine(m_fileNamePlus.m_fileName);
                // A null result leaves the box empty instead of showing the previous file's text.
                if (lines != null)
                {
                    TextBox.Lines = lines;
                }
                else
                {
                    TextBox.Text = "";
                }
            }

            // Pass false to keep the caller's caret handling, as the Leave, Browse and checkbox
            // handlers do.
            if (initSelection)
            {
                TextBox.SelectionLength = 0;
                TextBox.SelectionStart = 0;
            }

            m_lock = false;
        }
        //--------------------------------------------------------------------
        public void GetControls()
        {
            // m_data is never set here. Only the text, name and flags come from the controls, and
            // in view mode the text is whatever file contents are on screen.
            m_fileNamePlus.m_fileName = FileNameTextBox.Text;
            m_fileNamePlus.m_binary = BinaryRadioButton.Checked;
            m_fileNamePlus.m_internalFile = InternalFileCheckBox.Checked;
            m_fileNamePlus.m_text = TextBox.Text;
        }
        //--------------------------------------------------------------------
        ToolStripMenuItem CreateMenu(System.EventHandler handler, string menuText, params string[] items)
        {
            // Each string becomes a leaf item wired to handler. The leaf's text is also what gets
            // inserted, so an item's label and its template are the same string.
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = menuText;
            item.DropDownItems.Clear();
            foreach (string str in items)
            {
                AddToMenu(str, item, handler);
            }
            return item;
        }
        /// <summary>
        /// Nests already-built submenus under one new parent item, producing the Templates tree.
        /// </summary>
        ToolStripMenuItem CreateMenu(string menuText, params ToolStripMenuItem[] items)
        {
	        ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = menuText;
            item.DropDownItems.Clear();
            foreach (ToolStripMenuItem it in items)
            {
                item.DropDownItems.Add(it);
            }
            return item;
        }
        void AddToMenu(string text, ToolStripMenuItem menu, System.EventHandler handler)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = text;
            // Wrapping handler.Invoke passes the clicked item as sender, and
            // CmdInsertTextMenu_Click reads the template from that sender.
            item.Click += new EventHandler(handler.Invoke);
            menu.DropDownItems.Add(item);
        }
        //--------------------------------------------------------------------
        private void UpdateCmdEditMenu()
        {
            // Clearing first means a repeat call rebuilds the tree instead of adding a second
            // Templates entry.
            m_cmdEditStrip.Items.Clear();

            ToolStripMenuItem edit = new ToolStripMenuItem();
            edit.DropDownItems.Clear();
            edit.Text = "Templates";

            ToolStripMenuItem output = null;
            ToolStripMenuItem menu = null;
            ToolStripMenuItem burst = null;
            ToolStripMenuItem lane = null;
            ToolStripMenuItem cmdFile = null;
            {
                // In each list, the first entry is a syntax line with placeholders and the rest
                // are worked examples. All of them are inserted verbatim.
                string[] items = new string[] {"[IF (<expr>)] [LOOP <loopCnt>] <Cmd>",
                                                       "Cmd1",
                                                       "LOOP 100 Cmd1",
                                                       "IF ((var1 > 10) && (var1 < 20)) LOOP varCnt Cmd1" };
                menu = CreateMenu(CmdInsertTextMenu_Click, "Output Cmd", items);

                items = new string[] {"[IF (<expr>)] [LOOP <loopCnt>] <Symbol List>",
                                                  "55h 56h 57h 58h",
                                                  "LOOP varCnt sym1 sym2 sym3 sym4",
                                                  "IF (HS_MODE == 1) LOOP 10 1355h 12aah 1355h 12aah" };
                burst = CreateMenu(CmdInsertTextMenu_Click, "Output Burst Symbols", items);

                items = new string[] {"[IF (<expr>)] [LOOP <loopCnt>] LANE_STATE <1-4 Lane States>",
                                                  "LANE_STATE DIF1",
                                                  "LOOP varCnt LANE_STATE DIF1 DIF1 DIF0 DIF0",
                                                  "IF (ACTIVE_LANES == 2) LOOP 10 LANE_STATE varState1 varState2" };
                lane = CreateMenu(CmdInsertTextMenu_Click, "Output Non-burst Lane State", items);

                items = new string[] {"[IF (<expr>)] CMD_FILE <file name>",
                                                  "CMD_FILE \"c:/jobs/cmdfile1.txt\"" };
                cmdFile = CreateMenu(CmdInsertTextMenu_Click, "Output Cmd File", items);

                output = CreateMenu("Data Output", menu, burst, lane, cmdFile);

                // ALIGN is added as a plain leaf directly under Data Output, beside the four
                // submenus.
                AddToMenu("ALIGN", output, CmdInsertTextMenu_Click);
                edit.DropDownItems.Add(output);
            }

            {
                string[] items = new string[] {"[IF (<expr>)] DEFINE [GLOBAL] <varname> = <expr>",
                                                       "DEFINE var1 = 8",
                                                       "DEFINE GLOBAL var2 = (10.0 * var1)",
                                                       "IF (ACTIVE_LANES == 1) DEFINE GLOBAL var3 = 18h" };
                output = CreateMenu(CmdInsertTextMenu_Click, "User Variable Definition", items);
                edit.DropDownItems.Add(output);

                items = new string[]     {"[IF (<expr>)] UNDEFINE <varname>",
                                          "UNDEFINE var1",
                                          "UNDEFINE ALL",
                                          "IF (var1 != 0) UNDEFINE var2" };
                output = CreateMenu(CmdInsertTextMenu_Click, "User Variable Deletion", items);
                edit.DropDownItems.Add(output);

                items = new string[] {"[IF (<expr>)] <varname> = <expr>",
                                                  "PAD_SYM = 13Ch",
                                                  "var1 = var1 + 1",
                                                  "IF (ACTIVE_LANES > 1) var2 = 2 * ACTIVE_LANES" };
                output = CreateMenu(CmdInsertTextMenu_Click, "Variable Assignment", items);
                edit.DropDownItems.Add(output);

                // The embedded "\r\n" pairs split this template into several text box lines,
                // matching the line breaks the insert code adds.
                items = new string[] {"CMD_START <cmd name>\r\n    <script cmd>\r\nCMD_END" };
                output = CreateMenu(CmdInsertTextMenu_Click, "Cmd Definition", items);
                edit.DropDownItems.Add(output);

                items = new string[] {"CONFIG_START\r\n    ALL_VOLT_COMMON = 0\r\n    LOW_VOLTAGE0 = 0.0\r\n    LOW_VOLTAGE1 = 0.0\r\n    LOW_VOLTAGE2 = 0.0\r\n    LOW_VOLTAGE3 = 0.0\r\n    HIGH_VOLTAGE0 = 0.4\r\n    HIGH_VOLTAGE1 = 0.4\r\n    HIGH_VOLTAGE2 = 0.4\r\n    HIGH_VOLTAGE3 = 0.4\r\n    LANE_DELAY0 = 1e-9\r\n    LANE_DELAY1 = 1e-9\r\n    LANE_DELAY2 = 1e-9\r\n    LANE_DELAY3 = 1e-9\r\n    HS_FREQ = HS_G1A\r\nCONFIG_END" };
                ToolStripMenuItem indiv = CreateMenu(CmdInsertTextMenu_Click, "(Indiv. Lanes)", items);

                items = new string[] {"CONFIG_START\r\n    LOW_VOLTAGE = 0.0\r\n    HIGH_VOLTAGE = 0.4\r\n    LANE_DELAY = 1e-9\r\n    HS_FREQ = HS_G1A\r\nCONFIG_END" };
                ToolStripMenuItem common = CreateMenu(CmdInsertTextMenu_Click, "(Common Lanes)", items);

                // Groups the per-lane and common-lane config templates under one submenu.
                output = CreateMenu("Config Block", indiv, common);
                edit.DropDownItems.Add(output);
            }

            m_cmdEditStrip.Items.Add(edit);
            // The edge highlight widths are set on the renderer instance that was just assigned,
            // through a cast.
            m_cmdEditStrip.Renderer = new CustomProfessionalRenderer();
            ((CustomProfessionalRenderer)m_cmdEditStrip.Renderer).topEdgeHiliteWidth = 0.0f;
            ((CustomProfessionalRenderer)m_cmdEditStrip.Renderer).bottomEdgeHiliteWidth = 2.0f;
        }
        //--------------------------------------------------------------------
        void CmdInsertTextMenu_Click(object sender, EventArgs e)
        {
            // Outside edit mode the box is read-only, so insertion is refused here.
            if (!m_edit) return;
            int insertLoc = TextBox.SelectionStart;
            // If the caret is past the start of its line, insertion moves to the start of the next
            // line, so a template never splits a line. For example, with "ab" and the caret at 1,
            // the next line index is 1, which equals Lines.Length, so a newline is appended. That
            // gives "ab\r\n", and the insert point becomes 4.
            if (TextBox.GetFirstCharIndexOfCurrentLine() < insertLoc)
            {
                int currLineInx = TextBox.GetLineFromCharIndex(insertLoc);
                currLineInx++;
                if (currLineInx == TextBox.Lines.Length)
                {
                    TextBox.Text += Environment.NewLine;
                }
                insertLoc = TextBox.GetFirstCharIndexFromLine(currLineInx);
            }
            string text = TextBox.Text;
            // The template (the clicked item's ToString, which for a ToolStripMenuItem is its
            // Text) goes in followed by a newline, so the text that was at insertLoc moves to the
            // next line.
            TextBox.Text = text.SafeSubString(0, insertLoc) + sender.ToString() + Environment.NewLine + text.SafeSubString(insertLoc, text.Length - insertLoc);
            // The caret is left at the start of the inserted template.
            TextBox.SelectionStart = insertLoc;
            TextBox.SelectionLength = 0;
            TextBox.ScrollToCaret();
            // Assigning Text raises no KeyDown, so both flags are set here by hand.
            m_modified = true;
            m_textModified = true;
        }
        //--------------------------------------------------------------------
        public void Status(string msg)
        {
            statusLabel.Text = msg;
        }
        //--------------------------------------------------------------------
        private void BrowseButton_Click(object sender, System.EventArgs e)
        {
            string fileName = "";
            // The path is adopted only when the browse call returns true. Even then it is not
            // checked for existing.
            if (FileIO.BrowseOpenFile(FileNameTextBox.Text, true, ref fileName, new string[] { "txt" }))
            {
                m_fileNamePlus.m_fileName = fileName;
            }
            // Marked modified even when browsing was cancelled. SetControls shows the new name and
            // reloads its contents, and GetControls then stores the displayed text in m_text.
            m_modified = true;
            SetControls(false);
            GetControls();
        }
        //--------------------------------------------------------------------
        private void FileNameTextBox_Leave(System.Object sender, System.EventArgs e)
        {
            // The lock skips this handler during SetControls.
            if (m_lock) return;

            // GetControls stores the typed name first, so the SetControls that follows reloads the
            // view from that file.
            m_modified = true;
            GetControls();
            SetControls(false);
        }
        //--------------------------------------------------------------------
        public Int32 CmdTextCharInx(Int32 lineInx, Int32 charInx)
        {
            if (lineInx < 0) return 0;

            Int32 lastLineInx = TextBox.Lines.Count() - 1;
            if (lineInx > lastLineInx)
            {
                lineInx = lastLineInx;
                charInx = CmdTextLineLength(lineInx);
            }

            // With empty text, Lines is empty and the last line index is -1, so this returns 0.
            if (lineInx < 0) return 0;

            Int32 lineLen = CmdTextLineLength(lineInx);
            Int32 charLoc = TextBox.GetFirstCharIndexFromLine(lineInx);
            Int32 lastInx = Math.Min(lineLen - 1, charInx);
            if (lastInx < 0) lastInx = 0;
            return charLoc + lastInx;
        }
        //--------------------------------------------------------------------
        public Int32 CmdTextLineLength(Int32 lineInx)
        {
            Int32 lastLineInx = TextBox.Lines.Count() - 1;
            if ((lineInx >= 0) && (lineInx <= lastLineInx))
            {
                Int32 charLoc = TextBox.GetFirstCharIndexFromLine(lineInx);
                Int32 textLen = TextBox.Text.Length;
                if (lineInx < lastLineInx)
                {
                    Int32 nextLineCharLoc = TextBox.GetFirstCharIndexFromLine(lineInx + 1);
                    return nextLineCharLoc - charLoc;
                }
                else
                {
                    return textLen - charLoc + 1;
                }
            }
            return 0;
        }
        //--------------------------------------------------------------------
        public void PreviewKey(System.Object sender, ref System.Windows.Forms.KeyEventArgs e)
        {
            if (m_edit)
            {
                if (e.Control)
                {
                    // Ctrl+S is marked handled and goes no further while editing.
                    if (e.KeyCode.ToString() == "S")
                    {
                        e.Handled = true;
                        return;
                    }
                }
                if (TextBox.Focused)
                {
                    try
                    {
                        Int32 charInx = TextBox.SelectionStart;
                        int lineCharInx = TextBox.GetFirstCharIndexOfCurrentLine();
                        // currLineInx holds the caret's column, its offset from the start of its
                        // line. It is what the N, P, F and B moves carry over or step.
                        int currLineInx = charInx - lineCharInx;

                        Int32 lineInx = TextBox.GetLineFromCharIndex(charInx);
                        Int32 lastLineInx = TextBox.Lines.Count() - 1;
                        if (e.Control)
                        {
                            if (e.KeyCode.ToString() == "N")
                            {
                                TextBox.SelectionStart = CmdTextCharInx(lineInx + 1, currLineInx);
                                TextBox.SelectionLength = 0;
                            }
                        }
                        if (e.Control)
                        {
                            if (e.KeyCode.ToString() == "P")
                            {
                                TextBox.SelectionStart = CmdTextCharInx(lineInx - 1, currLineInx);
                                TextBox.SelectionLength = 0;
                            }
                        }
                        if (e.Control)
                        {
                            if (e.KeyCode.ToString() == "F")
                            {
                                // Ctrl+F and Ctrl+B step one column. Past the line's end,
                                // CmdTextCharInx clamps rather than wrapping to another line.
                                TextBox.SelectionStart = CmdTextCharInx(lineInx, currLineInx + 1);
                                TextBox.SelectionLength = 0;
                            }
                        }
                        if (e.Control)
                        {
                            if (e.KeyCode.ToString() == "B")
                            {
                                TextBox.SelectionStart = CmdTextCharInx(lineInx, currLineInx - 1);
                                TextBox.SelectionLength = 0;
                            }
                        }
                        if (e.Control)
                        {
                            if (e.KeyCode.ToString() == "E")
                            {
                                Int32 charCnt = CmdTextCharInx(lineInx, 10000) - 1;
                                TextBox.SelectionStart = charCnt;
                                TextBox.SelectionLength = 0;
                            }
                        }
                        if (e.Control)
                        {
                            if (e.KeyCode.ToString() == "A")
                            {
                                // Column 0 always maps to the line's first character index.
                                TextBox.SelectionStart = CmdTextCharInx(lineInx, 0);
                                TextBox.SelectionLength = 0;
                            }
                        }
                        if (e.Control)
                        {
                            if (e.KeyCode.ToString() == "K")
                            {
                                Int32 lineCnt = CmdTextLineLength(lineInx);
                                // charCnt is where the next line begins, or the text end when the
                                // caret is on the last line.
                                Int32 charCnt = CmdTextCharInx(lineInx + 1, 0);

                                string text = TextBox.Text;
                                // carriage return = 13
                                // line feed = 10
                                if (charInx < text.Length)
                                {
                                    // A CR under the caret means the caret is at the end of its
                                    // line, so the break is removed and the next line joins. For
                                    // "abc\r\nde" with the caret at 3, charCnt is 5 and the result
                                    // is "abcde".
                                    if (text[charInx] == 13)
                                    {
                                        TextBox.Text = text.SafeSubString(0, charInx) + text.SafeSubString(charCnt, text.Length - charCnt);
                                    }
                                    else if (text[charInx] == 10)
                                    {
                                        if (lineCharInx == charInx)
                                        {
                                            TextBox.Text = text.SafeSubString(0, charInx - 1) + text.SafeSubString(charCnt, text.Length - charCnt);
                                        }
                                    }
                                    else
                                    {
                                        // Mid-line, the rest of the line is cut but its break is
                                        // kept. With the caret at 1 in "abc\r\nde", the result is
                                        // "a\r\nde".
                                        TextBox.Text = text.SafeSubString(0, charInx) + Environment.NewLine + text.SafeSubString(charCnt, text.Length - charCnt);
                                    }
                                    TextBox.SelectionStart = charInx;
                                }
                               TextBox.SelectionLength = 0;
                            }
                        }
                    }
                    catch { }
                }
            }
        }
        //--------------------------------------------------------------------
        private void OKButton_Click(System.Object sender, System.EventArgs e)
        {
            // Stores the control values in m_fileNamePlus. Nothing is written to disk here.
            GetControls();
            m_changed = true;
            Close();
        }
        //--------------------------------------------------------------------
        private void CancelButton_Click(System.Object sender, System.EventArgs e)
        {
            // Asks only when a change flag is set. Declining keeps the dialog open.
            if ((m_modified || m_textModified))
            {
                if (!MsgBox.YesNo(string.Format("OK to discard changes?"), "Confirm"))
                {
                    return;
                }
            }
            m_changed = false;
            Close();
        }
        //--------------------------------------------------------------------
        private void ASCIIRadioButton_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            // Only user changes clear the status line. SetControls's own updates are ignored.
            if (m_lock) return;
            Status("");
        }
        //--------------------------------------------------------------------
        private void BinaryRadioButton_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            if (m_lock) return;
            Status("");
        }
        //--------------------------------------------------------------------
        private void ClearButton_Click(System.Object sender, System.EventArgs e)
        {
            Status("");
            // SetControls enables this button only in edit mode.
            TextBox.Text = "";
            // Text assignment raises no KeyDown, so both flags are set explicitly.
            m_modified = true;
            m_textModified = true;
        }
        //--------------------------------------------------------------------
        public void SaveToFile(bool force, bool verbose)
        {
            // force skips the overwrite question. verbose controls whether status messages are
            // shown.
            if (verbose) Status("");
            string fileName = m_fileNamePlus.m_fileName;
            if (!force && File.Exists(fileName))
            {
                if (!MsgBox.YesNo(string.Format("Overwrite existing contents for {0}?", fileName), "Confirm"))
                {
                    if (verbose) Status("Save canceled.");
                    return;
                }
            }

            // The file is deleted first, so the append writes the whole file rather than adding to
            // old contents.
            FileIO.Delete(fileName);
            // Binary mode writes m_data, not the text box. GetControls only updates m_text, so the
            // text must already be stored via GetControls for text mode to save current edits.
            if (m_fileNamePlus.m_binary)
            {
                FileIO.FileWriteBytes(fileName, m_fileNamePlus.m_data);
            }
            else
            {
                FileIO.FileAppendString(fileName, m_fileNamePlus.m_text, false);
            }

            if (verbose) Status("File saved.");
        }
        //--------------------------------------------------------------------
        private void TextBox_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Fires for any key, including caret movement, so merely navigating counts as a
            // modification.
            m_modified = true;
            m_textModified = true;
        }
        //--------------------------------------------------------------------
        private void InternalFileCheckBox_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            // GetControls records the new checkbox state before it is tested.
            if (m_lock) return;

            GetControls();
            // Switching a non-edited view from internal text to the disk file asks first.
            // Declining restores internal mode, and SetControls then rechecks the box under the
            // lock. Other transitions only store the state and leave the display as it is.
            if (!m_edit && !m_fileNamePlus.m_internalFile)
            {
                if (!MsgBox.YesNo(string.Format("Okay to load file contents?"), "Confirm"))
                {
                    m_fileNamePlus.m_internalFile = true;
                }
                SetControls(false);
            }
        }
        //--------------------------------------------------------------------
        private void EditButton_Click(System.Object sender, System.EventArgs e)
        {
            Status("");
            if (m_edit)
            {
                // Internal text has no file to save to, so only disk files with typed changes
                // prompt.
                if (m_textModified && !m_fileNamePlus.m_internalFile)
                {
                    int ret = MsgBox.YesNoCancel(string.Format("Save changes to file (\"No\" discards edits and reverts to file)?"), "Confirm");
                    // A result of 2 leaves edit mode on and nothing changed. 1 stores and saves
                    // with force, so no overwrite question follows. Other results store the text
                    // in m_text but skip saving, and the closing SetControls then shows the file
                    // from disk again.
                    if (ret == 2) return;
                    GetControls();
                    if (ret == 1)
                    {
                        SaveToFile(true, true);
                    }
                }
                // Internal text has no file to save to, so the edits are kept in m_text.
                if (m_fileNamePlus.m_internalFile)
                    GetControls();
                m_edit = false;
            }
            else
            {
                // Editing starts from the shown text, which for a file on disk is not yet in m_text.
                GetControls();
                m_edit = true;
                TextBox.Focus();
                // Reset so only changes made during this edit session trigger the save question.
                m_textModified = false;
            }
            // Redisplays in the new mode and puts the caret at the start of the text.
            SetControls(true);
        }
        //--------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        //--------------------------------------------------------------------
        private void InitializeComponent()
        {
            this.TextBox = new System.Windows.Forms.TextBox();
            this.ClearButton = new System.Windows.Forms.Button();
            this.CmdCancelButton = new System.Windows.Forms.Button();
            this.InternalFileCheckBox = new System.Windows.Forms.CheckBox();
            this.CmdBrowseButton = new System.Windows.Forms.Button();
            this.FileNameTextBox = new System.Windows.Forms.TextBox();
            this.mainStatus = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.OKButton = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.ASCIIRadioButton = new System.Windows.Forms.RadioButton();
            this.BinaryRadioButton = new System.Windows.Forms.RadioButton();
            this.EditButton = new System.Windows.Forms.Button();
            this.EditingLabel = new System.Windows.Forms.Label();
            this.mainStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // TextBox
            // 
            this.TextBox.AcceptsReturn = true;
            this.TextBox.AcceptsTab = true;
            this.TextBox.AllowDrop = true;
            this.TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.TextBox.HideSelection = false;
            this.TextBox.Location = new System.Drawing.Point(27, 26);
            this.TextBox.Multiline = true;
            this.TextBox.Name = "TextBox";
            this.TextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.TextBox.Size = new System.Drawing.Size(495, 263);
            this.TextBox.TabIndex = 17;
            this.TextBox.WordWrap = false;
            // 
            // ClearButton
            // 
            this.ClearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ClearButton.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.ClearButton.FlatAppearance.BorderSize = 2;
            this.ClearButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Blue;
            this.ClearButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Magenta;
            this.ClearButton.Location = new System.Drawing.Point(533, 154);
            this.ClearButton.Name = "ClearButton";
            this.ClearButton.Size = new System.Drawing.Size(52, 36);
            this.ClearButton.TabIndex = 25;
            this.ClearButton.TabStop = false;
            this.ClearButton.Text = "Clear";
            this.ClearButton.UseVisualStyleBackColor = true;
            this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);
            // 
            // CmdCancelButton
            // 
            this.CmdCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.CmdCancelButton.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.CmdCancelButton.FlatAppearance.BorderSize = 2;
            this.CmdCancelButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Blue;
            this.CmdCancelButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Magenta;
            this.CmdCancelButton.Location = new System.Drawing.Point(294, 359);
            this.CmdCancelButton.Name = "CmdCancelButton";
            this.CmdCancelButton.Size = new System.Drawing.Size(65, 43);
            this.CmdCancelButton.TabIndex = 21;
            this.CmdCancelButton.TabStop = false;
            this.CmdCancelButton.Text = "Cancel";
            this.CmdCancelButton.UseVisualStyleBackColor = true;
            this.CmdCancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // InternalFileCheckBox
            // 
            this.InternalFileCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.InternalFileCheckBox.AutoSize = true;
            this.InternalFileCheckBox.Location = new System.Drawing.Point(468, 326);
            this.InternalFileCheckBox.Name = "InternalFileCheckBox";
            this.InternalFileCheckBox.Size = new System.Drawing.Size(80, 17);
            this.InternalFileCheckBox.TabIndex = 23;
            this.InternalFileCheckBox.Text = "Internal File";
            this.InternalFileCheckBox.UseVisualStyleBackColor = true;
            this.InternalFileCheckBox.CheckedChanged += new System.EventHandler(this.InternalFileCheckBox_CheckedChanged);
            // 
            // CmdBrowseButton
            // 
            this.CmdBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.CmdBrowseButton.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.CmdBrowseButton.FlatAppearance.BorderSize = 2;
            this.CmdBrowseButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Blue;
            this.CmdBrowseButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Magenta;
            this.CmdBrowseButton.Location = new System.Drawing.Point(422, 324);
            this.CmdBrowseButton.Name = "CmdBrowseButton";
            this.CmdBrowseButton.Size = new System.Drawing.Size(25, 20);
            this.CmdBrowseButton.TabIndex = 22;
            this.CmdBrowseButton.TabStop = false;
            this.CmdBrowseButton.Text = "...";
            this.CmdBrowseButton.UseVisualStyleBackColor = true;
            this.CmdBrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // FileNameTextBox
            // 
            this.FileNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.FileNameTextBox.Location = new System.Drawing.Point(90, 324);
            this.FileNameTextBox.Name = "FileNameTextBox";
            this.FileNameTextBox.Size = new System.Drawing.Size(326, 20);
            this.FileNameTextBox.TabIndex = 18;
            // 
            // mainStatus
            // 
            this.mainStatus.GripMargin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.mainStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
            this.mainStatus.Location = new System.Drawing.Point(0, 418);
            this.mainStatus.Name = "mainStatus";
            this.mainStatus.Size = new System.Drawing.Size(597, 22);
            this.mainStatus.TabIndex = 26;
            this.mainStatus.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.statusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.statusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.statusLabel.Size = new System.Drawing.Size(582, 17);
            this.statusLabel.Spring = true;
            this.statusLabel.Text = "Status";
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // OKButton
            // 
            this.OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.OKButton.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.OKButton.FlatAppearance.BorderSize = 2;
            this.OKButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Blue;
            this.OKButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Magenta;
            this.OKButton.Location = new System.Drawing.Point(205, 359);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(72, 43);
            this.OKButton.TabIndex = 27;
            this.OKButton.TabStop = false;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // label11
            // 
            this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(30, 327);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(54, 13);
            this.label11.TabIndex = 28;
            this.label11.Text = "File Name";
            // 
            // ASCIIRadioButton
            // 
            this.ASCIIRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.ASCIIRadioButton.AutoSize = true;
            this.ASCIIRadioButton.Location = new System.Drawing.Point(468, 362);
            this.ASCIIRadioButton.Name = "ASCIIRadioButton";
            this.ASCIIRadioButton.Size = new System.Drawing.Size(52, 17);
            this.ASCIIRadioButton.TabIndex = 30;
            this.ASCIIRadioButton.TabStop = true;
            this.ASCIIRadioButton.Text = "ASCII";
            this.ASCIIRadioButton.UseVisualStyleBackColor = true;
            this.ASCIIRadioButton.CheckedChanged += new System.EventHandler(this.ASCIIRadioButton_CheckedChanged);
            // 
            // BinaryRadioButton
            // 
            this.BinaryRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.BinaryRadioButton.AutoSize = true;
            this.BinaryRadioButton.Location = new System.Drawing.Point(468, 382);
            this.BinaryRadioButton.Name = "BinaryRadioButton";
            this.BinaryRadioButton.Size = new System.Drawing.Size(54, 17);
            this.BinaryRadioButton.TabIndex = 31;
            this.BinaryRadioButton.TabStop = true;
            this.BinaryRadioButton.Text = "Binary";
            this.BinaryRadioButton.UseVisualStyleBackColor = true;
            this.BinaryRadioButton.CheckedChanged += new System.EventHandler(this.BinaryRadioButton_CheckedChanged);
            // 
            // EditButton
            // 
            this.EditButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.EditButton.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.EditButton.FlatAppearance.BorderSize = 2;
            this.EditButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Blue;
            this.EditButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Magenta;
            this.EditButton.Location = new System.Drawing.Point(533, 111);
            this.EditButton.Name = "EditButton";
            this.EditButton.Size = new System.Drawing.Size(52, 36);
            this.EditButton.TabIndex = 32;
            this.EditButton.TabStop = false;
            this.EditButton.Text = "Start Edit";
            this.EditButton.UseVisualStyleBackColor = true;
            this.EditButton.Click += new System.EventHandler(this.EditButton_Click);
            // 
            // EditingLabel
            // 
            this.EditingLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.EditingLabel.AutoSize = true;
            this.EditingLabel.Location = new System.Drawing.Point(485, 295);
            this.EditingLabel.Name = "EditingLabel";
            this.EditingLabel.Size = new System.Drawing.Size(39, 13);
            this.EditingLabel.TabIndex = 33;
            this.EditingLabel.Text = "Editing";
            this.EditingLabel.Visible = false;
            // 
            // TextFileEditDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(597, 440);
            this.ControlBox = false;
            this.Controls.Add(this.EditingLabel);
            this.Controls.Add(this.EditButton);
            this.Controls.Add(this.BinaryRadioButton);
            this.Controls.Add(this.ASCIIRadioButton);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.mainStatus);
            this.Controls.Add(this.ClearButton);
            this.Controls.Add(this.CmdCancelButton);
            this.Controls.Add(this.InternalFileCheckBox);
            this.Controls.Add(this.CmdBrowseButton);
            this.Controls.Add(this.FileNameTextBox);
            this.Controls.Add(this.TextBox);
            this.KeyPreview = true;
            this.Name = "TextFileEditDlg";
            this.ShowIcon = false;
            this.Text = "File Edit Dialog";
            this.Load += new System.EventHandler(this.TextFileEditDlg_Load);
            this.mainStatus.ResumeLayout(false);
            this.mainStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
    //--------------------------------------------------------------------
    public class FileNamePlus
    {
        /// <summary>
        /// Selects whether SaveToFile writes m_data as bytes or m_text as text.
        /// </summary>
        public bool m_binary = false;
        /// <summary>
        /// When true, the dialog shows m_text instead of rereading the named file.
        /// </summary>
        public bool m_internalFile = false;
        /// <summary>
        /// Starts as an empty array rather than null, so the copy constructor can always read its
        /// Length.
        /// </summary>
        public byte[] m_data = new byte[0];
        public string m_text = "";
        public string m_fileName = "";
        //--------------------------------------------------------------------
        public FileNamePlus()
        {
        }
        //--------------------------------------------------------------------
        public FileNamePlus(FileNamePlus fnp)
        {
            // A new array is allocated so the copy's bytes are independent. The strings are
            // immutable and are shared. A null argument throws here.
            m_data = new byte[fnp.m_data.Length];
	        Array.Copy(fnp.m_data, m_data, fnp.m_data.Length);
	        m_text = fnp.m_text;
	        m_fileName = fnp.m_fileName;
	        m_binary = fnp.m_binary;
            m_internalFile = fnp.m_internalFile;
        }
    }
}
