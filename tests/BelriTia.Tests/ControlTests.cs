/*
 * Exercises the library's Windows Forms helpers on real forms: colour scaling and the static
 * colour scheme, walks of a control tree, combo and text box helpers, and the custom tab, text
 * box, combo box and menu renderer controls. Most tests build a small form, show it so that focus
 * and handles exist, act through the helpers or the Ui test driver, and then check the resulting
 * properties. Clr holds shared static colours, so a test that changes them restores the old values
 * in a finally block. Private state of MyComboBox is reached with the reflection helper Private.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BelriTia.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Reads a non-public instance field by name through reflection. GetField returns null for
        /// a wrong name, so a renamed field shows up here as a NullReferenceException rather than
        /// as an assertion failure.
        /// </summary>
        static object Private(object o, string field)
        {
            return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        [Fact]
        public void ScalesColoursAndUpdatesDependentColours()
        {
            // Scaling multiplies each channel: (100,50,20) by 0.5 gives (50,25,10).
            Assert.Equal(Color.FromArgb(50, 25, 10), Clr.ScaleClr(Color.FromArgb(100, 50, 20), 0.5));
            // Clr.ScaleClr throws when a channel would leave the byte range: the red channel 200
            // by 1.5 is 300.
            Assert.Throws<ArgumentException>(() => Clr.ScaleClr(Color.FromArgb(200, 0, 0), 1.5));
            Assert.Equal(1.0, Clr.Y(Color.White));
            // ClrLib.Clr.ScaleClr clips an overflowing channel instead of throwing: 200 by 1.5 is
            // 300 and becomes 255, while 50 and 20 become 75 and 30.
            Assert.Equal(Color.FromArgb(255, 75, 30), ClrLib.Clr.ScaleClr(Color.FromArgb(200, 50, 20), 1.5));
            // In ClrLib, pure green gives a luminance of one third, checked to six decimal places;
            // Clr.Y above gives 1.0 for white.
            Assert.Equal(1.0 / 3, ClrLib.Clr.Y(Color.FromArgb(0, 255, 0)), 6);

            // The scheme colours are static and shared by every test in the process, so they are
            // saved here and restored, with UpdateDependencies, in the finally block.
            Color fg = Clr.FormFgClr, bg = Clr.FormBgClr, tab = Clr.TabBgClr;
            try
            {
                Clr.FormFgClr = Color.Red;
                Clr.FormBgClr = Color.Green;
                Clr.TabBgClr = Color.Blue;
                // UpdateDependencies derives colours from the base ones. The grid header
                // foreground follows FormFgClr, the grid header background follows TabBgClr and
                // the child background follows FormBgClr; the distinct red, blue and green make
                // each link visible.
                Clr.UpdateDependencies();
                Assert.Equal(new[] { Color.Red, Color.Blue, Color.Green }, new[] { Clr.GridHdrFgClr, Clr.GridHdrBgClr, Clr.ChildBgClr });
            }
            finally
            {
                Clr.FormFgClr = fg;
                Clr.FormBgClr = bg;
                Clr.TabBgClr = tab;
                Clr.UpdateDependencies();
            }
        }

        /// <summary>
        /// Builds a form with a two-level control tree: first, second, panel and list at the top,
        /// with button and label inside panel. The TabIndex values put first before second for the
        /// check that Return moves focus.
        /// </summary>
        static Form Sample(out Panel panel, out Button button, out TextBox first, out TextBox second, out ListBox list, out Label label)
        {
            var form = new Form();
            panel = new Panel { Name = "panel" };
            button = new Button { Name = "button" };
            first = new TextBox { Name = "first", TabIndex = 0 };
            second = new TextBox { Name = "second", TabIndex = 1 };
            list = new ListBox { Name = "list" };
            label = new Label { Name = "label" };
            panel.Controls.Add(button);
            panel.Controls.Add(label);
            form.Controls.Add(first);
            form.Controls.Add(second);
            form.Controls.Add(panel);
            form.Controls.Add(list);
            return form;
        }

        [Fact]
        public void ColorMgrAndControlHelpersWalkTheControlTree()
        {
            Panel panel; Button button; TextBox first, second; ListBox list; Label label;
            using (Form form = Sample(out panel, out button, out first, out second, out list, out label))
            {
                // The expected order shows a depth-first walk that lists each container before its
                // children: panel is followed by button and label, and then by list.
                Assert.Equal(new Control[] { first, second, panel, button, label, list }, Util.BuildControlList(form.Controls));

                // UpdateColors colours each control by its type, so the form and the panel get the
                // form background. It also copies colours into the static fields of MsgBox for
                // later boxes.
                ColorMgr.UpdateColors(form);
                Assert.Equal(Clr.FormBgClr, form.BackColor);
                Assert.Equal(Clr.FormBgClr, panel.BackColor);
                Assert.Equal(Clr.ButtonBgClr, button.BackColor);
                Assert.Equal(Clr.ListBoxBgClr, list.BackColor);
                Assert.Equal(Clr.FormBgClr, MsgBox.m_backColor);
                Assert.Equal(Clr.ButtonFgClr, MsgBox.m_buttonForeColor);

                Util.SetButtonColors(form, Color.Red, Color.Blue);
                Assert.Equal(new[] { Color.Red, Color.Blue }, new[] { button.BackColor, button.ForeColor });
                // The third colour goes to buttons and the first to the form itself.
                Util.SetControlColors(form, Color.Black, Color.White, Color.Gray, Color.Yellow);
                Assert.Equal(Color.Black, form.BackColor);
                Assert.Equal(Color.Gray, button.BackColor);

                // With false and an exclusion list, the named control is skipped. The expectations
                // show that the panel container and the label keep their state, while the button
                // inside the panel is disabled.
                Util.EnableControls(form, false, new List<string> { "second" });
                Assert.False(first.Enabled);
                Assert.True(second.Enabled);
                Assert.True(panel.Enabled);
                Assert.False(button.Enabled);
                Assert.True(label.Enabled);
                // Passing true with no list enables again the controls disabled above.
                Util.EnableControls(form, true);
                Assert.True(first.Enabled && button.Enabled);

                // The form is shown so that the text boxes can take focus; Focus has no effect on
                // a control that is not visible.
                form.Show();
                Util.SetDefaultTextBoxKeyDown(form);
                first.Focus();
                // After SetDefaultTextBoxKeyDown, Return in a text box moves focus to the next
                // control in tab order, here from first to second.
                Ui.KeyDown(first, Keys.Return);
                Assert.True(second.Focused);
                form.Close();
            }
        }

        [Fact]
        public void ComboAndTextBoxHelpers()
        {
            using (var form = new Form())
            {
                var combo = new ComboBox();
                var box = new TextBox { Width = 200 };
                form.Controls.Add(combo);
                form.Controls.Add(box);
                form.Show();

                // locked is the flag that FillCombo raises while it refills the list. The handler
                // records its value whenever the selection changes during the fill.
                bool locked = false, lockedDuringChange = false;
                combo.SelectedIndexChanged += (s, e) => lockedDuringChange = locked;
                Util.FillCombo(combo, new List<string> { "a", "b", "c" }, 1, ref locked);
                Assert.Equal("b", Util.GetSelectedNameInComboBox(combo));
                // The selection event fired while locked was true, and FillCombo cleared the flag
                // again before returning.
                Assert.True(lockedDuringChange);
                Assert.False(locked);
                // The list now holds x and b and index 0 is requested, yet b stays selected at
                // index 1: the name that was selected before the refill wins over the index while
                // it is still in the list.
                Util.FillCombo(combo, new List<string> { "x", "b" }, 0, ref locked);
                Assert.Equal(1, combo.SelectedIndex);
                Assert.True(Util.SelectNameInComboBox(combo, "x"));
                Assert.Equal(0, combo.SelectedIndex);
                var items = new List<string> { "x", "b" };
                Assert.Equal("x", Util.GetListItemFromComboName(combo, items, false));
                // An empty list leaves nothing selected, and GetSelectedNameInComboBox then
                // returns the empty string.
                Util.FillCombo(combo, new List<string>(), 0, ref locked);
                Assert.Equal("", Util.GetSelectedNameInComboBox(combo));

                // A requested height of 30 gives an item height of 24 and switches the box to
                // variable owner drawing.
                Util.SetComboBoxHeight(combo, 30);
                Assert.Equal(24, combo.ItemHeight);
                Assert.Equal(DrawMode.OwnerDrawVariable, combo.DrawMode);

                // The worker sets the Text property from a thread other than the one that created
                // the box.
                var worker = new Thread(() => Util.SetControlPropertyThreadSafe(box, "Text", "from worker"));
                worker.Start();
                // The test thread processes window messages until the worker ends, so any call
                // that the worker hands to the box's thread can run while the test waits.
                while (worker.IsAlive)
                    Application.DoEvents();
                Assert.Equal("from worker", box.Text);

                // The result counts the characters that fit the box width, not those in the text.
                // So three letters in a 200 pixel box give more than 3, 500 wide letters are cut
                // to a count between 1 and 499, and empty text gives 0.
                Assert.True(Util.TxtBoxCharsVisible("abc", box) > 3);
                string longText = new string('w', 500);
                int visible = Util.TxtBoxCharsVisible(longText, box);
                Assert.InRange(visible, 1, 499);
                Assert.Equal(0, Util.TxtBoxCharsVisible("", box));
                // Only checks that setting tab stops through the box's window handle does not
                // throw.
                Util.SetTabStops(box.Handle, 12);
                form.Close();
            }
        }

        [Fact]
        public void CustomTabControlPaintsItsTabsBlocksDisabledPagesAndCollapses()
        {
            using (var form = new Form { Width = 400, Height = 300 })
            {
                var tabs = new CustomTabControl { Top = 50, Height = 150, Width = 300 };
                for (int i = 0; i < 3; i++)
                    tabs.TabPages.Add("Page" + i);
                form.Controls.Add(tabs);
                form.Show();
                Application.DoEvents();

                // Renders the control off screen and samples a pixel just inside the lower left of
                // the unselected second tab, which must be painted in the tab background colour.
                using (var bmp = new Bitmap(tabs.Width, tabs.Height))
                {
                    tabs.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                    Rectangle tab1 = tabs.GetTabRect(1);
                    Assert.Equal(Clr.TabBgClr.ToArgb(), bmp.GetPixel(tab1.Left + 4, tab1.Bottom - 3).ToArgb());
                }

                // Page 1 is disabled. An index past the last page, such as 25, also reports false.
                tabs.SetPageEnable(1, false);
                Assert.False(tabs.GetPageEnable(1));
                Assert.False(tabs.GetPageEnable(25));
                // Selecting a disabled page is refused, so the first page stays selected.
                tabs.SelectedIndex = 1;
                Assert.Equal(0, tabs.SelectedIndex);

                var events = new List<bool>();
                tabs.collapseEvent += collapsed => events.Add(collapsed);
                // CollapseTabIndex marks page 2 as the page that collapses the control; setting it
                // alone does not collapse anything.
                tabs.CollapseTabIndex = 2;
                Assert.False(tabs.Collapsed);
                int bottom = tabs.Bottom;
                // Selecting that page shrinks the control to 26 pixels and keeps its bottom edge
                // in place, so its top moves down. It also raises collapseEvent with true.
                tabs.SelectedIndex = 2;
                Assert.True(tabs.Collapsed);
                Assert.Equal(26, tabs.Height);
                Assert.Equal(bottom, tabs.Bottom);
                // Leaving the page restores the 150 pixel height and raises the event with false,
                // which gives the recorded sequence true, false.
                tabs.SelectedIndex = 0;
                Assert.False(tabs.Collapsed);
                Assert.Equal(150, tabs.Height);
                Assert.Equal(new[] { true, false }, events);

                // More pages than the 20 enable flags still paint.
                for (int i = 3; i < 22; i++)
                    tabs.TabPages.Add("Page" + i);
                // No assertion follows: rendering without an exception is the check.
                using (var bmp = new Bitmap(tabs.Width, tabs.Height))
                    tabs.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                form.Close();
            }
        }

        [Fact]
        public void MyTextBoxSelectsAllOnEntryAndEnterMovesOn()
        {
            using (var form = new Form())
            {
                var box = new MyTextBox { Text = "hello", TabIndex = 0 };
                var next = new TextBox { TabIndex = 1 };
                var start = new Button { TabIndex = 2 };
                form.Controls.Add(box);
                form.Controls.Add(next);
                form.Controls.Add(start);
                form.Show();
                // Focus starts on the button so that focusing the text box is a real entry. On
                // entry the box selects its whole text: start 0 and length 5 for hello.
                start.Focus();
                box.Focus();
                Application.DoEvents();
                Assert.Equal(0, box.SelectionStart);
                Assert.Equal(5, box.SelectionLength);

                // Return is consumed and a Tab sent in its place; without a window manager Xvfb
                // gives no window the keyboard, so SendKeys' Tab does not arrive here.
                Keys seen = Keys.None;
                box.KeyDown += (s, e) => seen = e.KeyCode;
                // Ui.KeyDown returns true because the Return was handled, and the handler attached
                // above still receives the key.
                Assert.True(Ui.KeyDown(box, Keys.Return));
                Assert.Equal(Keys.Return, seen);

                // Setting Text puts the caret after the last character, at position 3 for abc.
                box.Text = "abc";
                Assert.Equal(3, box.SelectionStart);
                // The tool tip calls, with a tip and then with null, and the direct timer ticks
                // only check that neither path throws.
                box.SetToolTip("tip");
                box.TimerTick(null, EventArgs.Empty);
                box.SetToolTip(null);
                box.TimerTick(null, EventArgs.Empty);
                form.Close();
            }
        }

        [Fact]
        public void MyComboBoxOpensTheHierarchicalMenuAndSelectsTheChosenEntry()
        {
            using (var form = new Form())
            {
                var combo = new MyComboBox { Width = 150 };
                form.Controls.Add(combo);
                form.Show();
                // Init is left out: it measures a space from the menu strip's width, which Mono
                // does not update before the strip is shown.
                combo.Items.AddRange(new object[] { "Red", "Blue", "Square", "Plain", "Plain" });
                combo.AddLink("Colors", "Red");
                combo.AddLink("Colors", "Blue");
                combo.AddLink("Shapes", "Square");

                // 0x0201 is the Windows left-button-down message. Invoking ComboBox.WndProc
                // through reflection reaches the box's own handling of the click, which opens its
                // menu strip.
                var click = new object[] { Message.Create(combo.Handle, 0x0201, IntPtr.Zero, IntPtr.Zero) };
                typeof(ComboBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(combo, click);
                // The menu strip is held in the private field m_menuStrip of the object in m_menu,
                // and both are read with Private.
                var strip = (ContextMenuStrip)Private(Private(combo, "m_menu"), "m_menuStrip");
                Assert.True(strip.Visible);
                ToolStripMenuItem[] top = strip.Items.OfType<ToolStripMenuItem>().ToArray();
                // Linked items are grouped under the names they were linked to, and an unlinked
                // item appears at the top level. TrimEnd removes trailing padding from the item
                // texts.
                Assert.Equal(new[] { "Colors", "Shapes", "Plain" }, top.Select(i => i.Text.TrimEnd()));
                Assert.Equal(new[] { "Red", "Blue" }, top[0].DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                // Clicking Blue in the Colors submenu selects Blue's index in Items, which is 1.
                top[0].DropDownItems[1].PerformClick();
                Assert.Equal(1, combo.SelectedIndex);
                // "Plain" is listed twice: the menu shows it once, and the last one is selected.
                top[2].PerformClick();
                Assert.Equal(4, combo.SelectedIndex);
                strip.Close();

                // Once its link is removed, Square is listed at the top level again, and Shapes no
                // longer appears because it has no children left.
                combo.DeleteLink("Square");
                typeof(ComboBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(combo, click);
                Assert.Equal(new[] { "Colors", "Square", "Plain" }, strip.Items.OfType<ToolStripMenuItem>().Select(i => i.Text.TrimEnd()));
                strip.Close();

                // Three levels: Shapes holds the submenu Round and the leaf Square.
                combo.DeleteAllLinks();
                combo.Items.Clear();
                combo.Items.AddRange(new object[] { "Circle", "Square" });
                // Linking a group name under another group builds a submenu inside a submenu.
                // Clicking Square, the second child of Shapes, selects index 1.
                combo.AddLink("Round", "Circle");
                combo.AddLink("Shapes", "Round");
                combo.AddLink("Shapes", "Square");
                typeof(ComboBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(combo, click);
                var shapes = (ToolStripMenuItem)strip.Items[0];
                Assert.Equal(new[] { "Round", "Square" }, shapes.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text.TrimEnd()));
                shapes.DropDownItems[1].PerformClick();
                Assert.Equal(1, combo.SelectedIndex);
                strip.Close();
                form.Close();
            }
        }

        [Fact]
        public void RendererDrawsRgbMenuTextInThatColour()
        {
            using (var bmp = new Bitmap(200, 30))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // A menu text that begins with RGB(r,g,b) is drawn in that colour with the prefix
                // removed, which leaves the space before Error.
                var item = new ToolStripMenuItem("RGB(255,0,0) Error");
                var e = new ToolStripItemTextRenderEventArgs(g, item, item.Text, new Rectangle(0, 0, 200, 30), Color.Black, SystemFonts.MenuFont, TextFormatFlags.Left);
                new CustomProfessionalRenderer().DrawItemText(e);
                Assert.Equal(" Error", e.Text);
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), e.TextColor.ToArgb());

                // If one of the channels does not parse, the text is left unchanged and the normal
                // menu foreground colour is used.
                var plain = new ToolStripItemTextRenderEventArgs(g, item, "RGB(1,x,3) Keep", new Rectangle(0, 0, 200, 30), Color.Black, SystemFonts.MenuFont, TextFormatFlags.Left);
                new CustomProfessionalRenderer().DrawItemText(plain);
                Assert.Equal("RGB(1,x,3) Keep", plain.Text);
                Assert.Equal(Clr.MenuItemFgClr.ToArgb(), plain.TextColor.ToArgb());
            }
        }
    }
}
