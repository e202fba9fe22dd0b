using telsaVan.Resources;

namespace telsaVan.View
{
    /// <summary>
    /// Metoda obsługi delegata pozwalającego na powółanie się na postęp pobierania plików
    /// </summary>
    public delegate void UpdateProgressCallback();
    /// <summary>
    /// Delegat informujący o zmianie licencji
    /// </summary>
    /// <param name="sender">wysyłający informację</param>
    /// <param name="e">przekazywane dane</param>
    public delegate void LicenceChanged(object sender, Cl_LicenceEventArgs e);
}
