/*
 * Describes how the Windows service is installed. Install tooling finds the class through its
 * attribute, and the constructor builds one process installer and one service installer and adds
 * both to Installers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace LanleTix
{
    #region - Installer -

        [RunInstaller(true)]
        public class ProjectInstaller : Installer
        {
            private System.ComponentModel.IContainer components;
            private System.ServiceProcess.ServiceProcessInstaller DranonoIntegrationSvcProcessInstaller;
            private System.ServiceProcess.ServiceInstaller DranonoIntegrationSvcServiceInstaller;

            public ProjectInstaller()
            {
                InitializeComponent();
            }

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
                DranonoIntegrationSvcProcessInstaller = new ServiceProcessInstaller();
                DranonoIntegrationSvcServiceInstaller = new ServiceInstaller();
                DranonoIntegrationSvcProcessInstaller.Account = ServiceAccount.LocalSystem;
                DranonoIntegrationSvcProcessInstaller.Password = null;
                DranonoIntegrationSvcProcessInstaller.Username = null;
                DranonoIntegrationSvcServiceInstaller.Description = "Provides connectivity between Transaction Manager and accounting systems";
                DranonoIntegrationSvcServiceInstaller.DisplayName = "Transaction Manager Integration Service";
                DranonoIntegrationSvcServiceInstaller.ServiceName = "Transaction Manager Integration Service";
                Installers.AddRange(new Installer[] { DranonoIntegrationSvcProcessInstaller, DranonoIntegrationSvcServiceInstaller });
            }
        }
    #endregion
}
