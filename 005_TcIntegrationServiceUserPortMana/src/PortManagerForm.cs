/*
 * Edits the per-user port assignments kept in an XML file and reserves or frees each user's port
 * and port + 1. The file's User entries are loaded into a DataTable that the grid shows through a
 * BindingSource. Every committed edit is checked against the previous state and saved as a
 * snapshot: the first snapshot is the baseline that decides whether there are unsaved changes, and
 * the rest feed Undo. Saving validates the grid rows, then rebuilds the file from the file on
 * disk, the grid rows and the names deleted or renamed since the last save. It then frees the
 * reservations of users who were removed or whose port changed. A legacy merge adds users and sets
 * duplicate flags that block saving until the grid no longer has duplicates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using BrateVex.Pub.Utils;

namespace TcIntegrationServiceUserPortManager
{
    public partial class PortManagerForm : Form
    {
        #region Constant Declarations

        /// <summary>
        /// Names in the port file: a UserInformation root holding User elements, each with these
        /// four attributes; the boolean attributes hold Boolean.ToString text ("True"/"False").
        /// </summary>
        private const string XML_NODE_USERINFORMATION_PARENT = "UserInformation";
        private const string XML_NODE_USER_CHILD = "User";
        private const string XML_ATTRIBUTE_USER = "UserName";
        private const string XML_ATTRIBUTE_PORT = "Port";
        private const string XML_ATTRIBUTE_SCHEDULER = "IsSchedulerUser";
        private const string XML_ATTRIBUTE_START_ON_LOGIN = "StartOnLogin";

        /// <summary>
        /// Grid table columns, in this order. Snapshots copy rows by position and
        /// DataSourceUnchanged compares cells by index, so every table built here must keep the
        /// same column order; WriteXml also uses these names as element names, which
        /// GetCurrentUserList selects.
        /// </summary>
        private const string DT_TABLE_NAME = "UserPorts";
        private const string DT_COLUMN_USER_NAME = "UserName";
        private const string DT_COLUMN_PORT = "Port";
        private const string DT_COLUMN_SCHEDULER_USER = "SchedulerUser";
        private const string DT_COLUMN_START_ON_LOGIN = "StartOnLogin";

        private const string CAPTION_UNREGISTER_PORTS = "Unregister All Ports";
        private const string CAPTION_FAILED_UNREGISTER = "Failed to Unregister Port";
        private const string CAPTION_ERROR_VALIDATING_PORT = "Error During Port Validation";
        private const string CAPTION_INVALID_DATA = "Invalid Data Error.";
        private const string CAPTION_PORT_WARNING = "Port Assignment Warning.";
        private const string CAPTION_DELETE = "Deletion Error.";
        private const string CAPTION_CONTINUE_MERGE = "Continue Merge?";
        private const string CAPTION_VALIDATION_ERRORS_ON_CLOSE_ = "Validation Errors";
        private const string CAPTION_NO_USERS_FOUND_MERGE = "No Users Found in Document";

        private const string MSG_UNREGISTER_ALL = "This will remove all URLACL entries for the users currently in the User Port Manager. If a user logs in after this is done a new URLACL entry will be created so it is recommended that you turn off the Integration Service if you are doing this prior to un-installation.\n\r" +
                                                        "\n\rDo you want to continue?";
        private const string MSG_UNREGISTER_COMPLETE = "Port Unregistration Complete!";
        private const string MSG_FAILED_UNREGISTER = "An error occured unregistering port {0} for {1}. The URLACL registration may still remain on this machine (if it existed). See log for error details.";
        private const string MSG_DUPLICATE_USER = "Duplicate users are not permitted, please enter a different user name.";
        /// <summary>
        /// Each user takes two ports, the grid value for HTTP and value + 1 for HTTPS, so 50000
        /// also occupies 50001; the duplicate checks below compare both.
        /// </summary>
        private const string MSG_DUPLICATE_PORT = "Duplicate ports are not permitted, please enter a different port number. Please note that the port seen in the grid and 1 sequential port (port number + 1) for JSON is used per user.";
        private const string MSG_INVALID_PORT_INPUT = "Please input a valid port number.";
        private const string MSG_INVALID_USER_NAME = "Please enter a valid user name.";
        private const string MSG_INVALID_WINDOWS_USER = "The following users are not valid Windows users. Please enter a valid Windows user name for each: {0}.";
        private const string MSG_PORT_IN_USE = "The following ports are reserved by another user or application. Please choose different ones: {0}. This error can also occur if the TcIntegrationServiceUserPortManager is not being run as administrator.";
        /// <summary>
        /// Range used by IsValidValue: 49152 through 65535 inclusive. A value outside it gets a
        /// warning and is still accepted.
        /// </summary>
        private const string MSG_PORT_WARNING = "The port you have chosen is not between 49152 and 65535. This is the IANA standard dynamic client port range. It is recommended to use a port in this range.";
        private const string MSG_INVALID_DELETE = "The row could not be deleted, please make sure that it is not a new row or currently being edited. Error Message: [{0}].";
        private const string MSG_MERGE_WARNING_PORTS = "This merge will result in duplicate ports. You will not be able to save until they are corrected.";
        private const string MSG_MERGE_WARNING_HTTPS_PORTS = "This merge will result in duplicate ports. Specifically one of the file's HTTPS ports (port + 1) is colliding with an HTTP port in the grid, or visa versa. You wil not be able to save until this is corrected.";
        private const string MSG_MERGE_WARNING_USERS = "This merge will result in duplicate users. You will not be able to save until they are corrected.";
        private const string MSG_MERGE_DUPLICATE_PORTS = "The merge resulted in duplicate ports. Please correct these prior to saving.";
        private const string MSG_MERGE_DUPLICATE_USERS = "The merge resulted in duplicate users. Please correct these prior to saving.";
        private const string MSG_CONTINUE = "Continue?";
        private const string MSG_SAVE_FIRST = "Save First?";
        private const string MSG_SAVE_CHANGES = "Changes have been made, do you wish to save them before closing?";
        private const string MSG_VALIDATION_ERRORS_ON_CLOSE = "Validation errors were found, do you wish to close anyway?";
        private const string MSG_NO_USERS_FOUND_MERGE = "No users were found in the merged document. Please make sure it is a valid User Manager xml.";

        private const string FILTER_XML = "XML Files (.xml) | *.xml";
        private const string TITLE_OPEN_FILE = "Select a Legacy User Manager XML Document";

        #endregion //Constant Declarations
        #region Private Variables

        /// <summary>
        /// Read at construction, on Refresh and at the start of each save; XmlDocument.Load throws
        /// if the file is missing, so the form cannot be built without it.
        /// </summary>
        private readonly string _sUserPortsFilePath = BrateVex.Pub.Utils.Utils.GetHostedClientDataPath()
                                                      + "DranonoIntegrationServiceUserPorts.xml";

        /// <summary>
        /// Set from the port-range warning dialog's result; once true, the range warning is not
        /// shown again while the form lives.
        /// </summary>
        private bool _bIgnoreWarning;
        /// <summary>
        /// Both merge flags are set by MergeUserManagerXml. While either is set, Save recomputes
        /// them from the grid and refuses to write until both are false.
        /// </summary>
        private bool _bDuplicatePortOnMerge;
        private bool _bDuplicateUserOnMerge;
        /// <summary>
        /// Element 0 is the baseline (the state at load, refresh or last save) and the last element
        /// is the current grid state; Undo restores the one before the last.
        /// </summary>
        private readonly List<DataTable> _lstPreviousStates = new List<DataTable>();

        private readonly OpenFileDialog _openFileDialog;
        /// <summary>
        /// Ports read from the file by InitializeDataGrid. ValidateUsersAndPorts skips reservation
        /// checks for these, and a merge appends to the list, while Refresh clears it before
        /// reloading.
        /// </summary>
        private readonly List<string> _integrationServicePorts;
        private readonly TcUserPortManagerLogger _logger;

        /// <summary>
        /// User names to drop from the file on the next save: rows deleted through the menu and old
        /// names of renamed users. Cleared after each successful save.
        /// </summary>
        private List<string> _deletedUsers;

        #endregion //Private Variables

        #region Constructors

        public PortManagerForm()
        {
            _logger = new TcUserPortManagerLogger();
            _deletedUsers = new List<string>();
            _openFileDialog = new OpenFileDialog
            {
                Filter = FILTER_XML
                , InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                , Title = TITLE_OPEN_FILE
                , CheckFileExists = true
            };
            _integrationServicePorts = new List<string>();

            // Must run before the grid or menu items are touched below, since it creates them.
            InitializeComponent();
            // Mono's grid adds an empty row to the bound table once the current cell lands on its new
            // row (as after deleting the last row, or Enter on it), and that row is then saved; no
            // user can be added there under Mono anyway, so under Mono the grid has no new row.
            dgUserPorts.AllowUserToAddRows = Type.GetType("Mono.Runtime") == null;
            // Nothing differs from the file yet, so neither Save nor Undo has anything to act on.
            SetMenuItemEnabled(false, false);

            var userPortsDocument = new XmlDocument();
            // The grid starts from the file on disk, and InitializeDataGrid records this state as
            // the baseline snapshot.
            userPortsDocument.Load(_sUserPortsFilePath);
            InitializeDataGrid(userPortsDocument);

            // Closing asks about validation errors and unsaved changes; see Form_Closing.
            FormClosing += new FormClosingEventHandler(Form_Closing);
        }

        #endregion //Constructors
        #region Private Methods

        /// <summary>
        /// The grid's source is always a BindingSource over a DataTable, so its List is a DataView.
        /// ToTable copies the rows into a new table, so callers can read or serialize the result
        /// without touching the bound data.
        /// </summary>
        private DataTable GetUIGridAsDataTable()
        {
            return ((DataView)((BindingSource)dgUserPorts.DataSource).List).ToTable();
        }

        private void SetMenuItemEnabled(bool bSaveEnabled, bool bUndoEnabled)
        {
            miSave.Enabled = bSaveEnabled;
            miUndo.Enabled = bUndoEnabled;
        }

        /// <summary>
        /// Replaces the grid's data with the document's users and appends that state to the
        /// snapshot list. Ports are kept as strings so empty or non-numeric values survive loading.
        /// Each User element needs both boolean attributes: GetAttribute returns an empty string
        /// when one is absent, and Convert.ToBoolean then throws FormatException.
        /// </summary>
        private void InitializeDataGrid(XmlDocument xmlUserPorts)
        {
            var dtUserPort = new DataTable(DT_TABLE_NAME);
            dtUserPort.Columns.Add(new DataColumn(DT_COLUMN_USER_NAME, typeof(string)) { DefaultValue = string.Empty });
            dtUserPort.Columns.Add(new DataColumn(DT_COLUMN_PORT, typeof(string)) { DefaultValue = string.Empty });
            dtUserPort.Columns.Add(new DataColumn(DT_COLUMN_SCHEDULER_USER, typeof(bool)) { DefaultValue = false });
            dtUserPort.Columns.Add(new DataColumn(DT_COLUMN_START_ON_LOGIN, typeof(bool)) { DefaultValue = false });

            // The path is relative to the document root, so only User children of a
            // UserInformation root element are read.
            var portManagerNodeNavigator = xmlUserPorts.CreateNavigator().Select(XML_NODE_USERINFORMATION_PARENT + "/" + XML_NODE_USER_CHILD).Cast<XPathNavigator>();
            var portManagerNodes = portManagerNodeNavigator.Select(userPortCombo => new User
            {
                UserName = userPortCombo.GetAttribute(XML_ATTRIBUTE_USER, string.Empty)
                    , Port = userPortCombo.GetAttribute(XML_ATTRIBUTE_PORT, string.Empty)
                    , IsSchedulerUser = userPortCombo.GetAttribute(XML_ATTRIBUTE_SCHEDULER, string.Empty)
                    , StartOnLogin = userPortCombo.GetAttribute(XML_ATTRIBUTE_START_ON_LOGIN, string.Empty)
            }).ToList();
            // Appends and does not replace; after a merge the list holds the old ports plus every
            // port of the merged document.
            _integrationServicePorts.AddRange(portManagerNodes.Select(u => u.Port));

            foreach (var uport in portManagerNodes)
            {
                dtUserPort.Rows.Add(uport.UserName, uport.Port, Convert.ToBoolean(uport.IsSchedulerUser), Convert.ToBoolean(uport.StartOnLogin));
            }

            // A new BindingSource is bound each time, so anything that holds the previous one,
            // such as the menu handlers, reads the new one through dgUserPorts.DataSource.
            var bindingSource = new BindingSource { DataSource = dtUserPort };
            dgUserPorts.DataSource = bindingSource;
            // Stored as a copy so later grid edits cannot change the recorded state. On first load
            // this copy becomes the baseline.
            _lstPreviousStates.Add(dtUserPort.Copy());
        }

        /// <summary>
        /// Builds a table with the same schema as InitializeDataGrid and copies the current grid
        /// rows into it by position, then appends it as the newest snapshot.
        /// </summary>
        private void AddToPreviousStatesList()
        {
            var dt = new DataTable(DT_TABLE_NAME);
            dt.Columns.Add(new DataColumn(DT_COLUMN_USER_NAME, typeof(string)) { DefaultValue = string.Empty });
            dt.Columns.Add(new DataColumn(DT_COLUMN_PORT, typeof(string)) { DefaultValue = string.Empty });
            dt.Columns.Add(new DataColumn(DT_COLUMN_SCHEDULER_USER, typeof(bool)) { DefaultValue = false });
            dt.Columns.Add(new DataColumn(DT_COLUMN_START_ON_LOGIN, typeof(bool)) { DefaultValue = false });

            foreach (DataRow dataGridViewRow in GetUIGridAsDataTable().Rows)
            {
                dt.Rows.Add(dataGridViewRow.ItemArray);
            }
            _lstPreviousStates.Add(dt);
        }

        /// <summary>
        /// Compares the current grid with the baseline snapshot, not with the latest one: equal row
        /// and column counts, then each cell's string form, row by row in order. Changing a port
        /// from 50000 to 50002 and back gives true again, which disables Save and Undo.
        /// </summary>
        private bool DataSourceUnchanged()
        {
            var dtCurrent = GetUIGridAsDataTable();
            // Equal counts are required before the cell loop, since the loop indexes both tables
            // with the same row and column numbers.
            var isTheSame = dtCurrent.Rows.Count == _lstPreviousStates.First().Rows.Count && dtCurrent.Columns.Count == _lstPreviousStates.First().Columns.Count;

            if (isTheSame)
            {
                for (var i = 0; i < dtCurrent.Rows.Count; i++)
                {
                    if (!isTheSame)
                    {
                        break;
                    }
                    for (var j = 0; j < _lstPreviousStates.First().Columns.Count; j++)
                    {
                        // ToString comparison treats the boolean column values as "True"/"False"
                        // and the string columns as they are, so case matters in user names.
                        if (dtCurrent.Rows[i][j].ToString() != _lstPreviousStates.First().Rows[i][j].ToString())
                        {
                            isTheSame = false;
                            break;
                        }
                    }
                }
            }
            return isTheSame;
        }

        /// <summary>
        /// Called after each committed edit, delete, undo and refresh. When the grid differs from
        /// the baseline, a snapshot is recorded and Save and Undo are enabled; a state equal to the
        /// baseline is not recorded.
        /// </summary>
        private void UpdateMenuItemEnabling(bool bIsUndo)
        {
            if (!DataSourceUnchanged())
            {
                // Undo has already removed the newest snapshot and shows the one before it;
                // recording the grid again would push that same state back onto the list.
                if (!bIsUndo)
                {
                    AddToPreviousStatesList();
                }
                SetMenuItemEnabled(true, true);
                return;
            }
            SetMenuItemEnabled(false, false);
        }

        /// <summary>
        /// Turns the grid rows into User objects by writing the table as XML and reading it back. A
        /// standalone DataTable writes a DocumentElement root with one element per row, named after
        /// the table (UserPorts), holding one child per column. Booleans come back as lowercase
        /// "true"/"false".
        /// </summary>
        private List<User> GetCurrentUserList()
        {
            var writer = new StringWriter();
            GetUIGridAsDataTable().WriteXml(writer);

            var dataGridViewXmlDocument = new XmlDocument();
            dataGridViewXmlDocument.LoadXml(writer.ToString());

            // The chained SelectMany calls form the cross product of each row's UserName, Port,
            // SchedulerUser and StartOnLogin children, which gives one User per row when each
            // occurs once. A row that lacks any of them, as WriteXml does for a null value, gives
            // no User.
            return dataGridViewXmlDocument.CreateNavigator()
                .Select("DocumentElement/UserPorts")
                .Cast<XPathNavigator>()
                .SelectMany(
                    userPortCombo => userPortCombo.Select("UserName")
                        .Cast<XPathNavigator>(), (userPortCombo, user) => new { userPortCombo, user })
                .SelectMany(d => d.userPortCombo.Select("Port").Cast<XPathNavigator>(), (d, port) => new { d, port })
                .SelectMany(
                    d => d.d.userPortCombo.Select(DT_COLUMN_SCHEDULER_USER).Cast<XPathNavigator>(),
                    (d, scheduler) => new { d, scheduler })
                .SelectMany(d => d.d.d.userPortCombo.Select("StartOnLogin").Cast<XPathNavigator>(),
                    (d, startOnLogin) => new User
                    {
                        UserName = d.d.d.user.Value
                        , Port = d.d.port.Value
                        , IsSchedulerUser = d.scheduler.Value
                        , StartOnLogin = startOnLogin.Value
                    }).ToList();
        }

        /// <summary>
        /// Recomputes both merge flags from the grid alone, so Save can clear them once the user
        /// has fixed the duplicates the merge warned about.
        /// </summary>
        private void CheckForDuplicateUsersAndPorts()
        {
            var currUserList = GetCurrentUserList();
            // Exact string matches: names compare case-sensitively, and two rows with empty ports
            // count as a duplicate port.
            _bDuplicateUserOnMerge = currUserList.Where(user => currUserList.Count(x => x.UserName == user.UserName) > 1).Any();
            _bDuplicatePortOnMerge = currUserList.Where(user => currUserList.Count(x => x.Port == user.Port) > 1).Any();

            if (!_bDuplicatePortOnMerge)
            {
                // Pairwise check of numeric ports together with their +1 HTTPS ports. Rows 50000
                // and 50001 collide because 50000 + 1 equals 50001; 50000 and 50002 do not.
                // Non-numeric ports are left out of this loop.
                for (var i = 0; i < currUserList.Count - 1; i++)
                {
                    int port;
                    if (int.TryParse(currUserList[i].Port, out port))
                    {
                        var httpsPort = port + 1;
                        for (var j = i + 1; j < currUserList.Count; j++)
                        {
                            int portToCompare;
                            if (int.TryParse(currUserList[j].Port, out portToCompare))
                            {
                                var httpsPortToCompare = portToCompare + 1;
                                if (port == portToCompare || port == httpsPortToCompare || httpsPort == portToCompare || httpsPort == httpsPortToCompare) 
                                    _bDuplicatePortOnMerge = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks every name with PortValidation.ValidateUser, then asks
        /// PortValidation.ValidatePort about each remaining port and its +1 port, shows one message
        /// per kind of failure and returns true only when both kinds pass. An exception during a
        /// port check is shown and logged but does not mark the port invalid.
        /// </summary>
        private bool ValidateUsersAndPorts(List<User> usersPortsDictionary)
        {
            var portsValidated = true;
            var userValidated = true;
            var invalidPorts = new List<string>();
            var invalidUsers = new List<string>();

            // skip validation on ports that IS is using because if IS is running they will exist and be reported as an error
            var usersPorts = usersPortsDictionary.Where(user => !_integrationServicePorts.Contains(user.Port)).ToList();

            foreach (var user in usersPortsDictionary)
            {
                if (!PortValidation.ValidateUser(user.UserName))
                {
                    invalidUsers.Add(user.UserName);
                    userValidated = false;
                }
            }

            // Users already reported as invalid get no port check, so their ports do not appear in
            // the port message.
            usersPorts = usersPorts.Where(user => !invalidUsers.Contains(user.UserName)).ToList();
            foreach (var user in usersPorts)
            {
                try
                {
                    int port;
                    if (int.TryParse(user.Port, out port))
                    {
                        // A failure on either the port or its +1 port adds the grid port to the
                        // list, so a port failing both checks is listed twice.
                        if (!PortValidation.ValidatePort(user.UserName, user.Port))
                        {
                            portsValidated = false;
                            invalidPorts.Add(user.Port);
                        }

                        var httpsPort = (port + 1).ToString();
                        if (!PortValidation.ValidatePort(user.UserName, httpsPort))
                        {
                            portsValidated = false;
                            invalidPorts.Add(user.Port);
                        }
                    }
                    else
                    {
                        // Non-numeric or empty ports get no reservation check and fail the
                        // validation.
                        portsValidated = false;
                        invalidPorts.Add(user.Port);
                    }
                }
                catch (Exception err)
                {
                    // The loop continues with the next user after the message is closed.
                    MessageBox.Show(err.ToString(), CAPTION_ERROR_VALIDATING_PORT, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    _logger.LogException(err);
                }
            }

            if (!portsValidated)
            {
                PrintInvalidPortsMessage(invalidPorts);
            }
            if (!userValidated)
            {
                PrintInvalidUsersMessage(invalidUsers);
            }

            return userValidated && portsValidated;
        }

        /// <summary>
        /// Checks one pending cell value against every other row in the same column. For ports, the
        /// value and its +1 are compared with each numeric cell and its +1; a non-numeric cell is
        /// compared as text. Names are compared exactly. Shows the duplicate message and returns
        /// true on the first match.
        /// </summary>
        private bool ContainsDuplicates(DataGridView dgView, DataGridViewCell editedCell, string sFormattedValue,
            bool bPortComparison)
        {
            int editedCellPort = 0;
            int editedCellHttpsPort = 0;

            if (bPortComparison)
            {
                // IsValidValue runs first and rejects non-empty values that are not integers, so
                // Convert.ToInt32 gets only digits here. An empty value leaves 0 and 1 as the
                // ports compared.
                if (!string.IsNullOrEmpty(sFormattedValue))
                {
                    editedCellPort = Convert.ToInt32(sFormattedValue);
                    editedCellHttpsPort = editedCellPort + 1;
                }
            }

            var iterator = 0;
            var isDuplicate = false;
            while (iterator < dgView.Rows.Count && !isDuplicate)
            {
                // Cells are read by the edited cell's column index, so only the column being
                // edited is compared; the grid's new row has a null value and is skipped.
                var compareCell = dgView.Rows[iterator].Cells[editedCell.ColumnIndex];
                if (compareCell.Value != null)
                {
                    bool isMatch;

                    int comparePort;
                    if (bPortComparison)
                    {
                        if (int.TryParse(compareCell.Value.ToString(), out comparePort))
                        {
                            var compareCellHttpsPort = comparePort + 1;
                            // Example: editing a row to 50001 while another row holds 50000
                            // matches, since 50000 + 1 equals 50001.
                            isMatch = (editedCellPort == comparePort || editedCellPort == compareCellHttpsPort || editedCellHttpsPort == comparePort || editedCellHttpsPort == compareCellHttpsPort);
                        }
                        else
                        {
                            // Text cells such as an empty port match only an identical pending
                            // value.
                            isMatch = compareCell.Value.ToString().Equals(sFormattedValue);
                        }
                    }
                    else
                    {
                        isMatch = compareCell.Value.ToString().Equals(sFormattedValue);
                    }

                    if (isMatch)
                    {
                        // The edited cell still holds its old value and would match itself, so a
                        // match at its own position is ignored.
                        if (editedCell.RowIndex != compareCell.RowIndex || editedCell.ColumnIndex != compareCell.ColumnIndex)
                        {
                            isDuplicate = true;
                        }
                    }
                }
                iterator++;
            }

            if (isDuplicate)
            {
                ShowDuplicateErrorMessage(editedCell.OwningColumn.Name);
            }
            return isDuplicate;
        }

        /// <summary>
        /// Only the Port column is checked. Empty is accepted; a non-integer is rejected with a
        /// message; an integer outside 49152–65535, such as 8080 or 70000, brings up the warning
        /// dialog but still returns true. Every other column passes.
        /// </summary>
        private bool IsValidValue(string sColumnName, string sFormattedValue)
        {
            var bValidated = true;
            if (sColumnName.Equals(DT_COLUMN_PORT))
            {
                int iPortInput;
                if (!string.IsNullOrEmpty(sFormattedValue) && !int.TryParse(sFormattedValue, out iPortInput))
                {
                    MessageBox.Show(MSG_INVALID_PORT_INPUT, CAPTION_INVALID_DATA, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    bValidated = false;
                }
                else if (!string.IsNullOrEmpty(sFormattedValue))
                {
                    if (Convert.ToInt32(sFormattedValue) < 49152 || Convert.ToInt32(sFormattedValue) > 65535)
                    {
                        // The dialog's result decides whether the warning is suppressed from then
                        // on.
                        if (!_bIgnoreWarning)
                        {
                            var customBox = new CustomMessageBox();
                            _bIgnoreWarning = customBox.ShowDialog(CAPTION_PORT_WARNING, MSG_PORT_WARNING);
                        }
                    }
                }
            }
            return bValidated;
        }

        /// <summary>
        /// Only the user and port columns have a message; a call for any other column shows
        /// nothing.
        /// </summary>
        private static void ShowDuplicateErrorMessage(string sColumnName)
        {
            if (sColumnName.Equals(DT_COLUMN_USER_NAME))
            {
                MessageBox.Show(MSG_DUPLICATE_USER, CAPTION_INVALID_DATA, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else if (sColumnName.Equals(DT_COLUMN_PORT))
            {
                MessageBox.Show(MSG_DUPLICATE_PORT, CAPTION_INVALID_DATA, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Joins the ports with ", " and strips the trailing separator: ["50000", "50002"] becomes
        /// "50000, 50002, " and then "50000, 50002". The list must not be empty, or LastIndexOf
        /// returns -1 and Remove throws; ValidateUsersAndPorts calls it only after adding at least
        /// one entry.
        /// </summary>
        private static void PrintInvalidPortsMessage(List<string> ports)
        {
            var allPorts = ports.Aggregate(string.Empty, (current, port) => current + port + ", ");
            allPorts = allPorts.Remove(allPorts.LastIndexOf(","), 2);
            MessageBox.Show(string.Format(MSG_PORT_IN_USE, allPorts), CAPTION_INVALID_DATA, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private static void PrintInvalidUsersMessage(List<string> users)
        {
            var allUsers = users.Aggregate(string.Empty, (current, user) => current + user + ", ");
            allUsers = allUsers.Remove(allUsers.LastIndexOf(","), 2);
            MessageBox.Show(string.Format(MSG_INVALID_WINDOWS_USER, allUsers), CAPTION_INVALID_DATA, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Reads users from a legacy document, warns about duplicate names and ports against the
        /// grid, asks before going on when there are any, and on consent rebuilds the grid from the
        /// file, the grid rows and the new users. The duplicate flags set here stay set until Save
        /// recomputes them, even if the user declines.
        /// </summary>
        private void MergeUserManagerXml(XmlDocument userManagerDocument)
        {
            var currentUserList = GetCurrentUserList();
            // The legacy format has ArrayOfDranonoUser/DranonoUser elements with UserName and Port child
            // elements. Merged users default to not scheduler and start on login.
            var newUserList = userManagerDocument.CreateNavigator().Select("ArrayOfDranonoUser/DranonoUser").Cast<XPathNavigator>()
                .SelectMany(user => user.Select("UserName").Cast<XPathNavigator>(), (user, userName) => new { user, userName })
                    .SelectMany(d => d.user.Select("Port").Cast<XPathNavigator>(), (d, port) => new User()
                    {
                          UserName = d.userName.InnerXml
                        , Port = port.InnerXml
                        , IsSchedulerUser = false.ToString()
                        , StartOnLogin = true.ToString()
                    }).ToList();

            var sMsg = string.Empty;
            // Also reached when the open dialog was cancelled, since the caller then passes an
            // empty document.
            if (!newUserList.Any())
            {
                MessageBox.Show(MSG_NO_USERS_FOUND_MERGE, CAPTION_NO_USERS_FOUND_MERGE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Exact port match between a grid user and a new user. While the user-duplicate flag
            // is already set from an earlier merge, TakeWhile yields no grid users and this finds
            // nothing.
            if ((from user in currentUserList.TakeWhile(user => !_bDuplicateUserOnMerge) from newUser in newUserList where newUser.Port == user.Port select user).Any())
            {
                _bDuplicatePortOnMerge = true;
                sMsg = MSG_MERGE_WARNING_PORTS;
            }

            // Pairwise check over grid and new users together, counting each port's +1 HTTPS port;
            // it also compares grid users with each other and new users with each other.
            if (!_bDuplicatePortOnMerge)
            {
                var allUsers = new List<User>();
                allUsers.AddRange(currentUserList);
                allUsers.AddRange(newUserList);
                for (var i = 0; i < allUsers.Count - 1; i++)
                {
                    int port;
                    if (int.TryParse(allUsers[i].Port, out port))
                    {
                        var httpsPort = port + 1;
                        for (var j = i + 1; j < allUsers.Count; j++)
                        {
                            int portToCompare;
                            if (int.TryParse(allUsers[j].Port, out portToCompare))
                            {
                                var httpsPortToCompare = portToCompare + 1;
                                if (port == portToCompare || port == httpsPortToCompare || httpsPort == portToCompare || httpsPort == httpsPortToCompare)
                                {
                                    _bDuplicatePortOnMerge = true;
                                    sMsg = MSG_MERGE_WARNING_HTTPS_PORTS;
                                }
                            }
                        }
                    }
                }
            }

            // Exact name match, case-sensitive, with the same TakeWhile gating as the port check.
            if ((from user in currentUserList.TakeWhile(user => !_bDuplicateUserOnMerge) from newUser in newUserList where newUser.UserName == user.UserName select user).Any())
            {
                _bDuplicateUserOnMerge = true;
                sMsg = _bDuplicatePortOnMerge ? string.Format("{0}\n\n{1}", sMsg, MSG_MERGE_WARNING_USERS) : MSG_MERGE_WARNING_USERS;
            }

            if (_bDuplicatePortOnMerge || _bDuplicateUserOnMerge)
            {
                sMsg = string.Format("{0}\n\n{1}", sMsg, MSG_CONTINUE);
                var dlgResult = MessageBox.Show(sMsg, CAPTION_CONTINUE_MERGE, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dlgResult == DialogResult.Yes)
                {
                    currentUserList.AddRange(newUserList);
                    // The new users are appended after the file entries and grid rows as they are,
                    // so a duplicate name stays in the document and shows as a second grid row.
                    // InitializeDataGrid also adds their ports to the skip list used by validation
                    // and records a snapshot.
                    var mergedDocument = CreateUserPortXmlDocument(newUserList);
                    InitializeDataGrid(mergedDocument);
                    // Save is enabled so the merged rows can be written; Undo is disabled here.
                    SetMenuItemEnabled(true, false);    
                }
            }
            else
            {
                currentUserList.AddRange(newUserList);
                var mergedDocument = CreateUserPortXmlDocument(newUserList);
                InitializeDataGrid(mergedDocument);
                SetMenuItemEnabled(true, false);    
            }
        }

        /// <summary>
        /// This builds the document to save. It starts from the file on disk, drops users deleted
        /// since the last save, overwrites entries whose name matches a grid row, and appends grid
        /// rows with new names, then the merged users, if any, as they are. Matching is by exact
        /// user name, so a file entry with no grid row and no deletion record is kept.
        /// </summary>
        private XmlDocument CreateUserPortXmlDocument(List<User> mergedUsers = null)
        {
            // The file on disk is the starting point, so entries that were never loaded into the
            // grid are kept.
            var userPortDoc = new XmlDocument();
            userPortDoc.Load(_sUserPortsFilePath);

            // Entries whose names were deleted or renamed since the last save are dropped here,
            // before grid rows are matched.
            var currentUserList = userPortDoc.CreateNavigator().Select("UserInformation/User").Cast<XPathNavigator>()
            .Select(userPortCombo => new User
            {
                UserName = userPortCombo.GetAttribute(XML_ATTRIBUTE_USER, string.Empty)
                , Port = userPortCombo.GetAttribute(XML_ATTRIBUTE_PORT, string.Empty)
                , IsSchedulerUser = userPortCombo.GetAttribute(XML_ATTRIBUTE_SCHEDULER, string.Empty)
                , StartOnLogin = userPortCombo.GetAttribute(XML_ATTRIBUTE_START_ON_LOGIN, string.Empty)
            }).Where(u => !_deletedUsers.Where(d => d == u.UserName).Any()).ToList();

            foreach (var row in GetUIGridAsDataTable().Rows)
            {
                var sUserName = ((DataRow)row).Field<string>(DT_COLUMN_USER_NAME);
                var iPort = ((DataRow)row).Field<string>(DT_COLUMN_PORT);
                var bIsSchedulerUser = ((DataRow)row).Field<bool>(DT_COLUMN_SCHEDULER_USER);
                var bStartOnLogin = ((DataRow)row).Field<bool>(DT_COLUMN_START_ON_LOGIN);

                var nameFound = false;
                foreach (var userPort in currentUserList)
                {
                    // Only the first file entry with this name is updated, because of the break;
                    // later entries with the same name keep their file values.
                    if (userPort.UserName == sUserName)
                    {
                        nameFound = true;
                        userPort.UserName = sUserName;
                        userPort.Port = iPort.ToString();
                        userPort.IsSchedulerUser = bIsSchedulerUser.ToString();
                        userPort.StartOnLogin = bStartOnLogin.ToString();
                        break;
                    }
                }

                // A grid row whose name is not in the file, including a renamed user, is appended
                // as a new entry.
                if (!nameFound)
                {
                    User userPort = new User
                    {
                        UserName = sUserName
                        , Port = iPort.ToString()
                        , IsSchedulerUser = bIsSchedulerUser.ToString()
                        , StartOnLogin = bStartOnLogin.ToString()
                    };

                    currentUserList.Add(userPort);
                }
            }
            // Merged users are added after every grid row, without matching by name.
            if (mergedUsers != null) currentUserList.AddRange(mergedUsers);

            var newXmlDoc = new XmlDocument();
            // The root and User elements are created with no namespace, which is how
            // InitializeDataGrid's XPath finds them again.
            var newInfoNode = newXmlDoc.CreateNode(XmlNodeType.Element, XML_NODE_USERINFORMATION_PARENT, string.Empty);
            newXmlDoc.AppendChild(newInfoNode);
            foreach (var userPort in currentUserList)
            {
                var userNode = newXmlDoc.CreateNode(XmlNodeType.Element, XML_NODE_USER_CHILD, string.Empty);
                var userNameAttr = newXmlDoc.CreateAttribute(XML_ATTRIBUTE_USER);
                var portAttr = newXmlDoc.CreateAttribute(XML_ATTRIBUTE_PORT);
                var schedulerAttr = newXmlDoc.CreateAttribute(XML_ATTRIBUTE_SCHEDULER);
                var startOnLoginAttr = newXmlDoc.CreateAttribute(XML_ATTRIBUTE_START_ON_LOGIN);
                userNameAttr.InnerText = userPort.UserName;
                portAttr.InnerText = userPort.Port;
                schedulerAttr.InnerText = userPort.IsSchedulerUser;
                startOnLoginAttr.InnerText = userPort.StartOnLogin;
                userNode.Attributes.Append(userNameAttr);
                userNode.Attributes.Append(portAttr);
                userNode.Attributes.Append(schedulerAttr);
                userNode.Attributes.Append(startOnLoginAttr);

                newInfoNode.AppendChild(userNode);
            }
            // The root is already the document's only child, so appending it again leaves the tree
            // as it is.
            newXmlDoc.AppendChild(newInfoNode);
            return newXmlDoc;
        }

        /// <summary>
        /// Frees one reservation through PortValidation.RemovePortReservation. A failure is shown
        /// and logged and not rethrown, so loops that call this go on with the next port. Its
        /// parameters match the unregister event of the single-user window, which calls it
        /// directly.
        /// </summary>
        private void UnregisterPort(string sUser, string sPort, bool bHttps)
        {
            try
            {
                PortValidation.RemovePortReservation(sUser, sPort, bHttps);
            }
            catch (Exception err)
            {
                MessageBox.Show(string.Format(MSG_FAILED_UNREGISTER, sPort, sUser), CAPTION_FAILED_UNREGISTER, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                _logger.LogException(err);
            }
        }

        /// <summary>
        /// Uses the grid rows, not the file, and frees each numeric port as HTTP and port + 1 as
        /// HTTPS: 50000 frees 50000 and 50001. Rows with empty or non-numeric ports are skipped.
        /// </summary>
        private void UnregisterAllPorts()
        {
            var userList = GetCurrentUserList();

            foreach (var user in userList)
            {
                int port;
                if (int.TryParse(user.Port, out port))
                {
                    var httpsPort = (port + 1).ToString();
                    UnregisterPort(user.UserName, port.ToString(), false);
                    UnregisterPort(user.UserName, httpsPort, true);
                }
            }
        }

        /// <summary>
        /// Iterates through all rows of a data table comparing values from the original to new port table,
        /// any values where there is no corresponding user name or a different port, the user and port will be unregistered.
        /// This is done to allow for cleanup of ports able to be unregistered immediately (and it would error on IS being on).
        /// </summary>
        /// <param name="newUsers">collection of users after a save</param>
        private void UnregisterOldPorts(List<User> newUsers)
        {
            // The baseline snapshot is the state at load, refresh or the last save, so
            // miSave_Click must call this before it clears the snapshot list.
            var origUsers = _lstPreviousStates.First().Rows.Cast<DataRow>()
                .Select(drUserInfo => new Tuple<string, string>(drUserInfo.Field<string>(DT_COLUMN_USER_NAME), drUserInfo.Field<string>(DT_COLUMN_PORT)));
            
            // Example: baseline alice 50000 and a save with alice on 50010 frees 50000 and 50001;
            // a baseline user missing from the new list is freed the same way.
            var removedUsers = origUsers.Where(origUser => !newUsers.Any(u => u.UserName == origUser.Item1) || newUsers.Any(u => u.UserName == origUser.Item1 && u.Port != origUser.Item2));
            // A saved user with an empty or non-numeric port has no reservation and is skipped.
            foreach (var user in removedUsers)
            {
                int port;
                if (int.TryParse(user.Item2, out port))
                {
                    UnregisterPort(user.Item1, user.Item2, false);
                    UnregisterPort(user.Item1, (port + 1).ToString(), true);
                }
            }
        }

        #endregion //Private Methods
        #region Event Handlers

        /// <summary>
        /// Runs when a cell is about to lose focus with a pending value. Setting e.Cancel keeps the
        /// user in the cell. Checkbox columns skip all checks. A renamed user's old name is
        /// recorded only when the new name passes both checks.
        /// </summary>
        private void dgUserPorts_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            var dataGridView = (DataGridView)sender;
            var dgCell = dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];

            if (!dgCell.OwningColumn.Name.Equals(DT_COLUMN_SCHEDULER_USER) && !dgCell.OwningColumn.Name.Equals(DT_COLUMN_START_ON_LOGIN))
            {
                // The range warning can appear here without cancelling; only a non-integer port
                // cancels.
                if (!IsValidValue(dgCell.OwningColumn.Name, e.FormattedValue.ToString()))
                {
                    e.Cancel = true;
                }

                if (!e.Cancel)
                {
                    var isPortColumn = dgCell.OwningColumn.Name.Equals(DT_COLUMN_PORT);
                    // Runs only after the value check passes, so ContainsDuplicates can convert a
                    // non-empty port without a format error.
                    if (ContainsDuplicates(dataGridView, dgCell, e.FormattedValue.ToString(), isPortColumn))
                    {
                        e.Cancel = true;
                    }
                    // A renamed user's old entry leaves the file on the next save, as a deleted one does.
                    else if (!isPortColumn && dgCell.Value != null && !dgCell.Value.ToString().Equals(e.FormattedValue.ToString())) _deletedUsers.Add(dgCell.Value.ToString());
                }
            }
        }

        private void dgUserPorts_CellValueChanged(object sender, EventArgs e)
        {
            // Committing the edit makes the bound DataTable hold the new value before the snapshot
            // is taken. Mono's EndEdit validates the cell again and raises CellValueChanged again
            // while it commits, which would call this handler without end, so both handlers are
            // detached for the call.
            dgUserPorts.CellValidating -= dgUserPorts_CellValidating;
            dgUserPorts.CellValueChanged -= dgUserPorts_CellValueChanged;
            dgUserPorts.EndEdit();
            dgUserPorts.CellValueChanged += dgUserPorts_CellValueChanged;
            dgUserPorts.CellValidating += dgUserPorts_CellValidating;
            // The table now holds the committed value, so the snapshot and the baseline comparison
            // see it.
            UpdateMenuItemEnabling(false);
        }

        /// <summary>
        /// Saves only when neither merge flag is set and every name and port validates. The file is
        /// rebuilt from disk plus the grid and written, stale reservations are freed, and the
        /// current grid becomes the new baseline.
        /// </summary>
        private void miSave_Click(object sender, EventArgs e)
        {
            // Only a merge sets these flags; recomputing them lets a save succeed once the user
            // has fixed the duplicates in the grid.
            if (_bDuplicatePortOnMerge || _bDuplicateUserOnMerge)
            {
                CheckForDuplicateUsersAndPorts();
            }

            if (!_bDuplicatePortOnMerge && !_bDuplicateUserOnMerge)
            {
                var currentUserList = GetCurrentUserList();
                if (ValidateUsersAndPorts(currentUserList))
                {
                    // Built before the file is overwritten, since it reads the current file
                    // contents.
                    var userPortDoc = CreateUserPortXmlDocument();
                    userPortDoc.Save(_sUserPortsFilePath);

                    // Compares against the old baseline, which is still the first snapshot at this
                    // point.
                    UnregisterOldPorts(currentUserList);

                    _deletedUsers.Clear();
                    // The current grid becomes the only snapshot and the new baseline, so
                    // DataSourceUnchanged reports no changes.
                    _lstPreviousStates.Clear();
                    AddToPreviousStatesList();
                    SetMenuItemEnabled(false, false);
                }
            }
            else
            {
                string sMergeMessages;
                if (_bDuplicatePortOnMerge && !_bDuplicateUserOnMerge)
                {
                    sMergeMessages = MSG_MERGE_DUPLICATE_PORTS;
                }
                else if (_bDuplicateUserOnMerge && !_bDuplicatePortOnMerge)
                {
                    sMergeMessages = MSG_MERGE_DUPLICATE_USERS;
                }
                else
                {
                    sMergeMessages = string.Format("{0}\n{1}", MSG_MERGE_DUPLICATE_USERS, MSG_MERGE_DUPLICATE_PORTS);
                }
                MessageBox.Show(sMergeMessages);
            }
        }

        /// <summary>
        /// Handles leaving with failed validation or unsaved changes. Answering Yes to the save
        /// question only cancels the close so the user can save; it does not save.
        /// </summary>
        private void Form_Closing(object sender, FormClosingEventArgs e)
        {
            // WinForms sets Cancel before this event when a control failed validation, such as a
            // grid cell that was cancelled.
            if (e.Cancel)
            {
                var dialogResult = MessageBox.Show(MSG_VALIDATION_ERRORS_ON_CLOSE, CAPTION_VALIDATION_ERRORS_ON_CLOSE_, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (dialogResult == DialogResult.Yes)
                {
                    e.Cancel = false;
                }
                else
                {
                    // Close stays cancelled and the unsaved-changes question is not asked.
                    return;
                }
            }
            // Unsaved means different from the baseline; answering No closes without saving.
            if (!DataSourceUnchanged())
            {
                var dialogResult = MessageBox.Show(MSG_SAVE_CHANGES, MSG_SAVE_FIRST, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (dialogResult == DialogResult.Yes)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Requires at least two snapshots; the menu is enabled only after a snapshot beyond the
        /// baseline was recorded. With [B, S1, S2], the grid shows a copy of S1 and the list
        /// becomes [B, S1]; a second undo shows B and disables both items.
        /// </summary>
        private void miUndo_Click(object sender, EventArgs e)
        {
            var count = _lstPreviousStates.Count;
            // A copy is bound so later edits change the copy and not the stored snapshot.
            var bindingSource = new BindingSource { DataSource = _lstPreviousStates[count - 2].Copy() };
            dgUserPorts.DataSource = bindingSource;
            _lstPreviousStates.RemoveAt(_lstPreviousStates.Count - 1);
            // Passing true keeps the restored state from being pushed again.
            UpdateMenuItemEnabling(true);
        }

        /// <summary>
        /// Opening the File menu commits a pending cell edit, so Save, Merge and Refresh act on the
        /// edited value.
        /// </summary>
        private void toolStrip_Clicked(object sender, EventArgs e)
        {
            dgUserPorts.EndEdit();
        }

        /// <summary>
        /// Deletes every row that has a selected cell and records each deleted name for the next
        /// save. A failure on one row is shown and logged and the rest are still deleted.
        /// </summary>
        private void miDelete_Click(object sender, EventArgs e)
        {
            // Commits a pending edit first so the names and indexes read below are the committed
            // ones.
            dgUserPorts.EndEdit();

            var iSelectedRows = new List<int>();
            foreach (DataGridViewCell dgCell in dgUserPorts.SelectedCells)
            {
                if (!iSelectedRows.Contains(dgCell.RowIndex)) iSelectedRows.Add(dgCell.RowIndex);
            }

            // Highest index first, so removing a row does not shift the indexes of rows still to
            // be removed: with rows 1 and 3 selected, row 3 goes before row 1.
            foreach (var row in iSelectedRows.OrderByDescending(r => r))
            {
                try
                {
                    _deletedUsers.Add(dgUserPorts.Rows[row].Cells[DT_COLUMN_USER_NAME].Value.ToString());
                    // The row is removed from the bound list, as .NET's Rows.RemoveAt does; Mono's
                    // removes only the grid row and leaves it in the DataTable.
                    ((BindingSource)dgUserPorts.DataSource).RemoveAt(row);
                }
                catch (Exception invalidDeleteEx)
                {
                    MessageBox.Show(string.Format(MSG_INVALID_DELETE, invalidDeleteEx.Message), CAPTION_DELETE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    _logger.LogException(invalidDeleteEx);
                }
            }
            UpdateMenuItemEnabling(false);
        }

        private void miMerge_Click(object sender, EventArgs e)
        {
            var mergeDoc = new XmlDocument();
            if (_openFileDialog.ShowDialog() == DialogResult.OK && File.Exists(_openFileDialog.FileName))
            {
                _openFileDialog.InitialDirectory = _openFileDialog.FileName;
                mergeDoc.Load(_openFileDialog.FileName);
            }
            // Runs even when the dialog was cancelled, with an empty document, so the user gets
            // the no-users warning.
            MergeUserManagerXml(mergeDoc);
        }

        private void unregisterAllToolBarMenu_Click(object sender, EventArgs e)
        {
            var dlgResult = MessageBox.Show(MSG_UNREGISTER_ALL, CAPTION_UNREGISTER_PORTS, MessageBoxButtons.YesNo,
                MessageBoxIcon.Exclamation);
            if (dlgResult == DialogResult.Yes)
            {
                // Frees the ports of the grid rows only, after the user confirms; failures are
                // reported per port by UnregisterPort.
                UnregisterAllPorts();
                MessageBox.Show(MSG_UNREGISTER_COMPLETE);
            }
        }

        private void unregisterSingleUserToolBarMenu_Click(object sender, EventArgs e)
        {
            var unregisterUserPort = new UnregisterUserPort();
            // Each request from the window frees one reservation; errors show this form's message
            // and are logged.
            unregisterUserPort.OnUnregisterRequested += UnregisterPort;
            unregisterUserPort.Show();
        }

        /// <summary>
        /// Reloads the grid from the file. Answering Yes to the save question returns without
        /// reloading so the user can save first; No discards unsaved edits.
        /// </summary>
        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!DataSourceUnchanged())
            {
                var dialogResult = MessageBox.Show(MSG_SAVE_CHANGES, MSG_SAVE_FIRST, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (dialogResult == DialogResult.Yes)
                {
                    return;
                }
            }

            // Both are rebuilt by InitializeDataGrid, so they are emptied first; otherwise the old
            // baseline would stay first and the ports would be added twice.
            _integrationServicePorts.Clear();
            _lstPreviousStates.Clear();

            var userPortsDocument = new XmlDocument();
            userPortsDocument.Load(_sUserPortsFilePath);
            InitializeDataGrid(userPortsDocument);

            // The reloaded grid equals the new baseline, so this disables Save and Undo.
            UpdateMenuItemEnabling(false);
        }

        #endregion //Event Handlers
    }

}
