/*
 * Displays one licence entry as a row of text fields (name, total, used and remaining counts,
 * status and expiry date), all filled once in the constructor from a ClE_LicenceElement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using telsaVan.Entity;
using telsaVan.Utilities;

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for UC_LicenceElement.xaml
    /// </summary>
    public partial class UC_LicenceElement : UserControl
    {
        public UC_LicenceElement(ClE_LicenceElement vrpLicence)
        {
            InitializeComponent();
            txtName.Text = vrpLicence.LicenceName;
            // An Amount of zero or less counts as unlimited, and all three counts then show the
            // infinity sign U+221E with a tooltip; e.g. Amount 10 with Used 4 shows 10, 4 and 6.
            if (vrpLicence.Amount > 0)
            {
                txtOverall.Text = vrpLicence.Amount.ToString();
                txtUsed.Text = vrpLicence.Used.ToString();
                txtRest.Text = (vrpLicence.Amount - vrpLicence.Used).ToString();
            }
            else
            {
                txtOverall.Text = Char.ConvertFromUtf32(0x221E);
                txtOverall.ToolTip = "Liczba nieograniczona";
                txtUsed.Text = Char.ConvertFromUtf32(0x221E);
                txtUsed.ToolTip = "Liczba nieograniczona";
                txtRest.Text = Char.ConvertFromUtf32(0x221E);
                txtRest.ToolTip = "Liczba nieograniczona";
            }
            txtStatus.Text = vrpLicence.StatusName;
            // A null Due means a continuous licence; a set date appears in the current culture's
            // short date format.
            txtDate.Text = !vrpLicence.Due.HasValue ? "lic. ciągła" : vrpLicence.Due.Value.ToShortDateString();
        }
    }
}
