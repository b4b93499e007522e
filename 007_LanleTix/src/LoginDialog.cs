/*
 * A fixed-size, topmost modal dialog that collects a customer profile id, user name, password and
 * a save-credentials choice. The constructor lays out labelled rows at fixed pixel positions and
 * wires OK and Cancel as the accept and cancel buttons, so Enter and Escape close the dialog with
 * those results. Callers set the properties before showing it and read them back afterwards. Every
 * text setter turns null into an empty string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanleTix
{
    /// <summary>
    /// Asks for the credentials the hub wants before it accepts this integration service: the
    /// customer profile, user name and password, and whether to save them for later starts.
    /// TcIntegrationService fills it, shows it modally and reads it back when the result is OK.
    /// </summary>
    public class LoginDialog : Form
    {
        private readonly TextBox _custProfileId = new TextBox();
        private readonly TextBox _userName = new TextBox();
        private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true };
        private readonly CheckBox _saveCredentials = new CheckBox { Text = "Save credentials", AutoSize = true };
        private readonly Label _domain = new Label { AutoSize = true };
        private string _sDomain = string.Empty;

        public string CustProfileId
        {
            // Read trimmed, so spaces around the typed text never reach the caller; Password below
            // is returned exactly as typed.
            get { return _custProfileId.Text.Trim(); }
            set { _custProfileId.Text = value ?? string.Empty; }
        }

        /// <summary>The host of the service asking; shown in the title.</summary>
        public string Domain
        {
            get { return _sDomain; }
            // Domain keeps the raw value, while the label and the window title each get it with
            // their own prefix.
            set
            {
                _sDomain = value ?? string.Empty;
                _domain.Text = "Sign in to " + _sDomain;
                Text = "Integration Service Login - " + _sDomain;
            }
        }

        public string UserName
        {
            get { return _userName.Text.Trim(); }
            set { _userName.Text = value ?? string.Empty; }
        }

        public string Password
        {
            get { return _password.Text; }
            set { _password.Text = value ?? string.Empty; }
        }

        public bool SaveCredentials
        {
            get { return _saveCredentials.Checked; }
            set { _saveCredentials.Checked = value; }
        }

        public LoginDialog()
        {
            Text = "Integration Service Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = true;
            TopMost = true;
            ClientSize = new Size(340, 200);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(172, 162), Size = new Size(75, 25) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(253, 162), Size = new Size(75, 25) };
            // Each button's DialogResult closes the modal dialog with that result, so neither
            // button needs a click handler.
            AcceptButton = ok;
            CancelButton = cancel;

            _domain.Location = new Point(12, 12);
            AddRow("Customer profile ID", _custProfileId, 40);
            AddRow("User name", _userName, 70);
            AddRow("Password", _password, 100);
            _saveCredentials.Location = new Point(130, 130);

            Controls.AddRange(new Control[] { _domain, _saveCredentials, ok, cancel });
        }

        /// <summary>
        /// Captions sit at x = 12 and boxes at x = 130, 198 pixels wide; a caption is 3 pixels
        /// below its box, e.g. the user name box is at y = 70 and its caption at y = 73.
        /// </summary>
        private void AddRow(string caption, TextBox box, int top)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            box.Location = new Point(130, top);
            box.Width = 198;
            Controls.Add(box);
        }
    }
}
