/*
 * Extends a text box so that entering it selects all text, Return moves focus onward as a Tab, the
 * caret goes to the end after each text change, and hovering shows a wrapped tooltip. A hover
 * starts a half-second timer that stops itself on its first tick. That tick shows the tooltip
 * beside the pointer for two seconds, or hides it when there is no text. Leaving the box stops the
 * timer and hides the tooltip.
 */
using System;
using System.Windows.Forms;
using System.Windows;

namespace BelriTia
{
    /*
     * Extension of TextBox
     * - all text is selected when Enter event happens.
     * - Consume return key and send 'Tab' key 
     * - tool tip
     */
    public class MyTextBox : TextBox
    {
        bool m_entered = false;
        ToolTip m_toolTip = new ToolTip();

        string m_toolTipText = "";
        System.Windows.Forms.Timer m_toolTipTimer = new System.Windows.Forms.Timer();

        public MyTextBox()         
        {
            m_toolTipTimer.Tick +=new EventHandler(TimerTick);
            m_toolTipTimer.Interval = 500;
        }

        public void TimerTick(Object o, EventArgs e)
        {
            // Stopping here makes each hover produce one tick.
            m_toolTipTimer.Stop();

            System.Drawing.Point point = this.PointToClient(System.Windows.Forms.Control.MousePosition);
            string multiLined = "";
            if (m_toolTipText != null)
            {
                // The stored text is rebuilt by Util.BuildMultilineTooltipString with 80 passed;
                // an empty result hides the tooltip instead.
                multiLined = Util.BuildMultilineTooltipString(m_toolTipText, 80);
            }
            if (multiLined != "")
            {
                // Shown 15 pixels right of and 5 below the pointer, for 2000 ms.
                m_toolTip.Show(multiLined, this, point.X + 15, point.Y + 5, 2000);
            }
            else
            {
                m_toolTip.Hide(this);
            }
        }

        public void SetToolTip(string text)
        {
            if (text == null)
            {
                // Null is stored as empty text, so the next tick hides the tooltip.
                m_toolTipText = "";
            }
            else
            {
                m_toolTipText = text;
            }
        }

        protected override void OnMouseHover(EventArgs e)
        {
            m_toolTipTimer.Start();
            base.OnMouseHover(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the first mouse press after focus arrives reselects everything. Clearing the
            // flag lets later presses during the same focus place the caret normally.
            if (m_entered == true)
            {
                this.SelectAll();
            }
            base.OnMouseDown(e);
            m_entered = false;
        }
        protected override void OnEnter(EventArgs e)
        {
            m_entered = true;
            this.SelectAll();
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            m_toolTipTimer.Stop();
            m_toolTip.Hide(this);

            base.OnLeave(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer and tooltip are created and owned by this control, so they are
                // released with it.
                m_toolTipTimer.Dispose();
                m_toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return is consumed and replaced by Tab, which moves focus to the next control. KeyDown
            // handlers still see every key.
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                SendKeys.Send("{TAB}");
            }
            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            this.SelectionStart = this.Text.Length + 1;     // place caret at the end of text
        }
    }
}
