/*
 * Shows one licence as a row with a name, a validity label and a check box, and reports check-box
 * clicks through OnLicenceChanged. The constructor derives the display values from a
 * ClE_LicenceElement. The licence stays referenced, so Id and LicenceType read through to it and
 * each event argument carries it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using telsaVan.Entity;
using telsaVan.Resources;

namespace telsaVan.View
{
    /// <summary>
    ///     Interaction logic for UC_DeviceUserLicences.xaml
    /// </summary>
    public partial class UC_DeviceUserLicences : UserControl
    {
        #region Constructors

        public UC_DeviceUserLicences(ClE_LicenceElement vrpLicence)
        {
            InitializeComponent();
            this.DataContext = this;
            vrcLicence = vrpLicence;

            // A null Due date shows a fixed label in place of a date. Otherwise the date is
            // formatted in the current culture's short date form.
            Valid = vrpLicence.Due == null ? "lic. ciągła" : vrpLicence.Due.Value.ToShortDateString();
            Name = vrpLicence.LicenceName;
            txtName.Text = Name;
            Status = vrpLicence.UsedStatus;
            // Status -1 shows the box checked but disabled, with a tooltip saying it awaits
            // deactivation. Status 0 shows it unchecked and 1 checked. Any other value leaves
            // Checked at its default of false with the box enabled.
            switch (Status)
            {
                case -1:
                    Checked = true;
                    chkStatus.IsEnabled = false;
                    chkStatus.ToolTip = "Oczekuje na dezaktywację.";
                    break;
                case 0:
                    Checked = false;
                    break;
                case 1:
                    Checked = true;
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Constants

        #endregion

        #region Structures

        #endregion

        #region Delegates and Interfaces

        #endregion

        #region Variables

        private ClE_LicenceElement vrcLicence;

        #endregion

        #region Methods

        #region Public Methods

        #endregion

        #region Private Methods

        #endregion

        #endregion

        #region Events

        public event LicenceChanged OnLicenceChanged;

        #endregion

        #region Properties

        public bool Checked { get; set; }

        public String Name { get; set; }

        public String Valid { get; set; }

        public short Status { get; set; }

        public Int32 Id
        {
            get
            {
                return vrcLicence.Id;
            }
        }

        public Int32 LicenceType
        {
            get
            {
                return vrcLicence.LicenceType;
            }
        }

        #endregion

        #region Events

        private void chkStatus_Click(object sender, RoutedEventArgs e)
        {
            // Click is raised after the check box toggles, so IsChecked holds the new state and
            // WasChecked is set to its opposite, the state before the click. For example, ticking
            // an unchecked licence sends WasChecked false.
            if (chkStatus.IsChecked.Value)
            {
                OnLicenceChanged(this, new Cl_LicenceEventArgs(vrcLicence) { WasChecked = false });
            }
            else
            {
                OnLicenceChanged(this, new Cl_LicenceEventArgs(vrcLicence) { WasChecked = true });
            }
        }

        #endregion
    }
}
