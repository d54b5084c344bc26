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
            var dlg = new ComboFieldEntry("Pick", "Caption", "Field", new object[] { "a", "b", "c" }, 0);
            bool listFocused = false;
            Ui.Answer(() => dlg.ShowDialog(), f =>
            {
                ComboBox list = Ui.All(f).OfType<ComboBox>().Single();
                listFocused = list.Focused;
                list.SelectedIndex = 2;
                Ui.Click(f, "OK");
            });
            Assert.True(listFocused);
            Assert.True(dlg.m_changed);
            Assert.Equal(2, dlg.m_value);
        }

        static TextBox EditBox(Form f)
        {
            return Ui.All(f).OfType<TextBox>().Single(t => t.Multiline);
        }

        [Fact]
        public void TextFileEditDlgInsertsATemplateAndMovesTheCaret()
        {
            string nl = System.Environment.NewLine;
            var text = new FileNamePlus { m_internalFile = true, m_text = "one" + nl + "two" + nl + "three" };
            var dlg = new TextFileEditDlg("Edit", text);
            int caretAfterCtrlN = -1, nextLineStart = -2;
            Ui.Answer(() => dlg.ShowDialog(), f =>
            {
                Ui.Click(f, "Start Edit");
                TextBox box = EditBox(f);
                box.Focus();
                box.SelectionStart = 0;
                var templates = (ToolStripMenuItem)box.ContextMenuStrip.Items[0];
                var definition = (ToolStripMenuItem)templates.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "User Variable Definition");
                definition.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "DEFINE var1 = 8").PerformClick();
                // Mono's GetLineFromCharIndex counts lines from 1, so the line below is found
                // through the box's own numbering.
                nextLineStart = box.GetFirstCharIndexFromLine(box.GetLineFromCharIndex(0) + 1);
                Ui.KeyDown(f, Keys.Control | Keys.N);
                caretAfterCtrlN = box.SelectionStart;
                Ui.Click(f, "OK");
            });
            Assert.True(dlg.m_changed);
            string inserted = "DEFINE var1 = 8" + nl;
            Assert.Equal(inserted + text.m_text, dlg.m_fileNamePlus.m_text);
            Assert.Equal(nextLineStart, caretAfterCtrlN);
            Assert.True(caretAfterCtrlN >= inserted.Length);
        }
    }
}
