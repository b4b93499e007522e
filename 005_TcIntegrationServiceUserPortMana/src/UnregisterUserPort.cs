namespace TcIntegrationServiceUserPortManager
{
    using System;
    using System.Windows.Forms;

    public delegate void UnregisterRequestedEventHandler(string sUser, string sPort, bool bHttps);

    /// <summary>
    /// Asks for one user's port and whether it is the HTTPS one, and hands the request to whoever
    /// handles OnUnregisterRequested.
    /// </summary>
    public partial class UnregisterUserPort : Form
    {
        public event UnregisterRequestedEventHandler OnUnregisterRequested;

        public UnregisterUserPort()
        {
            InitializeComponent();
        }

        private void btnUnregister_Click(object sender, EventArgs e)
        {
            if (OnUnregisterRequested != null)
            {
                OnUnregisterRequested(txtUserName.Text, txtPort.Text, chkHttps.Checked);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
