/*
 * Menu and tool-strip renderer that paints backgrounds, separators, submenu arrows and item text
 * in Clr palette colors instead of the professional renderer's defaults. Shapes are placed with
 * fixed pixel offsets from each item's ContentRectangle. Item text that begins with "RGB(r,g,b)"
 * is drawn without that prefix, in the given color, so individual menu entries can carry their own
 * color.
 */
namespace BelriTia {
  using System;
  using System.Dynamic;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Drawing.Drawing2D;

internal class CustomProfessionalRenderer : ToolStripProfessionalRenderer
{
  /// <summary>
  /// Widths of the extra top and bottom border lines; zero or a negative value skips that line.
  /// </summary>
  public float bottomEdgeHiliteWidth = 1;
  public float topEdgeHiliteWidth = 1;

  protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
    {
        Rectangle xarea;
        base.OnRenderToolStripBorder(e);
        // Only Width and Height are used, and the lines start at x = 0, so they are drawn in the
        // strip's own coordinates.
        xarea = e.ToolStrip.Bounds;

        using (Pen p = new Pen(Clr.ToolStripBorderClr)) {
          if (topEdgeHiliteWidth > 0) {
            p.Width = topEdgeHiliteWidth;
            e.Graphics.DrawLine(p, new Point(0,0), new Point(xarea.Width,0));
          }
          if (bottomEdgeHiliteWidth > 0) {
            p.Width = bottomEdgeHiliteWidth;
            e.Graphics.DrawLine(p, new Point(0,xarea.Height), new Point(xarea.Width,xarea.Height));
          }
        }

    }


  protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
  {
    GraphicsPath p = new GraphicsPath();
    Rectangle rect = e.Item.ContentRectangle;

    // A right-pointing triangle 7 px wide: the tip sits at mid-height 7 px from the right edge,
    // and the base is 14 px from the right, inset 6 px from the top and bottom.
    Point[] points = {
        new Point(rect.Right - 7, (rect.Top+rect.Bottom)/2),
        new Point(rect.Right - 14, rect.Bottom-6),
        new Point(rect.Right - 14, rect.Top+6),
    };
    p.AddPolygon(points);
    using (Brush b = new SolidBrush(Color.White)) {
      e.Graphics.FillPath(b, p);
    }
    p.Dispose();
   }


  protected override void OnRenderToolStripStatusLabelBackground(ToolStripItemRenderEventArgs e)
  {
    base.OnRenderToolStripStatusLabelBackground(e);
  }

  protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
  {
      Rectangle rect;
      int separatorHMargin = 10;
      Color bgClr = Clr.MenuItemBgClr;

      rect = e.Item.ContentRectangle;
      // Shifting up-left by 1 and inflating by (2, 3) widens the fill by 2 px on each side and
      // heightens it by 3 px above and below. This covers the item's padding with the menu item
      // background.
      rect.Offset(-1, -1);
      rect.Inflate(2, 3);
      using (Brush b = new SolidBrush(bgClr)) {
        e.Graphics.FillRectangle(b, rect);
      }
      using (Pen p = new Pen(Clr.ToolStripSeparatorClr)) {
        p.Width = 2;
        // A 2 px line at y = 1, inset separatorHMargin from both ends of the inflated rectangle's
        // width.
        e.Graphics.DrawLine(p, new Point(separatorHMargin, 1), new Point(rect.Width-separatorHMargin+1, 1));
      }
  }

  protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
  {
      Rectangle rect = e.Item.ContentRectangle;
      // Offset -1 followed by Inflate 2 vertically extends the fill 3 px above and 1 px below the
      // content rectangle.
      rect.Offset(0, -1);
      rect.Inflate(0, 2);
      if (e.Item.Selected) {
        using (Brush b = new SolidBrush(Clr.MenuItemHiliteBgClr)) {
          e.Graphics.FillRectangle(b, rect);
        }
      }
      else
      {
        using (Brush b = new SolidBrush(Clr.MenuItemBgClr)) {
          e.Graphics.FillRectangle(b, rect);
        }
      }
  }



  protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e) {
    // Any exception here, such as FromArgb rejecting a channel above 255 or a null Text, is
    // swallowed before base.OnRenderItemText runs, so that item's text is not drawn.
    try {
      e.TextColor = Clr.MenuItemFgClr;

      // Example: "RGB(255, 0, 0) Stop" splits into "RGB", "255", "0", "0", "Stop". values becomes
      // 255, 0, 0, and " Stop" (everything after the first ')') is drawn in red. Length > 4
      // requires at least one character after "RGB(".
      if (e.Text.Length > 4 && e.Text.Substring(0,4) == "RGB(") {
        char[] splitters = {' ', '(', ')', ','};
        string[] split = e.Text.Split(splitters, StringSplitOptions.RemoveEmptyEntries);
        if (split.Length >= 4) {
          int i;
          int[] values = new int [3];
          // split[0] is "RGB", so the channels are read from indices 1 to 3. If any one fails
          // Util.ParseInt, the loop breaks with i below 4, and the text is drawn unchanged in
          // MenuItemFgClr.
          for (i = 1; i < 4; i++) {
            if (!Util.ParseInt(split[i], ref values[i-1])) {
              break;
            }
          }
          if (i == 4) {
            int endIdx = e.Text.IndexOf(')') + 1;
            e.Text = e.Text.Substring(endIdx);
            e.TextColor = Color.FromArgb(values[0], values[1], values[2]);
          }
        }
      }
      base.OnRenderItemText(e);
    }
    catch
    { }
  }




  protected override void OnRenderLabelBackground(ToolStripItemRenderEventArgs e)
  {
    base.OnRenderLabelBackground(e);
  }

  protected override void OnRenderToolStripPanelBackground(ToolStripPanelRenderEventArgs e)
  {
    base.OnRenderToolStripPanelBackground(e);
  }
}   // class CustomProfessionalRenderer
}
