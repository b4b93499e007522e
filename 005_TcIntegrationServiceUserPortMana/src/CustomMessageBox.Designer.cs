namespace TcIntegrationServiceUserPortManager
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    partial class CustomMessageBox
    {
        private IContainer components;
        private Button btnOk;
        private CheckBox chkDontShowAgain;
        private Label lblMessage;
        private PictureBox pbWarning;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CustomMessageBox));
            this.btnOk = new Button();
            this.chkDontShowAgain = new CheckBox();
            this.lblMessage = new Label();
            this.pbWarning = new PictureBox();
            ((ISupportInitialize)this.pbWarning).BeginInit();
            base.SuspendLayout();
            this.btnOk.Location = new Point(0x123, 0x6c);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(0x4b, 0x16);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.chkDontShowAgain.AutoSize = true;
            this.chkDontShowAgain.Location = new Point(12, 0x71);
            this.chkDontShowAgain.Name = "chkDontShowAgain";
            this.chkDontShowAgain.Size = new Size(0x82, 0x11);
            this.chkDontShowAgain.TabIndex = 1;
            this.chkDontShowAgain.Text = "Don't show this again.";
            this.chkDontShowAgain.UseVisualStyleBackColor = true;
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new Point(0x3e, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(0x23, 13);
            this.lblMessage.TabIndex = 2;
            this.lblMessage.Text = "label1";
            this.pbWarning.Location = new Point(12, 9);
            this.pbWarning.Name = "pbWarning";
            this.pbWarning.Size = new Size(0x2c, 0x26);
            this.pbWarning.TabIndex = 3;
            this.pbWarning.TabStop = false;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x17a, 0x8b);
            base.Controls.Add(this.pbWarning);
            base.Controls.Add(this.lblMessage);
            base.Controls.Add(this.chkDontShowAgain);
            base.Controls.Add(this.btnOk);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Name = "CustomMessageBox";
            this.Text = "CustomMessageBox";
            ((ISupportInitialize)this.pbWarning).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
