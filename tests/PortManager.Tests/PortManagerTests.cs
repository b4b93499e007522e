/*
 * Exercises PortManagerForm in a temporary folder holding a port file of three users and a text
 * file of URL reservations used by the netsh found under stubs/netsh. The constructor sets
 * HostedClientDataPath, NETSH_STUB_FILE and PATH so the form and its netsh calls work on that
 * folder. Run builds and shows the form on an STA thread, runs a test body there and rethrows its
 * failures on the test thread. Meanwhile a timer answers modal dialogs and records their text.
 * Bodies reach private handlers and menu fields by reflection. Assertions compare grid rows, the
 * saved file's attributes and the reservation URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using TcIntegrationServiceUserPortManager;
using Xunit;

// The form reads its folder from a process-wide environment variable: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PortManager.Tests
{
    /// <summary>
    /// Each test builds PortManagerForm on its own STA thread over a port file of three users and
    /// drives it through its handlers and grid cells. Modal message boxes are answered by a timer.
    /// </summary>
    public class PortManagerTests : IDisposable
    {
        /// <summary>
        /// Port file name the form works with inside HostedClientDataPath.
        /// </summary>
        private const string PORT_FILE = "DranonoIntegrationServiceUserPorts.xml";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "portmgr-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 'Title: text' of each modal dialog the timer answered, in order; tests check them with
        /// Single or Last.
        /// </summary>
        private readonly List<string> _dialogs = new List<string>();
        /// <summary>
        /// The answer the timer gives every modal dialog; Yes unless a test or Run changes it.
        /// </summary>
        private DialogResult _answer = DialogResult.Yes;
        /// <summary>
        /// Set on the form thread by Run; _grid is the form's dgUserPorts control.
        /// </summary>
        private PortManagerForm _form;
        private DataGridView _grid;

        public PortManagerTests()
        {
            Directory.CreateDirectory(_dir);
            // Three users: root and daemon in the high range and nobody on 29292; the flags are
            // IsSchedulerUser then StartOnLogin, the order the grid and SavedUsers show.
            File.WriteAllText(Path.Combine(_dir, PORT_FILE),
                "<UserInformation>\n" +
                "  <User UserName=\"root\" Port=\"50000\" IsSchedulerUser=\"False\" StartOnLogin=\"True\" />\n" +
                "  <User UserName=\"daemon\" Port=\"50002\" IsSchedulerUser=\"True\" StartOnLogin=\"False\" />\n" +
                "  <User UserName=\"nobody\" Port=\"29292\" IsSchedulerUser=\"False\" StartOnLogin=\"True\" />\n" +
                "</UserInformation>\n");
            // Reservations as the 006 service leaves them: http on the port, https on port + 1.
            File.WriteAllText(Path.Combine(_dir, "netsh-http.txt"),
                "urlacl\thttp://+:50000/\troot\nurlacl\thttps://+:50001/\troot\n" +
                "urlacl\thttp://+:50002/\tdaemon\nurlacl\thttps://+:50003/\tdaemon\n");
            // The form's data folder, and the reservation file the netsh script reads and changes.
            Environment.SetEnvironmentVariable("HostedClientDataPath", _dir);
            Environment.SetEnvironmentVariable("NETSH_STUB_FILE", Path.Combine(_dir, "netsh-http.txt"));
            // PortValidation runs "netsh": the stand-in in stubs/netsh.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder until stubs/netsh/netsh is found.
            while (!File.Exists(Path.Combine(root, "stubs", "netsh", "netsh")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var netsh = Path.Combine(root, "stubs", "netsh");
            // Prepends only when it is not already first, since every test's constructor runs in
            // the same process and PATH would otherwise grow with each.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(netsh))
                Environment.SetEnvironmentVariable("PATH", netsh + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public void Dispose()
        {
            // Removes the folder with the port and reservation files.
            Directory.Delete(_dir, true);
        }

        /// <summary>Runs the test body on an STA thread with the form shown.</summary>
        private void Run(Action body)
        {
            // Failures on the form thread are kept here and rethrown after Join, since an
            // exception on another thread would not fail the test.
            Exception error = null;
            var thread = new Thread(() =>
            {
                // Forms already answered, so a dialog that is still closing is not recorded or
                // answered again on a later tick.
                var seen = new HashSet<Form>();
                // A WinForms timer ticks on this thread's message loop, which keeps running inside
                // a modal dialog's own loop, so it can answer dialogs raised during handler calls.
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    // Modal forms include message boxes shown by the handlers; setting
                    // DialogResult closes each one.
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && seen.Add(f)).ToList())
                    {
                        // A dialog's private msgbox_text field supplies the message when present;
                        // other dialogs are described by joining their controls' texts.
                        var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        _dialogs.Add(f.Text + ": " + (text != null ? text.GetValue(f) : string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text))));
                        f.DialogResult = _answer;
                    }
                };
                timer.Start();
                try
                {
                    _form = new PortManagerForm();
                    // Found by name among the form's top-level controls.
                    _grid = (DataGridView)_form.Controls["dgUserPorts"];
                    _form.Show();
                    // Processes pending messages so the shown form and its grid finish loading
                    // before the body runs.
                    Application.DoEvents();
                    body();
                    // Any dialog raised from here on, including by Close, is answered No.
                    _answer = DialogResult.No;
                    _form.Close();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    timer.Stop();
                    // Disposed on the thread that created it.
                    _form?.Dispose();
                }
            });
            // WinForms forms and their dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A body stuck for 60 seconds fails the test instead of hanging the run.
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the form thread did not finish");
            if (error != null)
                throw new Exception("on the form thread: " + error.Message, error);
        }

        private object Call(string method, params object[] args)
        {
            try
            {
                // Finds a private instance method by name; two overloads with that name would make
                // GetMethod throw AmbiguousMatchException.
                return typeof(PortManagerForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the handler's own exception so the test reports it rather than the
                // reflection wrapper.
                throw e.InnerException;
            }
        }

        private void Click(string handler)
        {
            // Handlers take a sender and EventArgs; the form is passed as sender.
            Call(handler, _form, EventArgs.Empty);
        }

        private bool MenuEnabled(string item)
        {
            // Reads a private menu item field to see whether the form enabled it.
            return ((ToolStripMenuItem)typeof(PortManagerForm).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form)).Enabled;
        }

        /// <summary>Types into a cell and moves to another cell, as a user does.</summary>
        private void Edit(int row, string column, string text)
        {
            // Moving the current cell to another column ends the edit, which commits the text and
            // runs the form's cell handlers as a user leaving the cell would; Port edits move to
            // UserName, others to Port.
            _grid.CurrentCell = _grid.Rows[row].Cells[column];
            _grid.BeginEdit(true);
            _grid.EditingControl.Text = text;
            _grid.CurrentCell = _grid.Rows[row].Cells[column == "Port" ? "UserName" : "Port"];
        }

        private string[] Grid()
        {
            // Skips the blank new-row placeholder and joins each row's values with ':' in column
            // order, e.g. 'root:50000:False:True'.
            return _grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                .Select(r => string.Join(":", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToArray();
        }

        private string[] SavedUsers()
        {
            // Attribute values of each saved User in document order, in the same shape Grid()
            // gives.
            return XDocument.Load(Path.Combine(_dir, PORT_FILE)).Root.Elements("User")
                .Select(u => string.Join(":", u.Attributes().Select(a => a.Value))).ToArray();
        }

        private string[] Reservations()
        {
            // The second tab-separated field of each reservation line: the URL.
            return File.ReadAllLines(Path.Combine(_dir, "netsh-http.txt")).Select(l => l.Split('\t')[1]).ToArray();
        }

        [Fact]
        public void Opens_with_the_file_users_in_the_grid()
        {
            Run(() =>
            {
                // Rows appear in file order; with nothing edited, Save and Undo stay disabled.
                Assert.Equal(new[] { "root:50000:False:True", "daemon:50002:True:False", "nobody:29292:False:True" }, Grid());
                Assert.False(MenuEnabled("miSave"));
                Assert.False(MenuEnabled("miUndo"));
            });
        }

        [Fact]
        public void Edited_cells_are_saved_and_the_old_ports_unregistered()
        {
            Run(() =>
            {
                // Root's port changes and daemon's StartOnLogin is set straight on the cell; Save
                // then runs with _answer still Yes, so the range warning is accepted.
                Edit(0, "Port", "40010");
                _grid.Rows[1].Cells["StartOnLogin"].Value = true;
                Assert.True(MenuEnabled("miSave"));
                Click("miSave_Click");
                // 40010 is outside 49152-65535: accepted after the CustomMessageBox warning.
                Assert.StartsWith("Port Assignment Warning.:  The port you have chosen is not between 49152 and 65535.", _dialogs.Single());
                Assert.Equal(new[] { "root:40010:False:True", "daemon:50002:True:True", "nobody:29292:False:True" }, SavedUsers());
                // Root's old pair 50000/50001 is unregistered while daemon's stays; nobody had
                // none to begin with.
                Assert.Equal(new[] { "http://+:50002/", "https://+:50003/" }, Reservations());
                Assert.False(MenuEnabled("miSave"));
            });
        }

        [Fact]
        public void Refresh_discards_the_edits_and_reloads_the_file()
        {
            Run(() =>
            {
                Edit(1, "Port", "50010");
                // The prompt refresh raises is answered No. The grid then shows daemon's file
                // value again and Save is off.
                _answer = DialogResult.No;
                Click("refreshToolStripMenuItem_Click");
                Assert.Equal("daemon:50002:True:False", Grid()[1]);
                Assert.False(MenuEnabled("miSave"));
            });
        }

        [Fact]
        public void Undo_restores_the_value_before_the_edit()
        {
            Run(() =>
            {
                // Two edits on the same cell; each Undo steps back one value, 50020 to 50010 to
                // 50002, after which Undo is disabled.
                Edit(1, "Port", "50010");
                Edit(1, "Port", "50020");
                Click("miUndo_Click");
                Assert.Equal("daemon:50010:True:False", Grid()[1]);
                Click("miUndo_Click");
                Assert.Equal("daemon:50002:True:False", Grid()[1]);
                Assert.False(MenuEnabled("miUndo"));
            });
        }

        [Fact]
        public void Deleted_rows_leave_the_file_and_their_ports_are_unregistered()
        {
            Run(() =>
            {
                // Only a Port cell of daemon's row is selected, so Delete removes that row alone.
                _grid.ClearSelection();
                _grid.Rows[1].Cells["Port"].Selected = true;
                Click("miDelete_Click");
                Assert.Equal(2, Grid().Length);
                Click("miSave_Click");
                Assert.Equal(new[] { "root:50000:False:True", "nobody:29292:False:True" }, SavedUsers());
                // Daemon's pair 50002/50003 is gone while root's remains.
                Assert.Equal(new[] { "http://+:50000/", "https://+:50001/" }, Reservations());
            });
        }

        [Fact]
        public void A_saved_user_with_an_empty_port_is_deleted_and_the_others_saved()
        {
            // Daemon here has an empty Port attribute.
            File.WriteAllText(Path.Combine(_dir, PORT_FILE),
                "<UserInformation><User UserName=\"root\" Port=\"50000\" IsSchedulerUser=\"False\" StartOnLogin=\"True\" />" +
                "<User UserName=\"daemon\" Port=\"\" IsSchedulerUser=\"False\" StartOnLogin=\"True\" /></UserInformation>");
            Run(() =>
            {
                // Setting CurrentCell picks the row Delete acts on.
                _grid.CurrentCell = _grid.Rows[1].Cells["Port"];
                Click("miDelete_Click");
                Click("miSave_Click");
                Assert.Equal(new[] { "root:50000:False:True" }, SavedUsers());
                Assert.False(MenuEnabled("miSave"));
            });
        }

        [Fact]
        public void The_last_row_deleted_leaves_the_file()
        {
            Run(() =>
            {
                // Row 2 is the last user row, just above the new-row placeholder.
                _grid.CurrentCell = _grid.Rows[2].Cells["Port"];
                Click("miDelete_Click");
                Click("miSave_Click");
                Assert.Equal(new[] { "root:50000:False:True", "daemon:50002:True:False" }, SavedUsers());
            });
        }

        [Fact]
        public void The_last_rows_port_entered_is_saved_with_no_empty_row()
        {
            Run(() =>
            {
                _grid.CurrentCell = _grid.Rows[2].Cells["Port"];
                _grid.BeginEdit(true);
                _grid.EditingControl.Text = "50010";
                // Calls the grid's private Enter-key handling to commit the edit as the key would.
                // The grid must still hold 3 user rows, so Enter on the last row adds no blank
                // user.
                typeof(DataGridView).GetMethod("ProcessEnterKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_grid, new object[] { Keys.Enter });
                Assert.Equal(3, Grid().Length);
                Click("miSave_Click");
                Assert.Equal(new[] { "root:50000:False:True", "daemon:50002:True:False", "nobody:50010:False:True" }, SavedUsers());
            });
        }

        [Fact]
        public void Undo_after_deleting_the_last_row_restores_it()
        {
            Run(() =>
            {
                _grid.CurrentCell = _grid.Rows[2].Cells["Port"];
                Click("miDelete_Click");
                Assert.Equal(2, Grid().Length);
                Click("miUndo_Click");
                // Undo puts nobody back in its place as the third row.
                Assert.Equal(new[] { "root:50000:False:True", "daemon:50002:True:False", "nobody:29292:False:True" }, Grid());
            });
        }

        [Fact]
        public void Merge_adds_the_legacy_users_to_what_is_saved()
        {
            Run(() =>
            {
                // A user list in the older ArrayOfDranonoUser shape, with two users.
                var legacy = new XmlDocument();
                legacy.LoadXml("<ArrayOfDranonoUser><DranonoUser><UserName>bin</UserName><Port>50200</Port></DranonoUser>" +
                               "<DranonoUser><UserName>sys</UserName><Port>50204</Port></DranonoUser></ArrayOfDranonoUser>");
                Call("MergeUserManagerXml", legacy);
                Assert.Equal(5, Grid().Length);
                Click("miSave_Click");
                // Merged users are appended after the existing ones and saved with IsSchedulerUser
                // False and StartOnLogin True.
                Assert.Equal(new[] { "root:50000:False:True", "daemon:50002:True:False", "nobody:29292:False:True", "bin:50200:False:True", "sys:50204:False:True" }, SavedUsers());
            });
        }

        [Fact]
        public void Unregister_all_removes_every_users_reservations()
        {
            Run(() =>
            {
                // Every reservation line is expected to be removed from the file.
                Click("unregisterAllToolBarMenu_Click");
                Assert.Empty(Reservations());
                // Splits at the first ': ' only, so the message after the title stays intact.
                Assert.Equal("Port Unregistration Complete!", _dialogs.Last().Split(new[] { ": " }, 2, StringSplitOptions.None)[1]);
            });
        }

        [Fact]
        public void Unregister_single_user_removes_the_one_reservation_asked()
        {
            Run(() =>
            {
                // The handler returns with UnregisterUserPort still open, so it is found in
                // OpenForms and filled in directly.
                Click("unregisterSingleUserToolBarMenu_Click");
                var dialog = Application.OpenForms.OfType<UnregisterUserPort>().Single();
                dialog.Controls["txtUserName"].Text = "root";
                dialog.Controls["txtPort"].Text = "50001";
                ((CheckBox)dialog.Controls["chkHttps"]).Checked = true;
                ((Button)dialog.Controls["btnUnregister"]).PerformClick();
                dialog.Close();
                Assert.Equal(new[] { "http://+:50000/", "http://+:50002/", "https://+:50003/" }, Reservations());
            });
        }

        [Fact]
        public void A_renamed_user_replaces_the_old_entry()
        {
            Run(() =>
            {
                // Renames daemon to bin. The saved file drops daemon and adds bin at the end with
                // daemon's port and flags.
                Edit(1, "UserName", "bin");
                Click("miSave_Click");
                Assert.Equal(new[] { "root:50000:False:True", "nobody:29292:False:True", "bin:50002:True:False" }, SavedUsers());
            });
        }

        [Fact]
        public void A_port_overlapping_another_users_pair_is_refused()
        {
            Run(() =>
            {
                // 50001 is root's second port (50000 + 1), so daemon may not take it; the edit is
                // refused and the cell returns to 50002.
                Edit(1, "Port", "50001");
                Assert.Equal("Invalid Data Error.: Duplicate ports are not permitted, please enter a different port number. Please note that the port seen in the grid and 1 sequential port (port number + 1) for JSON is used per user.", _dialogs.Single());
                Assert.Equal("daemon:50002:True:False", Grid()[1]);
            });
        }

        [Fact]
        public void A_duplicate_user_name_is_refused()
        {
            Run(() =>
            {
                // The name root is already used, so the edit is refused and the row keeps daemon.
                Edit(1, "UserName", "root");
                Assert.Equal("Invalid Data Error.: Duplicate users are not permitted, please enter a different user name.", _dialogs.Single());
                Assert.Equal("daemon:50002:True:False", Grid()[1]);
            });
        }

        [Fact]
        public void An_empty_port_is_refused_on_save()
        {
            Run(() =>
            {
                // The file text before the edit; a refused save must leave it exactly as it was.
                var before = File.ReadAllText(Path.Combine(_dir, PORT_FILE));
                Edit(1, "Port", "");
                Click("miSave_Click");
                // An empty port is reported through the reserved-ports message, with an empty list
                // before the final period.
                Assert.Equal("Invalid Data Error.: The following ports are reserved by another user or application. Please choose different ones: . This error can also occur if the TcIntegrationServiceUserPortManager is not being run as administrator.", _dialogs.Single());
                Assert.Equal(before, File.ReadAllText(Path.Combine(_dir, PORT_FILE)));
            });
        }

        [Fact]
        public void A_user_unknown_to_the_system_is_refused_on_save()
        {
            Run(() =>
            {
                // A name the system does not know is refused on save, and the file still holds
                // daemon.
                Edit(1, "UserName", "no-such-user-005");
                Click("miSave_Click");
                Assert.Equal("Invalid Data Error.: The following users are not valid Windows users. Please enter a valid Windows user name for each: no-such-user-005.", _dialogs.Single());
                Assert.Contains("daemon:50002:True:False", SavedUsers());
            });
        }

        [Fact]
        public void A_port_reserved_for_another_user_is_refused_on_save()
        {
            Run(() =>
            {
                // Reserves https 50011 for nobody, the second port daemon would need with 50010.
                File.AppendAllText(Path.Combine(_dir, "netsh-http.txt"), "urlacl\thttps://+:50011/\tnobody\n");
                Edit(1, "Port", "50010");
                Click("miSave_Click");
                // The refusal names 50010, the grid port, although the clash is on 50011.
                Assert.StartsWith("Invalid Data Error.: The following ports are reserved by another user or application. Please choose different ones: 50010.", _dialogs.Single());
                Assert.Contains("daemon:50002:True:False", SavedUsers());
            });
        }
    }
}
