using System.Configuration.Install;
using System.ServiceProcess;

namespace inMobilusHostingService
{
    static class Program
    {
        /// <summary>
        /// Główny punkt wejścia dla aplikacji.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new HostingService() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
