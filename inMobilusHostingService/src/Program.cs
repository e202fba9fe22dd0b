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

            // Once the service has stopped, the process ends, as under Windows when Main returns.
            // Under mono-service the background threads (the maintenance pipe) would be aborted
            // instead, and their error reports would hang the exit.
            System.Environment.Exit(0);
        }
    }
}
