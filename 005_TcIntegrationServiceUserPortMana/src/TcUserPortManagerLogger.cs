/*
 * Appends timestamped lines to a log file named by date under a Log folder. The constructor reads
 * the tracing flag and base directory from app settings, falls back to the working directory, and
 * fixes the file path once. LogException always writes, while LogMessage writes only when tracing
 * is on. Both go through WriteLogEntry, which creates the folder if it is absent and then appends.
 */
namespace TcIntegrationServiceUserPortManager
{
    using BrateVex.Pub.Utils;
    using System;
    using System.IO;
    using System.Configuration;
    using System.Linq;

    internal class TcUserPortManagerLogger
    {
        #region Constants

        private const string SETTING_TRACING = "LogTracing";
        private const string SETTING_LOG_DIR = "LogDirectory";

        private const string FOLDER_LOG = @"Log\";
        private const string FILENAME_LOG = "TcUserPortMgrLog_{0}.txt";
        private const string LOG_HEADER = "<{0}>";
        #endregion

        #region Constructors

        public TcUserPortManagerLogger()
        {
            // A missing or unparsable setting leaves tracing false, because TryParse outputs false
            // when it fails.
            bool.TryParse(ConfigurationManager.AppSettings[SETTING_TRACING], out this._bTracing);

            if (ConfigurationManager.AppSettings[SETTING_LOG_DIR] != null && !string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[SETTING_LOG_DIR]))
            {
                this._sLogDir = ConfigurationManager.AppSettings[SETTING_LOG_DIR];
            }
            else
            {
                this._sLogDir = BrateVex.Pub.Utils.Utils.GetWorkingDir();
            }

            // A backslash separator is added only when the directory lacks a trailing slash, so
            // "C:\App" and "C:\App\" both become "C:\App\Log\".
            if (!this._sLogDir.Last().Equals('\\') && !this._sLogDir.Last().Equals('/'))
            {
                this._sLogDir += @"\"+FOLDER_LOG;
            }
            else
            {
                this._sLogDir += FOLDER_LOG;
            }

            // The date is taken once here, so an instance keeps writing to the same file after
            // midnight.
            this._sLogFile = string.Format("{0}{1}", _sLogDir, string.Format(FILENAME_LOG, DateTime.Now.ToString("MMddyyyy")));
        }

        #endregion Constructor

        private readonly bool _bTracing; //trace flag for logging messages
        private readonly string _sLogFile;
        private readonly string _sLogDir;

        #region Methods

        public void LogException(Exception ex)
        {
            this.WriteLogEntry(ex.ToString());
        }

        /// <summary>
        /// Logs the message in the file if tracing is enabled 
        /// </summary>
        public void LogMessage(string sMessage)
        {
            if (!this._bTracing)
            {
                return;
            }
            this.WriteLogEntry(sMessage);
        }

        /// <summary>
        /// Writes the input message to the log file along with the log header
        /// </summary>
        /// <param name="sMessage">message to be logged in the file</param>
        private void WriteLogEntry(string sMessage)
        {
            // The check runs on every write, so a folder deleted while the program runs is made
            // again.
            this.CreateLogDirectory();

            // Each entry is one line: the current time in angle brackets, a space, then the
            // message.
            sMessage = $"{string.Format(LOG_HEADER, DateTime.Now)} {sMessage}{Environment.NewLine}";
            File.AppendAllText(this._sLogFile, sMessage);
        }

        private void CreateLogDirectory()
        {
            if (!Directory.Exists(this._sLogDir))
            {
                Directory.CreateDirectory(this._sLogDir);
            }
        }
        #endregion
    }
}
