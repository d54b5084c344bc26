namespace BelriTia
{
    partial class TextFieldEntry
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.FieldLabel = new System.Windows.Forms.Label();
            this.FieldValue = new BelriTia.MyTextBox();
            this.CaptionLabel = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // FieldLabel
            // 
            this.FieldLabel.Location = new System.Drawing.Point(9, 44);
            this.FieldLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.FieldLabel.Name = "FieldLabel";
            this.FieldLabel.Size = new System.Drawing.Size(75, 19);
            this.FieldLabel.TabIndex = 0;
            this.FieldLabel.Text = "Field Label";
            this.FieldLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // FieldValue
            // 
            this.FieldValue.Location = new System.Drawing.Point(88, 45);
            this.FieldValue.Margin = new System.Windows.Forms.Padding(2);
            this.FieldValue.Name = "FieldValue";
            this.FieldValue.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.FieldValue.Size = new System.Drawing.Size(115, 20);
            this.FieldValue.TabIndex = 1;
            this.FieldValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FieldValue_KeyDown);
            // 
            // CaptionLabel
            // 
            this.CaptionLabel.AutoSize = true;
            this.CaptionLabel.Location = new System.Drawing.Point(22, 17);
            this.CaptionLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.CaptionLabel.Name = "CaptionLabel";
            this.CaptionLabel.Size = new System.Drawing.Size(69, 13);
            this.CaptionLabel.TabIndex = 2;
            this.CaptionLabel.Text = "CaptionLabel";
            // 
            // OKButton
            // 
            this.OKButton.Location = new System.Drawing.Point(65, 79);
            this.OKButton.Margin = new System.Windows.Forms.Padding(2);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(59, 40);
            this.OKButton.TabIndex = 3;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.Location = new System.Drawing.Point(137, 79);
            this.CancelButton.Margin = new System.Windows.Forms.Padding(2);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(59, 40);
            this.CancelButton.TabIndex = 4;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // TextFieldEntry
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(237, 132);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.CaptionLabel);
            this.Controls.Add(this.FieldValue);
            this.Controls.Add(this.FieldLabel);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "TextFieldEntry";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "TextFieldEntry";
            this.Shown += new System.EventHandler(this.TextFieldEntry_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label FieldLabel;
        private MyTextBox FieldValue;
        private System.Windows.Forms.Label CaptionLabel;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button CancelButton;
    }
}
