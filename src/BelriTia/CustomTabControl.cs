/*
 * Owner-drawn tab control that paints beveled tabs in Clr tab colors and highlights the tab under
 * the mouse. Up to 20 pages can be disabled; a disabled page shows gray text and cannot be
 * selected. It can also auto-collapse. When the tab at CollapseTabIndex becomes selected, the
 * control shrinks to the tab strip height, keeping its bottom edge fixed. It restores the
 * remembered height when another tab is selected, and raises collapseEvent on each change.
 * OnSizeChanged records that nominal height only while the control is neither collapsed nor
 * resizing itself.
 */
#pragma warning disable 67

namespace BelriTia {
  using System;
  using System.Drawing.Drawing2D;
  using System.Windows.Forms;
  using System.Drawing;

[ToolboxBitmap(typeof(TabControl))]
public class CustomTabControl : TabControl
{
#region "InitAndTerm"
  public CustomTabControl() : base()
  {
    // UserPaint routes all tab drawing through OnPaint. Double buffering and AllPaintingInWmPaint
    // keep the repaint on every mouse move from flickering.
    this.SetStyle(ControlStyles.UserPaint, true);
    // Field initializers run before the constructor body, so m_tabHeight is already 20 here and
    // fixes the tab strip height.
    ItemSize = new Size(0, m_tabHeight);
    this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
    this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
    this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
    this.ResizeRedraw = true;
    // Every slot starts enabled. Pages at index 20 and above have no slot, and Selecting and
    // OnPaint treat them as enabled.
    for (int i = 0; i < m_pageEnables.Length; i++) {
      m_pageEnables[i] = true;
    }
    this.Selecting += this.CustomTabControl_Selecting;
  }

  #endregion

#region "Public interface"

  private int m_tabHeight = 20;

  /// <summary>
  /// Indices outside 0..19 are ignored. A valid change repaints at once so the tab's text color
  /// updates.
  /// </summary>
  public void SetPageEnable(int pageInx, bool enable)
  {
    if (pageInx < 0 || pageInx >= m_pageEnables.Length) {
      return;
    }
    m_pageEnables[pageInx] = enable;
    this.Refresh();
  }

  /// <summary>
  /// Returns false for indices outside 0..19, even though those pages are selectable.
  /// </summary>
  public bool GetPageEnable(int pageInx)
  {
    if (pageInx < 0 || pageInx >= m_pageEnables.Length) {
      return false;
    }
    return m_pageEnables[pageInx];
  }

  private void CustomTabControl_Selecting(object sender, TabControlCancelEventArgs e)
  {
    // Cancelling keeps the current tab when a disabled page is picked. The length check comes
    // first so an index above 19 does not throw.
    if (e.TabPageIndex < m_pageEnables.Length && !m_pageEnables[e.TabPageIndex]) {
      e.Cancel = true;
    }
  }

  protected override void OnPaintBackground(PaintEventArgs pevent)
    {
        // Paints the parent's background and content into this control's area, so the region
        // around the tabs shows whatever lies behind it.
        this.InvokePaintBackground(this.Parent, pevent);
        this.InvokePaint(this.Parent, pevent);
    }

  #endregion

  #region "Write on tabs"

  protected override void OnSelectedIndexChanged(EventArgs e)
  {
      base.OnSelectedIndexChanged(e);
      // Re-assigning the same value re-runs the setter. The setter compares the current collapse
      // state with ShouldBeCollapsed for the newly selected tab, and collapses or expands if they
      // differ.
      CollapseTabIndex = CollapseTabIndex;     // trigger collapse, if needed
  }

  protected override void OnMouseMove(MouseEventArgs e)
  {
     base.OnMouseMove(e);
     // Repaints on every move so the hover highlight follows the pointer.
     Invalidate();
  }

