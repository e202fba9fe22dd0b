namespace inMobilusHostingService
{
    partial class ProjectInstaller
    {
        /// <summary>
        /// Wymagana zmienna projektanta.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        # region inMobilus
        private System.ServiceProcess.ServiceProcessInstaller HostingServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller HostingServiceServiceInstaller;
        # endregion

        /// <summary> 
        /// Wyczyść wszystkie używane zasoby.
        /// </summary>
        /// <param name="disposing">prawda, jeżeli zarządzane zasoby powinny zostać zlikwidowane; Fałsz w przeciwnym wypadku.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kod generowany przez Projektanta składników

        /// <summary> 
        /// Metoda wymagana do obsługi projektanta — nie należy modyfikować 
        /// jej zawartości w edytorze kodu.
        /// </summary>
        private void InitializeComponent()
        {
            this.HostingServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.HostingServiceServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // HostingServiceProcessInstaller
            // 
            this.HostingServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.HostingServiceProcessInstaller.Password = null;
            this.HostingServiceProcessInstaller.Username = null;
            // 
            // HostingServiceServiceInstaller
            // 
            this.HostingServiceServiceInstaller.Description = "Usługa hostująca dla programu inMobilus";
            this.HostingServiceServiceInstaller.DisplayName = "inMobilus serwer synchronizacji";
            this.HostingServiceServiceInstaller.ServiceName = "inMobilusService";
            this.HostingServiceServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.HostingServiceProcessInstaller,
            this.HostingServiceServiceInstaller});

        }

        #endregion
    }
}
