/*
 * Holds the application's palette as mutable static Color fields: base colors, Default* reference
 * values, and the live form, menu, tool-strip, tab and grid colors that ColorMgr and the custom
 * renderers read each time they paint. Some fields are initialized from other fields. Color is a
 * value type, so those fields hold a copy of the source's value at type initialization and do not
 * track later changes. UpdateDependencies re-copies them after their sources are changed. Two
 * helpers scale a color's channels and compute a rough brightness.
 */
namespace BelriTia {
  using System.Drawing;
  using System.Windows.Forms;

  public class Clr {

    /// <summary>
    /// Re-derives the grid header and child background colors from FormFgClr, TabBgClr and
    /// FormBgClr. Call it after changing any of those, otherwise the derived fields keep the old
    /// copies.
    /// </summary>
    public static void UpdateDependencies() {
      GridHdrFgClr = FormFgClr;
      GridHdrBgClr = TabBgClr;
      ChildBgClr = FormBgClr;
    }

    // Color utilities:
    public static Color ScaleClr(Color clr, double scale) {
      // Multiplies each RGB channel and truncates toward zero, and the three-argument FromArgb
      // makes the result opaque. For example, (200, 100, 50) scaled by 0.5 gives (100, 50, 25).
      // The scale must keep every channel within 0..255, or FromArgb throws; 200 * 1.5 = 300 would
      // throw.
      return Color.FromArgb((int)(clr.R * scale), (int)(clr.G * scale), (int)(clr.B * scale));
    }

    /// <summary>
    /// Unweighted mean of R, G and B, mapped to 0..1. White gives 1.0, black 0.0 and pure red (255,
    /// 0, 0) gives 1/3. The 3.0 literal forces floating-point division of the integer channel sum.
    /// </summary>
    public static double Y(Color clr) {
      return ((clr.R + clr.G + clr.B) / (3.0 * 255.0));
    }

    // Base colors:
    public static Color LightText = Color.FromArgb(255, 255, 240);
    public static Color PaleYellow = Color.FromArgb(255, 255, 200);
    public static Color LightBlueGreen = Color.FromArgb(120, 160, 180);
    public static Color LightBlue = Color.FromArgb(130, 160, 170);
    public static Color BlueGreen = Color.FromArgb(70, 110, 130);
    public static Color DarkBlueGreen = Color.FromArgb(50, 80, 100);
    public static Color DullRed = Color.FromArgb(179, 64, 84);
    public static Color LightGreenBlue = Color.FromArgb(120, 150, 140);
    public static Color LightGreenBlue2 = Color.FromArgb(120, 140, 130);

    /// <summary>
    /// Nothing in this class copies the Default* values into the live fields below, and the live
    /// values can differ. FormBgClr starts as its own RGB rather than LightGreenBlue, and TabBgClr
    /// is BlueGreen while DefaultTabBgClr is DarkBlueGreen.
    /// </summary>
    public static Color DefaultFormBgClr = LightGreenBlue;
    public static Color DefaultFormFgClr = LightText;
    public static Color DefaultButtonBgClr = LightGreenBlue2;
    public static Color DefaultButtonFgClr = LightText;

    public static Color DefaultMenuBgClr = BlueGreen;
    public static Color DefaultMenuItemBgClr = DarkBlueGreen;
    public static Color DefaultMenuItemFgClr = LightText;
    public static Color DefaultMenuItemHiliteBgClr = DullRed;
    public static Color DefaultMenuItemHiliteFgClr = LightText;

    public static Color DefaultTabTextClr = LightText;
    public static Color DefaultTabBgClr = DarkBlueGreen;
    public static Color DefaultTabHiliteBgClr = DullRed;
    public static Color DefaultTabHiliteTextClr = LightText;

    // Form colors:
    public static Color FormBgClr = Color.FromArgb(107, 156, 122);
    public static Color FormFgClr = LightText;
    public static Color ButtonBgClr = LightGreenBlue2;
    public static Color ButtonFgClr = LightText;
    public static Color ListBoxFgClr = Color.Black;
    public static Color ListBoxBgClr = Color.White;

    // Menu colors:
    public static Color MenuBgClr = BlueGreen;
    public static Color MenuItemBgClr = DarkBlueGreen;
    public static Color MenuItemFgClr = LightText;
    public static Color MenuItemHiliteBgClr = DullRed;
    public static Color MenuItemHiliteFgClr = LightText;

    // ToolStrip:
    public static Color ToolStripBorderClr = Color.FromArgb(165, 165, 165);
    public static Color ToolStripSeparatorClr = Color.FromArgb(160, 170, 170);

    // TabControl colors:
    public static Color TabTextClr = MenuItemFgClr;
    public static Color TabBgClr = BlueGreen;
    public static Color TabHiliteBgClr = DullRed;
    public static Color TabHiliteTextClr = LightText;

    // Grid colors:
    public static Color GridBg1Clr = Color.White;
    public static Color GridBg2Clr = Color.FromArgb(220, 220, 220);
    public static Color GridFgClr = Color.FromArgb(17, 66, 32);
    public static Color GridTriggerBgClr = Color.FromArgb(150, 10, 120);
    public static Color GridTriggerFgClr = Color.White;
    public static Color GridCursor1BgClr = Color.FromArgb(100, 100, 255);
    public static Color GridCursor1FgClr = Color.White;
    public static Color GridCursor2BgClr = Color.FromArgb(50, 150, 50);
    public static Color GridCursor2FgClr = Color.White;
    public static Color GridHiliteClr = Color.FromArgb(240, 250, 150);
    public static Color GridSelectClr = Color.FromArgb(190, 210, 240);
    public static Color CursorPanelBgClr = Color.FromArgb(210, 230, 220);
    public static Color CursorPanelFgClr = Color.FromArgb(70, 70, 70);
    /// <summary>
    /// Static initializers run in textual order, so TabBgClr and FormFgClr already hold their
    /// values here. These three stay copies until UpdateDependencies runs.
    /// </summary>
    public static Color GridHdrBgClr = TabBgClr;
    public static Color GridHdrFgClr = FormFgClr;
    public static Color ChildBgClr = FormBgClr;

  }  // class Clr

} // namespace