  protected override void OnSizeChanged(EventArgs e)
  {
        base.OnSizeChanged(e);
        // Records only resizes that come from outside. The collapse setter raises m_settingHeight
        // around its own changes, and a collapsed height is not the nominal one.
        if (!m_settingHeight & !m_collapsed) {
          m_height = this.Size.Height;
        }
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    // With no selected page, for example with no pages at all, no tabs are drawn.
    if (SelectedTab == null) {
      return;
    }
    // Border pens:
    Pen whitePen = new Pen(Color.White);
    Pen grayPen = new Pen(Color.FromArgb(130, 130, 130));
    Pen darkGrayPen = new Pen(Color.FromArgb(110, 110, 110));
    // Draw white rectangle around tab area:
    Rectangle r = SelectedTab.Bounds;
    // A 1 px white outline just outside the selected page's bounds.
    Rectangle rt = new Rectangle(r.Left - 1, r.Top - 1, r.Width + 1, r.Height + 1);
    e.Graphics.DrawRectangle(whitePen, rt);

    // Draw tabs:
    for (int i = 0; i < TabCount; i++) {
      // Each path has five points: bottom-left, left edge below the 5 px corner cut, top after the
      // cut, top-right, bottom-right. The j loop below draws the edges after the first. The
      // diagonal and top (j = 1, 2) are white. The right edge (j = 3) is gray with a dark gray
      // shadow 1 px to its right. The bottom edge (j = 4) is dark gray on the selected tab and
      // white on the others.
      GraphicsPath gp = GetPath(i);
      PointF[] pts = gp.PathPoints;
      Color backClr = Clr.TabBgClr;

      // Hilite backClr when mouse hovers:
      var cursPt = this.PointToClient(System.Windows.Forms.Control.MousePosition);
      // Disabled tabs never get the hover background.
      if (i >= m_pageEnables.Length || m_pageEnables[i]) {
        if (GetTabRect(i).Contains(cursPt)) {
          backClr = Clr.TabHiliteBgClr;
        }
      }
      using (Brush b = new SolidBrush(backClr)) {
        e.Graphics.FillPath(b, gp);
      }

      // The left edge is gray, except on the first tab and the selected tab, where it is white.
      if (i != 0 && i != SelectedIndex) {
        e.Graphics.DrawLine(grayPen, pts[0], pts[1]);
      } else {
        e.Graphics.DrawLine(whitePen, pts[0], pts[1]);
      }
      for (int j = 1; j < gp.PointCount; j++) {
        if (i == SelectedIndex) {
          if (j < gp.PointCount - 2) {
            e.Graphics.DrawLine(whitePen, pts[j], pts[j + 1]);
          } else if (j == gp.PointCount - 2) {
            e.Graphics.DrawLine(grayPen, pts[j], pts[j + 1]);
            PointF offsetPoint1 = new PointF(pts[j].X + 1, pts[j].Y + 1);
            PointF offsetPoint2 = new PointF(pts[j + 1].X + 1, pts[j + 1].Y - 1);
            e.Graphics.DrawLine(darkGrayPen, offsetPoint1, offsetPoint2);
          } else {
            PointF offsetPoint2 = new PointF(pts[0].X + 1, pts[0].Y);
            e.Graphics.DrawLine(darkGrayPen, pts[j], offsetPoint2);
          }
        } else {
          if (j < gp.PointCount - 2) {
            e.Graphics.DrawLine(whitePen, pts[j], pts[j + 1]);
          } else if (j == gp.PointCount - 2) {
            e.Graphics.DrawLine(grayPen, pts[j], pts[j + 1]);
            PointF offsetPoint1 = new PointF(pts[j].X + 1, pts[j].Y + 1);
            PointF offsetPoint2 = new PointF(pts[j + 1].X + 1, pts[j + 1].Y - 1);
            e.Graphics.DrawLine(darkGrayPen, offsetPoint1, offsetPoint2);
          } else {
            e.Graphics.DrawLine(whitePen, pts[j], pts[0]);
          }
        }
      }
      Rectangle crect = GetTabRect(i);
      var text = TabPages[i].Text;
      StringFormat centeredText = new StringFormat();
      centeredText.Alignment = StringAlignment.Center;
      Rectangle r2 = crect;
      r2.Offset(0, 2);
      // The cast applies before the integer division. With a tab 20 px high and text measured at
      // 15.5 px, (int)4.5 = 4, / 2 = 2, so with the 2 px above the text drops 4 px.
      r2.Offset(0, (int)(crect.Height - e.Graphics.MeasureString(text, this.Font).Height) / 2);
      // backClr is reused as the text color: gray for a disabled tab, TabHiliteTextClr under the
      // mouse, TabTextClr otherwise.
      if (i < m_pageEnables.Length && m_pageEnables[i] == false) {
        backClr = Color.Gray;
      } else if (GetTabRect(i).Contains(cursPt)) {
        backClr = Clr.TabHiliteTextClr;
      } else {
        backClr = Clr.TabTextClr;
      }
      using (SolidBrush s = new SolidBrush(backClr)) {
        e.Graphics.DrawString(text, Font, s, r2, centeredText);
      }
      centeredText.Dispose();
      gp.Dispose();
    }
    darkGrayPen.Dispose();
    grayPen.Dispose();
    whitePen.Dispose();
  }

