/*
 * Removes chosen categories of the program's database objects. After two confirmations, OK calls
 * the ClM_Uninstall removal for each checked box in a fixed order, invalidates the executable
 * configuration and ends the program's processes. Checking tables forces and locks the data and
 * settings boxes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using telsaVan.Utilities;


namespace telsaVan.View
{
	/// <summary>
	/// Interaction logic for W_Uninstall.xaml
	/// </summary>
	public partial class W_Uninstall : Window
	{
		public W_Uninstall()
		{
			this.InitializeComponent();
		}

		#region EVENTS
		/// <summary>
		/// Lets the user drag the window by pressing on this border.
		/// </summary>
		private void brdUninstallLbl_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			this.DragMove();
		}

		private void btnCancel_Click( object sender, RoutedEventArgs e )
		{
			this.Close();
		}

		private void btnOK_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				W_Dialog w_Question = new W_Dialog( E_DialogType.Question, "Czy chcesz kontynuować usuwanie zaznaczonych obiektów?", "Kontynuacja" );
				w_Question.ShowDialog();

				// Removal goes ahead only if the first question is accepted and the second, which
				// asks whether to abort, is declined.
				if( w_Question.DialogResult.Value )
				{
					W_Dialog w_DialogAlert = new W_Dialog( E_DialogType.Alert, "Usunięcie obiektów z bazy danych jest nieodwracalne, czy chcesz przerwać usuwanie?", "Potwierdź usunięcie" );
					w_DialogAlert.ShowDialog();

					if( !w_DialogAlert.DialogResult.Value )
					{
						// The wait cursor is cleared in finally, so an exception from a removal
						// step does not leave it set.
						Mouse.OverrideCursor = Cursors.Wait;

						if( this.chkTriggers.IsChecked.Value )
						{
							Business.ClM_Uninstall.RemoveTriggers();
						}

						if( chkProcedures.IsChecked.Value )
						{
							Business.ClM_Uninstall.RemoveProcedures();
						}

						if( chkData.IsChecked.Value )
						{
							Business.ClM_Uninstall.RemoveData();
						}

						if( this.chkSettings.IsChecked.Value )
						{
							Business.ClM_Uninstall.RemoveSettings();
						}

						// Tables are removed last, after data and settings, which
						// chkTables_Checked makes sure are selected whenever tables are.
						if( this.chkTables.IsChecked.Value )
						{
							Business.ClM_Uninstall.RemoveTables();
						}

						Mouse.OverrideCursor = null;
						W_Dialog w_DialogInfo = new W_Dialog( E_DialogType.Info, "Usunięto zanaczone obiekty, program zostanie zamknięty, a w przyszłości konieczna będzie ponowna konfiguracja", "Sukces" );
						w_DialogInfo.ShowDialog();
						// Runs after the user closes the success dialog, then every process named
						// "telsaVan" is killed, presumably including this one, so nothing after the
						// loop can be relied on to run.
						Business.ClM_Uninstall.InvalidateExeConfig();
						Process[] proceses = Process.GetProcessesByName( "telsaVan" );
						foreach( Process process in proceses )
						{
							process.Kill();
						}
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void chkTables_Checked( object sender, RoutedEventArgs e )
		{
			// Locking both boxes as checked means tables can never be removed while their data or
			// settings are kept; chkTables_Unchecked clears and unlocks them again.
			this.chkData.IsChecked = true;
			this.chkSettings.IsChecked = true;
			this.chkData.IsEnabled = false;
			this.chkSettings.IsEnabled = false;
		}

		private void chkTables_Unchecked( object sender, RoutedEventArgs e )
		{
			this.chkData.IsChecked = false;
			this.chkSettings.IsChecked = false;
			this.chkData.IsEnabled = true;
			this.chkSettings.IsEnabled = true;
		}

		#endregion
	}
}
