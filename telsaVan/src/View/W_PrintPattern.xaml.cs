/*
 * Dialog for creating or editing one print pattern, acting as the I_PrintPattern view for a
 * ClM_PrintLayout manager created with this window. The manager reads and writes the form through
 * the Pattern properties. It fills them on load when an id is given, checks them on save, then
 * stores them. A pattern id of 0 means a new pattern, and any other id means an edit of that
 * pattern.
 */
using System;
using System.Windows;
using telsaVan.Business;
using telsaVan.Interface;
using telsaVan.Utilities;
using System.Windows.Forms;

namespace telsaVan.View
{
    public partial class W_PrintPattern : Window, I_PrintPattern
    {
        #region variables

        int vrcPatternId;
        ClM_PrintLayout vrcManager;

        #endregion

        #region properties

        public int PatternID
        {
            get { return vrcPatternId; }
        }

        public string PatternName
        {
            get
            {
                return txtName.Text;
            }
            set
            {
                txtName.Text = value;
            }
        }

        /// <summary>
        /// The getter needs a selected item whose value text parses as a short. With no selection
        /// or a non-numeric value it throws.
        /// </summary>
        public short PatternType
        {
            get
            {
                return short.Parse(cmbPatternType.SelectedValue.ToString());
            }
            set
            {
                cmbPatternType.SelectedValue = value;
            }
        }

        public string PatternPath
        {
            get
            {
                return txtPath.Text;
            }
            set
            {
                txtPath.Text = value;
            }
        }
        #endregion

        #region constructors

        /// <summary>
        /// A new pattern keeps id 0, which later makes save pass operation type 0.
        /// </summary>
        public W_PrintPattern()
        {
            InitializeComponent();
            vrcManager = new ClM_PrintLayout(this);
            Owner = System.Windows.Application.Current.MainWindow;
            vrcPatternId = 0;
        }

        public W_PrintPattern(int vrpPrintLayoutId)
        {
            InitializeComponent();
            txtDialogHeader.Text = "Edytuj wzorzec wydruku";
            vrcManager = new ClM_PrintLayout(this);
            Owner = System.Windows.Application.Current.MainWindow;
            // The id is assigned before FillForm, so PatternID already returns it while the
            // manager loads data.
            vrcPatternId = vrpPrintLayoutId;
            FillForm();
        }

        #endregion

        #region events

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved and the window stays open when the manager reports the form as
            // incorrect.
            if (PrintLayoutValidate())
            {
                int vrlOperationType;

                // Operation type 0 means insert and 1 means update, chosen from whether the window
                // was opened with an id.
                if (vrcPatternId == 0)
                {
                    vrlOperationType = 0;
                }
                else
                {
                    vrlOperationType = 1;
                }
                vrcManager.SavePrintLayoutToDatabase(vrlOperationType);
                Close();
            }
        }

        private void brdArchiveLbl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void imgPath_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                OpenFileDialog vrlFileDialog = new OpenFileDialog();
                vrlFileDialog.Filter = "Shockwave Flash Object (*.swf)|*.swf|All Files (*.*)|*.*";

                // The WinForms dialog is given this WPF window as its owner through a Win32 window
                // wrapper. The path text changes only when the user confirms with OK.
                if(vrlFileDialog.ShowDialog(Cl_BrowseDialog.GetIWin32Window(this)) == System.Windows.Forms.DialogResult.OK)
                {
                    txtPath.Text = vrlFileDialog.FileName;
                }
            }
            catch (Exception exception)
            {
                Cl_Common.DisplayError(exception);
            }
        }
#endregion
        #region helpers

        private Boolean PrintLayoutValidate()
        {
            return vrcManager.IsPrintLayoutCorrect();
        }

        private void FillForm()
        {
            vrcManager.LoadDatasToFillForm();
        }
        #endregion
    }
}