  private GraphicsPath GetPath(int index)
  {
    GraphicsPath path1 = new GraphicsPath();
    path1.Reset();
    // Size in pixels of the cut top-left corner.
    int sl = 5;
    Rectangle r = GetTabRect(index);
    r.Offset(1, 0);

    // The selected tab uses its rectangle shifted 1 px right. The other tabs are shifted a further
    // (1, 1) and deflated by 1. That moves their left edge 2 px inward and their top 2 px down,
    // leaving right and bottom unchanged, so the selected tab stands taller and wider.
    if (index == SelectedIndex) {
      Point[] points = {
        new Point(r.Left, r.Bottom + 1),
        new Point(r.Left, r.Top + sl),
        new Point(r.Left + sl, r.Top),
        new Point(r.Right, r.Top),
        new Point(r.Right, r.Bottom + 1)
      };
      path1.AddPolygon(points);
    } else {
      r.Offset(1, 1);
      r.Inflate(-1, -1);
      Point[] points = {
        new Point(r.Left, r.Bottom + 1),
        new Point(r.Left, r.Top + sl),
        new Point(r.Left + sl, r.Top),
        new Point(r.Right, r.Top),
        new Point(r.Right, r.Bottom + 1)
      };
      path1.AddPolygon(points);
    }
    return path1;
  }

#endregion


  #region "Events"

  public delegate void CollapseEventHandler(bool collapse);
  /// <summary>
  /// Raised by the CollapseTabIndex setter after each collapse or expand, with the new state.
  /// </summary>
  public event CollapseEventHandler collapseEvent;

  #endregion

#region "Privates"

  // Tab that cause collapse
  // -1 = no auto collapse.
  private int m_collapseTabIndex = -1;

  /// <summary>
  /// Fixed to 20 slots; SetPageEnable cannot extend it.
  /// </summary>
  private bool[] m_pageEnables = new bool[20];

  /// <summary>
  /// Written only by OnSizeChanged; expanding restores the control to this height.
  /// </summary>
  private int m_height;            // nominal tab control height
  private bool m_settingHeight;    // whether we are setting height
  private bool m_collapsed;        // whether control is collapsed or not.

  private bool ShouldBeCollapsed()
  {
      // -1 never collapses. For example, CollapseTabIndex 2 with SelectedIndex 2 gives true.
      return (m_collapseTabIndex >= 0 & m_collapseTabIndex == SelectedIndex);
  }
#endregion

  #region "Public accessors"
  public bool Collapsed
  {
      get { return m_collapsed; }
  }

  public int CollapseTabIndex
  {
      get{
        return m_collapseTabIndex;
      }
      set
      {
        m_collapseTabIndex = value;
        // Acts only when the state actually changes, so re-assigning while already in the right
        // state changes nothing and raises no event.
        if (m_collapsed != ShouldBeCollapsed()) {
          m_collapsed = !m_collapsed;
          // Keeps OnSizeChanged from storing the collapsed height as the nominal one.
          m_settingHeight = true;
          if (m_collapsed) {
            // Collapsed height is the strip height plus 6 px, 26 with the default. Moving Top
            // first and then setting Height keeps Bottom where it was, so the control shrinks and
            // grows toward its bottom edge.
            var collapsedHeight = m_tabHeight + 6;
            Top = Bottom - collapsedHeight;
            Height = collapsedHeight;
          } else {
            Top = Bottom - m_height;
            Height = m_height;
          }
          m_settingHeight = false;
          this.Refresh();
          if (collapseEvent != null) {
            collapseEvent(m_collapsed);
          }
        }
      }
  }
#endregion

}   // class CustomTabControl
}

#pragma warning restore 67
