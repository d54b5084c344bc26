// Stand-in for MessageBoxExLib, the styled message box library that BelriTia.MsgBox draws its
// boxes with and that no package registry serves. It holds only the members MsgBox calls: a
// plain modal Windows Forms box with a caption, an icon, the text and the buttons in the order
// added, in their own colours; Show returns the Value of the button pressed.
namespace Utils.MessageBoxExLib {
  using System.Collections.Generic;
  using System.Drawing;
  using System.Windows.Forms;

  public enum MessageBoxExIcon { Information, Warning, Error, Question }

  public class MessageBoxExButton {
    public string Text { get; set; }
    public string Value { get; set; }
    public Color BackColor { get; set; }
    public Color ForeColor { get; set; }
    public bool IsCancelButton { get; set; }
  }

  public static class MessageBoxExManager {
    /// <summary>
    /// Returns a new box; the name is not kept.
    /// </summary>
    public static MessageBoxEx CreateMessageBox(string name) {
      return new MessageBoxEx();
    }
  }

  public class MessageBoxEx {
    private List<MessageBoxExButton> m_buttons = new List<MessageBoxExButton>();

    public string Caption { get; set; }
    public string Text { get; set; }
    public MessageBoxExIcon Icon { get; set; }
    public Color BackColor { get; set; } = SystemColors.Control;
    public Color ForeColor { get; set; } = SystemColors.ControlText;
    public Font Font { get; set; }

    public void AddButton(MessageBoxExButton button) {
      m_buttons.Add(button);
    }

    /// <summary>
    /// Shows the box modally. Enter presses the first button; Escape or closing the box gives the
    /// Value of the last button marked IsCancelButton, or null when none is.
    /// </summary>
    public string Show() {
      string result = null;
      foreach (MessageBoxExButton b in m_buttons)
        if (b.IsCancelButton)
          result = b.Value;
      using (Form form = new Form()) {
        form.Text = Caption;
        form.BackColor = BackColor;
        form.ForeColor = ForeColor;
        if (Font != null)
          form.Font = Font;
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.StartPosition = FormStartPosition.CenterScreen;
        form.MinimizeBox = false;
        form.MaximizeBox = false;
        form.ShowInTaskbar = false;
        form.AutoSize = true;
        form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        form.KeyPreview = true;
        form.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) form.Close(); };

        FlowLayoutPanel rows = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, Padding = new Padding(10) };
        FlowLayoutPanel message = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
        message.Controls.Add(new PictureBox { Image = GetIcon().ToBitmap(), Size = new Size(32, 32) });
        message.Controls.Add(new Label { Text = Text, AutoSize = true, MaximumSize = new Size(600, 0) });
        FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
        foreach (MessageBoxExButton b in m_buttons) {
          MessageBoxExButton pressed = b;
          Button btn = new Button { Text = b.Text, BackColor = b.BackColor, ForeColor = b.ForeColor, AutoSize = true };
          btn.Click += (s, e) => { result = pressed.Value; form.Close(); };
          buttons.Controls.Add(btn);
          if (form.AcceptButton == null)
            form.AcceptButton = btn;
        }
        rows.Controls.Add(message);
        rows.Controls.Add(buttons);
        form.Controls.Add(rows);
        if (form.AcceptButton != null)
          form.ActiveControl = (Control)form.AcceptButton;
        form.ShowDialog();
      }
      return result;
    }

    private Icon GetIcon() {
      switch (Icon) {
        case MessageBoxExIcon.Warning: return SystemIcons.Warning;
        case MessageBoxExIcon.Error: return SystemIcons.Error;
        case MessageBoxExIcon.Question: return SystemIcons.Question;
        default: return SystemIcons.Information;
      }
    }
  }
}
