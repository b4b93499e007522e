using System.ServiceProcess;

namespace LanleTix
{
    static class Program
    {
        /// <summary>
        /// The service's entry point: the Windows service control manager (or mono-service) runs it.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new DranonoIntegrationService());
        }
    }
}
