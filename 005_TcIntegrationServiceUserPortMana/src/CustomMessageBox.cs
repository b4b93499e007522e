namespace TcIntegrationServiceUserPortManager
{
    using System.Drawing;
    using System.Windows.Forms;

    public partial class CustomMessageBox : Form
    {
        public CustomMessageBox()
        {
            InitializeComponent();

            this.lblMessage.AutoSize = true;
            // The 300-pixel width cap makes the auto-sized label wrap long messages, and a height
            // of 0 leaves the height unbounded. Mono's auto-sized label does not wrap, so ShowDialog
            // sizes it to the message wrapped within this cap.
            this.lblMessage.MaximumSize = new Size(300, 0);
            this.Load += new System.EventHandler(this.CustomMessageBox_Load);
        }

        public bool ShowDialog(string sCaption, string sMessage)
        {
            this.pbWarning.Image = SystemIcons.Warning.ToBitmap();
            this.lblMessage.Text = sMessage;
            this.lblMessage.AutoSize = false;
            this.lblMessage.Size = this.lblMessage.GetPreferredSize(this.lblMessage.MaximumSize);
            this.Text = sCaption;

            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Click += (sender, e) => { this.Close(); };
            this.AcceptButton = this.btnOk;

            this.DialogResult = base.ShowDialog();

            // The tick state is returned however the dialog was closed.
            return this.chkDontShowAgain.Checked;
        }

        private void CustomMessageBox_Load(object sender, System.EventArgs e)
        {
            // This runs on Load, before the form is shown, so the dialog's top-left corner opens
            // at the mouse pointer.
            SetDesktopLocation(Cursor.Position.X, Cursor.Position.Y);
        }
    }
}
