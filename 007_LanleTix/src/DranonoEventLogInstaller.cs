/*
 * Registers a Windows event log source and its custom log at install time, under the same source
 * and log names that DranonoIntegrationServiceEventLog writes to, so the two pairs must change
 * together.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;

namespace LanleTix
{
    [RunInstaller(true)]
    public class DranonoEventLogInstaller : System.Configuration.Install.Installer
    {
        private EventLogInstaller myEventLogInstaller;

        public DranonoEventLogInstaller()
        {
            myEventLogInstaller = new EventLogInstaller();

            myEventLogInstaller.Source = "Transaction Manager Integration Services";
            myEventLogInstaller.Log = "Transaction Manager On-Line Integration Services";

            Installers.Add(myEventLogInstaller);
        }
    }
}
