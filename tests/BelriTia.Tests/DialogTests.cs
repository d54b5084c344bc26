/*
 * Drives the library's modal dialogs from the test thread: ComboFieldEntry, TextFieldEntry,
 * DataDisplayDlg and TextFileEditDlg. Each test opens a dialog through Ui.Answer, whose handler
 * acts on the open form by clicking buttons, sending keys or setting control text. Any message box
 * that an action raises is answered with a nested Ui.Answer. After the dialog closes, the test
 * checks the dialog's public result fields, such as m_changed, m_value or the text and file name,
 * and the file on disk for file-backed editing.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BelriTia.Tests
{
    public class DialogTests
    {
        [Fact]
        public void ComboFieldEntryFocusesTheListAndReturnsThePick()
        {
            // The list starts at index 0. Choosing index 2 and pressing OK sets m_changed and
            // stores the index as m_value.
            var dlg = new ComboFieldEntry("Pick", "Caption", "Field", new object[] { "a", "b", "c" }, 0);
            bool listFocused = false;
            Ui.Answer(() => dlg.ShowDialog(), f =>
            {
                ComboBox list = Ui.All(f).OfType<ComboBox>().Single();
                // The list must already have focus when the dialog appears; this is read before
                // anything in the handler moves focus.
                listFocused = list.Focused;
                list.SelectedIndex = 2;
                Ui.Click(f, "OK");
            });
            Assert.True(listFocused);
            Assert.True(dlg.m_changed);
            Assert.Equal(2, dlg.m_value);
        }

        [Fact]
        public void ComboFieldEntryCancelKeepsTheIndexPassedIn()
        {
            var dlg = new ComboFieldEntry("Pick", "Caption", "Field", new object[] { "a", "b" }, 1);
            // Cancel leaves m_changed false and m_value at the index passed to the constructor, 1.
            Ui.Answer(() => dlg.ShowDialog(), f => Ui.Click(f, "Cancel"));
            Assert.False(dlg.m_changed);
            Assert.Equal(1, dlg.m_value);
        }

        /// <summary>
        /// Each text field dialog holds exactly one MyTextBox, the field being edited.
        /// </summary>
        static MyTextBox Field(Form f)
        {
            return Ui.All(f).OfType<MyTextBox>().Single();
        }

        [Fact]
        public void TextFieldEntryRejectsABadIntegerAndStaysOpen()
        {
            var dlg = new TextFieldEntry("Count", "Enter a count", "Count", TextFieldEntry.TYPE_INTEGER, 5);
            string error = null;
            bool openAfterError = false;
            Ui.Answer(() => dlg.ShowDialog(), f =>
            {
                // The initial integer is shown as its decimal text.
                Assert.Equal("5", Field(f).Text);
                Field(f).Text = "abc";
                // Pressing OK with text that does not parse raises a message box, which the inner
                // Ui.Answer reads and closes. The dialog itself stays visible so that the entry
                // can be corrected.
                Ui.Answer(() => Ui.Click(f, "OK"), box => { error = Ui.Texts(box); Ui.Click(box, "OK"); });
                openAfterError = f.Visible;
                Field(f).Text = "42";
                // Return in the field with a valid value accepts the dialog, which stores 42 and
                // sets m_changed.
                Ui.KeyDown(Field(f), Keys.Return);
            });
            Assert.Contains("Can't parse integer value", error);
            Assert.True(openAfterError);
            Assert.True(dlg.m_changed);
            Assert.Equal(42, dlg.m_value);
        }

        [Fact]
        public void TextFieldEntryTakesStringsAndMultilineTextAndEscapeCancels()
        {
            var single = new TextFieldEntry("Name", "Enter a name", "Name", TextFieldEntry.TYPE_STRING, "old");
            // For a string field, the typed text becomes m_value once the dialog is accepted.
            Ui.Answer(() => single.ShowDialog(), f => { Field(f).Text = "new"; Ui.KeyDown(Field(f), Keys.Return); Ui.Click(f, "OK"); });
            Assert.Equal("new", single.m_value);

            var multi = new TextFieldEntry("Notes", "Enter notes", "Notes", TextFieldEntry.TYPE_MULTILINE_STRING, "a");
            bool multiline = false;
            // The multiline type gives a multiline box, and the line break in its text is kept in
            // m_value.
            Ui.Answer(() => multi.ShowDialog(), f => { multiline = Field(f).Multiline; Field(f).Text = "a\r\nb"; Ui.Click(f, "OK"); });
            Assert.True(multiline);
            Assert.Equal("a\r\nb", multi.m_value);

            // The final true argument lets Escape close the dialog. The typed 6 is dropped,
            // m_changed stays false and m_value keeps 5.
            var escaped = new TextFieldEntry("Count", "Enter a count", "Count", TextFieldEntry.TYPE_INTEGER, 5, true);
            Ui.Answer(() => escaped.ShowDialog(), f => { Field(f).Text = "6"; Ui.KeyDown(Field(f), Keys.Escape); });
            Assert.False(escaped.m_changed);
            Assert.Equal(5, escaped.m_value);
        }

        [Fact]
        public void DataDisplayDlgShowsDataAsTextAndSavesIt()
        {
            // In hex mode the integers are written as three-digit hex values with an h suffix,
            // each followed by a space. The expected text puts 001h on the first line and 102h and
            // 003h on the second, and each line ends in a line break.
            var dlg = new DataDisplayDlg("Data", null, new[] { 1, 0x102, 3 }, 3, true, 0x100);
            string nl = System.Environment.NewLine;
            Assert.Equal("001h " + nl + "102h 003h " + nl, dlg.m_text);
            string shown = null, count = null;
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            DialogResult result = Ui.Answer(() => dlg.ShowDialog(), f =>
            {
                shown = Ui.All(f).OfType<MyTextBox>().Single().Text;
                count = Ui.All(f).OfType<Label>().Single().Text;
                // The Save button browses for the name (FileTests drives that dialog).
                Assert.Equal(dlg.m_text.Length, dlg.SaveData(file + ".txt"));
                Ui.Click(f, "OK");
            });
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(dlg.m_text, shown);
            // The label reports the count that was passed to the constructor.
            Assert.Equal("(data count = 3)", count);
            Assert.Equal(file + ".txt", dlg.m_fileName);
            Assert.Equal(dlg.m_text, System.IO.File.ReadAllText(dlg.m_fileName));
            System.IO.File.Delete(dlg.m_fileName);

            // Byte data with hex mode off is written in decimal, each value followed by a space,
            // and m_count holds the count 2.
            var bytes = new DataDisplayDlg("Bytes", new byte[] { 1, 255 }, null, 2, false, -1);
            Assert.Equal("1 255 ", bytes.m_text);
            Assert.Equal(2, bytes.m_count);
        }

        /// <summary>
        /// The edit area is the only multiline TextBox on the dialog.
        /// </summary>
        static TextBox EditBox(Form f)
        {
            return Ui.All(f).OfType<TextBox>().Single(t => t.Multiline);
        }

        [Fact]
        public void TextFileEditDlgInsertsATemplateAndMovesTheCaret()
        {
            string nl = System.Environment.NewLine;
            // With m_internalFile set, the text is held in memory instead of being read from a
            // file.
            var text = new FileNamePlus { m_internalFile = true, m_text = "one" + nl + "two" + nl + "three" };
            var dlg = new TextFileEditDlg("Edit", text);
            int caretAfterCtrlN = -1, nextLineStart = -2;
            string discardPrompt = null;
            Ui.Answer(() => dlg.ShowDialog(), f =>
            {
                Ui.Click(f, "Start Edit");
                TextBox box = EditBox(f);
                box.Focus();
                // The caret is put at the start so that the template goes in before the first
                // line.
                box.SelectionStart = 0;
                // The first context menu item holds the template groups. Clicking a template
                // inserts its text and a line break at the caret.
                var templates = (ToolStripMenuItem)box.ContextMenuStrip.Items[0];
                var definition = (ToolStripMenuItem)templates.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "User Variable Definition");
                definition.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "DEFINE var1 = 8").PerformClick();
                // Mono's GetLineFromCharIndex counts lines from 1, so the line below is found
                // through the box's own numbering.
                nextLineStart = box.GetFirstCharIndexFromLine(box.GetLineFromCharIndex(0) + 1);
                // Ctrl+N moves the caret to the start of the line after the one that holds
                // position 0, the position worked out just above.
                Ui.KeyDown(f, Keys.Control | Keys.N);
                caretAfterCtrlN = box.SelectionStart;
                // End Edit keeps the edits, and the template alone counts as a change to discard.
                Ui.Click(f, "End Edit");
                // Cancel after a change asks whether to discard it. Answering No keeps the dialog
                // open, so OK can then accept the edit.
                Ui.Answer(() => Ui.Click(f, "Cancel"), prompt => { discardPrompt = Ui.Texts(prompt); Ui.Click(prompt, "No"); });
                Ui.Click(f, "OK");
            });
            Assert.True(dlg.m_changed);
            string inserted = "DEFINE var1 = 8" + nl;
            // Accepting with OK keeps the edit, so the result is the template line followed by the
            // original text.
            Assert.Equal(inserted + text.m_text, dlg.m_fileNamePlus.m_text);
            Assert.Equal(nextLineStart, caretAfterCtrlN);
            // The caret ends past the inserted template line, so it did not stay at position 0.
            Assert.True(caretAfterCtrlN >= inserted.Length);
            Assert.Contains("discard", discardPrompt);
        }

        [Fact]
        public void TextFileEditDlgViewsEditsSavesAndAsksBeforeDiscarding()
        {
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, "first\r\nsecond\r\n");
            var dlg = new TextFileEditDlg("Edit", new FileNamePlus { m_fileName = file });
            string viewed = null, editing = null, savePrompt = null, clearPrompt = null, reverted = null;
            bool ctrlSHandled = false, openAfterNo = false;
            Ui.Answer(() => dlg.ShowDialog(), f =>
            {
                TextBox box = EditBox(f);
                // A dialog backed by a file opens read-only and shows the file's lines.
                viewed = box.Lines[0] + "|" + box.Lines[1];
                Assert.True(box.ReadOnly);
                Ui.Click(f, "Start Edit");
                Assert.False(box.ReadOnly);
                Assert.Equal("End Edit", Ui.Find<Button>(f, "End Edit").Text);
                editing = box.Lines[0] + "|" + box.Lines[1];
                // Ctrl+S is handled while editing, as the true result shows.
                ctrlSHandled = Ui.KeyDown(f, Keys.Control | Keys.S);
                Ui.KeyDown(box, Keys.X);
                // The new text replaces both lines with one, so the saved file holds exactly
                // first|changed with no line break.
                box.Text = box.Lines[0] + "|changed";
                // End Edit after a change asks whether to save. Yes writes the file and makes the
                // box read-only again.
                Ui.Answer(() => Ui.Click(f, "End Edit"), prompt => { savePrompt = Ui.Texts(prompt); Ui.Click(prompt, "Yes"); });
                Assert.True(box.ReadOnly);
                // Clear is a change too: End Edit asks, and No reverts to the file.
                Ui.Click(f, "Start Edit");
                Ui.Click(f, "Clear");
                Ui.Answer(() => Ui.Click(f, "End Edit"), prompt => { clearPrompt = Ui.Texts(prompt); Ui.Click(prompt, "No"); });
                reverted = box.Lines[0].TrimEnd();
                // Cancel asks for confirmation: No leaves the dialog open, and Yes then closes it
                // with m_changed false.
                Ui.Answer(() => Ui.Click(f, "Cancel"), prompt => Ui.Click(prompt, "No"));
                openAfterNo = f.Visible;
                Ui.Answer(() => Ui.Click(f, "Cancel"), prompt => Ui.Click(prompt, "Yes"));
            });
            Assert.Equal("first|second", viewed);
            Assert.Equal(viewed, editing);
            Assert.True(ctrlSHandled);
            Assert.Contains("Save changes to file", savePrompt);
            Assert.Equal("first|changed", System.IO.File.ReadAllText(file));
            Assert.Contains("Save changes to file", clearPrompt);
            Assert.Equal("first|changed", reverted);
            Assert.True(openAfterNo);
            Assert.False(dlg.m_changed);
            System.IO.File.Delete(file);
        }
    }
}
