/*
 * Drives MsgBox dialogs through Ui.Answer, which runs the blocking call and answers the dialog
 * once it shows. It checks the value each kind of box returns, along with its colours and button
 * layout. A second test turns on the automatic response, so calls return at once without opening a
 * form. Both tests change static MsgBox fields and restore them in finally, because every later
 * box uses those fields.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BelriTia.Tests
{
    public class MsgBoxTests
    {
        [Fact]
        public void ReturnsTheButtonPressedInTheSharedColours()
        {
            // The colours are static and apply to every box, so the old values are kept for the
            // finally block.
            Color back = MsgBox.m_backColor, button = MsgBox.m_buttonBackColor;
            MsgBox.m_backColor = Color.Navy;
            MsgBox.m_buttonBackColor = Color.Orange;
            try
            {
                Color boxColor = Color.Empty, buttonColor = Color.Empty;
                string texts = null;
                // The callback records how the box looked before clicking OK, because the form is
                // gone once the call returns.
                bool ok = Ui.Answer(() => MsgBox.OKCancel("Proceed?", "Title"), box =>
                {
                    boxColor = box.BackColor;
                    buttonColor = Ui.Find<Button>(box, "Cancel").BackColor;
                    texts = box.Text + "|" + Ui.Texts(box);
                    Ui.Click(box, "OK");
                });
                Assert.True(ok);
                Assert.Equal(Color.Navy, boxColor);
                Assert.Equal(Color.Orange, buttonColor);
                Assert.StartsWith("Title|", texts);
                Assert.Contains("Proceed?", texts);

                Assert.False(Ui.Answer(() => MsgBox.OKCancel("Proceed?"), box => Ui.Click(box, "Cancel")));
                Assert.True(Ui.Answer(() => MsgBox.YesNo("Sure?"), box => Ui.Click(box, "Yes")));
                // Escape on a YesNo box counts as No.
                Assert.False(Ui.Answer(() => MsgBox.YesNo("Sure?"), box => Ui.KeyDown(box, Keys.Escape)));
                // A short text keeps the three buttons on one row inside the box.
                Rectangle[] places = null;
                Rectangle inside = Rectangle.Empty;
                Assert.Equal(1, Ui.Answer(() => MsgBox.YesNoCancel("Save changes?"), box =>
                {
                    inside = box.ClientRectangle;
                    // Each button's bounds go through screen coordinates into the box's client
                    // coordinates, so nested containers do not skew the comparison with
                    // ClientRectangle.
                    places = Ui.All(box).OfType<Button>().Select(b => box.RectangleToClient(b.RectangleToScreen(b.ClientRectangle))).ToArray();
                    Ui.Click(box, "Yes");
                }));
                Assert.Equal(3, places.Length);
                Assert.All(places, p => Assert.True(inside.Contains(p), p + " outside " + inside));
                Assert.All(places, p => Assert.Equal(places[0].Top, p.Top));
                // YesNoCancel gives 1 for Yes, 0 for No and 2 for Cancel. Closing the window
                // without a button also gives 2.
                Assert.Equal(0, Ui.Answer(() => MsgBox.YesNoCancel("Save?"), box => Ui.Click(box, "No")));
                Assert.Equal(2, Ui.Answer(() => MsgBox.YesNoCancel("Save?"), box => Ui.Click(box, "Cancel")));
                Assert.Equal(2, Ui.Answer(() => MsgBox.YesNoCancel("Save?"), box => box.Close()));
                string[] buttons = null;
                // An OK box with the ERROR style still shows a single OK button.
                Ui.Answer(() => MsgBox.OK("Done", "Info", MsgBox.ERROR), box =>
                {
                    buttons = Ui.All(box).OfType<Button>().Select(b => b.Text).ToArray();
                    Ui.Click(box, "OK");
                });
                Assert.Equal(new[] { "OK" }, buttons);
            }
            finally
            {
                MsgBox.m_backColor = back;
                MsgBox.m_buttonBackColor = button;
            }
        }

        [Fact]
        public void AutoResponseAnswersWithoutShowingABox()
        {
            // With the automatic response on, OKCancel and YesNo return m_autoResponse at once,
            // and YesNoCancel maps false to 0 and true to 1.
            MsgBox.m_autoResponseEnable = true;
            try
            {
                int before = Application.OpenForms.Count;
                MsgBox.m_autoResponse = false;
                Assert.False(MsgBox.OKCancel("q"));
                Assert.False(MsgBox.YesNo("q"));
                Assert.Equal(0, MsgBox.YesNoCancel("q"));
                MsgBox.m_autoResponse = true;
                Assert.True(MsgBox.YesNo("q"));
                Assert.Equal(1, MsgBox.YesNoCancel("q"));
                MsgBox.OK("dropped");
                // The unchanged count of open forms shows that none of these calls opened a box,
                // not even OK.
                Assert.Equal(before, Application.OpenForms.Count);
            }
            finally
            {
                MsgBox.m_autoResponseEnable = false;
                MsgBox.m_autoResponse = true;
            }
        }
    }
}
