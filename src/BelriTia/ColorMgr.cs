/*
 * Pushes the current Clr palette onto a control tree. It sets the MsgBox colors, then the parent's
 * colors, then walks the list from Util.BuildControlList and colors each control by its type.
 * Colors are copied onto the controls, not bound, so run it again after changing Clr fields.
 */
namespace BelriTia {
  using System.Windows.Forms;
  using Utils.MessageBoxExLib;

  public static class ColorMgr {
    public static void UpdateColors(Control parentCtl) {
      MsgBox.m_backColor = Clr.FormBgClr;
      MsgBox.m_foreColor = Clr.FormFgClr;
      MsgBox.m_buttonBackColor = Clr.ButtonBgClr;
      MsgBox.m_buttonForeColor = Clr.ButtonFgClr;
      parentCtl.BackColor = Clr.FormBgClr;
      parentCtl.ForeColor = Clr.FormFgClr;
      // The type tests are separate ifs, not else-ifs, so a control matching more than one test
      // ends with the colors of the last match.
      foreach (Control ctl in Util.BuildControlList(parentCtl.Controls)) {
        if (ctl is Button) {
          ctl.BackColor = Clr.ButtonBgClr;
          ctl.ForeColor = Clr.ButtonFgClr;
        }
        if (ctl is StatusStrip) {
          ctl.ForeColor = Clr.MenuItemFgClr;
          ctl.BackColor = Clr.MenuBgClr;
        }
        if (ctl is MenuStrip) {
          ctl.ForeColor = Clr.MenuItemFgClr;
          ctl.BackColor = Clr.MenuBgClr;
        }
        if (ctl is ListBox) {
          ctl.BackColor = Clr.ListBoxBgClr;
          ctl.ForeColor = Clr.ListBoxFgClr;
        }
        if (ctl is Form || ctl is TabPage || ctl is Panel || ctl is GroupBox) {
          ctl.BackColor = Clr.FormBgClr;
          ctl.ForeColor = Clr.FormFgClr;
        }
        if (ctl is CustomTabControl) {
          ctl.BackColor = Clr.FormBgClr;
          ctl.ForeColor = Clr.FormFgClr;
          // Refresh repaints immediately so the owner-drawn tabs pick up the palette.
          ctl.Refresh();
        }
      }
    }
  }
}
