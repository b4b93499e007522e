using System;

namespace BrateVex.Pub.Integration
{
    /// <summary>
    /// Raised by the framework when a plug-in needs the next document number. The plug-in names the
    /// document control and whether its settings are kept per partner; the handler answers with
    /// NextDocumentNumber.
    /// </summary>
    public class IntegrationConfigurationEventArgs : EventArgs
    {
        public delegate void IntegrationConfigurationEvtHandler(object sender, IntegrationConfigurationEventArgs e);

        public bool PartnerLevelSettings { get; set; }
        public string NextDocumentControl { get; set; }
        public string NextDocumentNumber { get; set; }
    }
}
