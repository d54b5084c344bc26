/*
 * Dialog that lets the user pick one entry from a list. The constructor applies the palette, fills
 * the combo box from items, preselects selectedIndex and stores it in m_value. OK copies the
 * current selection into m_value and sets m_changed. Cancel only closes, leaving m_value at the
 * initial index and m_changed false. Callers read the two public fields after the form closes.
 */
#pragma warning disable CA1416
namespace BelriTia {
  using System;
  using System.Windows.Forms;
  using System.Linq;

public class ComboFieldEntry : Form
{
  public int       m_value;               // returned value
  public bool      m_changed = false;

  private System.ComponentModel.IContainer components = null;
  private Label FieldLabel;
  private Label CaptionLabel;
  private Button OKButton;
  private Button CancelButton;
  private ComboBox FieldValue;

  public ComboFieldEntry(string title, string caption, string fieldLabel, object[] items, int selectedIndex)
  {
    InitializeComponent();
     StartPosition = FormStartPosition.CenterParent;
     ColorMgr.UpdateColors(this);

    // Put items in list:
     FieldValue.Items.Clear();
     for (int i = 0; i < items.Count(); i++) {
        FieldValue.Items.Add(items[i]);
     }
     // selectedIndex must be -1 or a valid index into items, otherwise ComboBox throws
     // ArgumentOutOfRangeException.
     FieldValue.SelectedIndex = selectedIndex;
     // Set labels:
     Text = title;
     CaptionLabel.Text = caption;
     FieldLabel.Text = fieldLabel;
     m_value = selectedIndex;
  }

  private void OKButton_Click(object sender, EventArgs e)
  {
    // This is -1 when nothing is selected, so callers may get -1 even though m_changed is true.
    m_value = FieldValue.SelectedIndex;
    m_changed = true;
    Close();
  }

  private void CancelButton_Click(object sender, EventArgs e)
  {
    Close();
  }

  private void ComboFieldEntry_Shown(object sender, EventArgs e)
  {
    // Focus is set on Shown, once the form is visible, so keyboard selection works straight away.
    FieldValue.Focus();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null) {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    FieldLabel = new Label();
    CaptionLabel = new Label();
    OKButton = new Button();
    CancelButton = new Button();
    FieldValue = new ComboBox();
    SuspendLayout();
    //
    // FieldLabel
    //
    FieldLabel.Location = new System.Drawing.Point(9, 44);
    FieldLabel.Margin = new Padding(2, 0, 2, 0);
    FieldLabel.Name = "FieldLabel";
    FieldLabel.Size = new System.Drawing.Size(75, 19);
    FieldLabel.TabIndex = 0;
    FieldLabel.Text = "Field Label";
    FieldLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
    //
    // CaptionLabel
    //
    CaptionLabel.AutoSize = true;
    CaptionLabel.Location = new System.Drawing.Point(22, 17);
    CaptionLabel.Margin = new Padding(2, 0, 2, 0);
    CaptionLabel.Name = "CaptionLabel";
    CaptionLabel.Size = new System.Drawing.Size(69, 13);
    CaptionLabel.TabIndex = 2;
    CaptionLabel.Text = "CaptionLabel";
    //
    // OKButton
    //
    OKButton.Location = new System.Drawing.Point(69, 75);
    OKButton.Margin = new Padding(2);
    OKButton.Name = "OKButton";
    OKButton.Size = new System.Drawing.Size(51, 29);
    OKButton.TabIndex = 3;
    OKButton.Text = "OK";
    OKButton.UseVisualStyleBackColor = true;
    OKButton.Click += new EventHandler(OKButton_Click);
    //
    // CancelButton
    //
    CancelButton.Location = new System.Drawing.Point(134, 75);
    CancelButton.Margin = new Padding(2);
    CancelButton.Name = "CancelButton";
    CancelButton.Size = new System.Drawing.Size(51, 29);
    CancelButton.TabIndex = 4;
    CancelButton.Text = "Cancel";
    CancelButton.UseVisualStyleBackColor = true;
    CancelButton.Click += new EventHandler(CancelButton_Click);
    //
    // FieldValue
    //
    FieldValue.FormattingEnabled = true;
    FieldValue.Location = new System.Drawing.Point(89, 42);
    FieldValue.Name = "FieldValue";
    FieldValue.Size = new System.Drawing.Size(152, 21);
    FieldValue.TabIndex = 5;
    //
    // ComboFieldEntry
    //
    AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    AutoScaleMode = AutoScaleMode.None;
    ClientSize = new System.Drawing.Size(269, 115);
    Controls.Add(FieldValue);
    Controls.Add(CancelButton);
    Controls.Add(OKButton);
    Controls.Add(CaptionLabel);
    Controls.Add(FieldLabel);
    Margin = new Padding(2);
    Name = "ComboFieldEntry";
    ShowIcon = false;
    ShowInTaskbar = false;
    Text = "TextFieldEntry";
    Shown += new EventHandler(ComboFieldEntry_Shown);
    ResumeLayout(false);
    PerformLayout();
  }
}
}


#pragma warning restore CA1416
