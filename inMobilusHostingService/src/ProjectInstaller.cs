using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace inMobilusHostingService
{
    /// <summary>
    /// Klasa odpowiedziana za instalowanie usługi i projektu
    /// </summary>
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// Konstruktor.  Metoda InitializeComponent przesyła obiekty instalacji do kolekcji Installers.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
