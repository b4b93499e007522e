namespace TcIntegrationServiceUserPortManager
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    partial class UnregisterUserPort
    {
        private IContainer components = null;
        private Label lblUserName;
        private TextBox txtUserName;
        private Label lblPort;
        private TextBox txtPort;
        private CheckBox chkHttps;
        private Button btnUnregister;
        private Button btnClose;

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
            this.lblUserName = new Label();
            this.txtUserName = new TextBox();
            this.lblPort = new Label();
            this.txtPort = new TextBox();
            this.chkHttps = new CheckBox();
            this.btnUnregister = new Button();
            this.btnClose = new Button();
            base.SuspendLayout();
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new Point(12, 15);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Text = "User Name:";
            this.txtUserName.Location = new Point(90, 12);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new Size(180, 20);
            this.txtUserName.TabIndex = 0;
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new Point(12, 41);
            this.lblPort.Name = "lblPort";
            this.lblPort.Text = "Port:";
            this.txtPort.Location = new Point(90, 38);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new Size(80, 20);
            this.txtPort.TabIndex = 1;
            this.chkHttps.AutoSize = true;
            this.chkHttps.Location = new Point(90, 64);
            this.chkHttps.Name = "chkHttps";
            this.chkHttps.TabIndex = 2;
            this.chkHttps.Text = "HTTPS";
            this.chkHttps.UseVisualStyleBackColor = true;
            this.btnUnregister.Location = new Point(114, 92);
            this.btnUnregister.Name = "btnUnregister";
            this.btnUnregister.Size = new Size(75, 23);
            this.btnUnregister.TabIndex = 3;
            this.btnUnregister.Text = "Unregister";
            this.btnUnregister.UseVisualStyleBackColor = true;
            this.btnUnregister.Click += new System.EventHandler(this.btnUnregister_Click);
            this.btnClose.Location = new Point(195, 92);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            base.AcceptButton = this.btnUnregister;
            base.CancelButton = this.btnClose;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(284, 127);
            base.Controls.Add(this.lblUserName);
            base.Controls.Add(this.txtUserName);
            base.Controls.Add(this.lblPort);
            base.Controls.Add(this.txtPort);
            base.Controls.Add(this.chkHttps);
            base.Controls.Add(this.btnUnregister);
            base.Controls.Add(this.btnClose);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "UnregisterUserPort";
            this.Text = "Unregister User Port";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
