/*
 * Builds one text-question element for a survey. On confirm, both fields must be filled, the key
 * is normalized by PrepareKey, and PrepareXML turns the fields, radio buttons and checkbox into a
 * one-element XML string. That string is wrapped in a UC_SurveyElement and passed to the owning
 * W_Survey. Errors are shown through error styles and a W_Dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using telsaVan.Utilities;

namespace telsaVan.View
{
	/// <summary>
	/// Interaction logic for W_Text.xaml
	/// </summary>
	public partial class W_Text : Window
	{
		public W_Text()
		{
			this.InitializeComponent();
		}

		#region EVENTS
		private void brdDialogLbl_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			this.DragMove();
		}

		private void btnConfirm_Click( object sender, RoutedEventArgs e )
		{
			String originalKey = txtFormKey.Text;
			// Resetting both styles first clears highlighting left by an earlier failed attempt.
			txtFormKey.Style = ( Style )this.FindResource( "stlInput" );
			txtQuestion.Style = ( Style )this.FindResource( "stlInput" );
			try
			{
				if( !String.IsNullOrEmpty( txtFormKey.Text ) &&
					!String.IsNullOrEmpty( txtQuestion.Text ) )
				{
					txtFormKey.Text = PrepareKey( txtFormKey.Text );
					// The owner of this window must be a W_Survey.
					UC_SurveyElement uc_SurveyElement = new UC_SurveyElement( this.PrepareXML() );

					( ( W_Survey )this.Owner ).AddSurveyElement( uc_SurveyElement );

					this.Close();
				}
				else
				{
					if( String.IsNullOrEmpty( txtFormKey.Text ) )
					{
						txtFormKey.Style = ( Style )this.FindResource( "stlInputError" );
					}
					if( String.IsNullOrEmpty( txtQuestion.Text ) )
					{
						txtQuestion.Style = ( Style )this.FindResource( "stlInputError" );
					}

					W_Dialog w_Dialog = new W_Dialog( E_DialogType.Error, "Pola 'klucz' oraz 'pytanie' są obowiązkowe.", "Błąd" );
					w_Dialog.ShowDialog();
				}
			}
			catch( System.FormatException ex )
			{
				// A FormatException may come after the key box already holds the prepared key, so
				// the typed key is put back.
				txtFormKey.Text = originalKey;
				txtFormKey.Style = ( Style )this.FindResource( "stlInputError" );

				W_Dialog w_Dialog = new W_Dialog( E_DialogType.Error, ex.Message, "Błąd" );
				w_Dialog.ShowDialog();
			}
			catch( Exception ex )
			{
				telsaVan.Utilities.Cl_Common.DisplayError( ex );
			}
		}
		#endregion

		#region METHODS
		private String PrepareXML()
		{
			XmlElement xmlElement;
			XmlDocument xmlDocument = new XmlDocument();

			// With neither radio button checked, an empty string is returned.
			if( rdbOne.IsChecked.Value )
			{
				xmlElement = xmlDocument.CreateElement( "text" );
			}
			else if( rdbMulti.IsChecked.Value )
			{
				xmlElement = xmlDocument.CreateElement( "textarea" );
			}
			else
			{
				return "";
			}

			xmlElement.SetAttribute( "desc", txtQuestion.Text );
			xmlElement.SetAttribute( "name", txtFormKey.Text );

			if( chkRequired.IsChecked.Value )
			{
				xmlElement.SetAttribute( "required", "1" );
			}
			else
			{
				xmlElement.SetAttribute( "required", "0" );
			}

			xmlDocument.AppendChild( xmlElement );
			return xmlDocument.OuterXml;
		}
		
		/// <summary>
		/// Rejects keys that start with "xml" in any case, with a digit or with punctuation, then
		/// turns each character that is not a letter or digit into an underscore, e.g. "my key-1"
		/// becomes "my_key_1". The key must be non-empty, since its first character is read
		/// directly.
		/// </summary>
		internal static String PrepareKey( String vrpCurrKey )
		{
			if( vrpCurrKey.StartsWith( "xml", StringComparison.OrdinalIgnoreCase ) )
			{
				throw new FormatException( "Klucz nie może zaczynać się od znaków 'xml'" );
			}

			int number;
			if( int.TryParse( vrpCurrKey[0].ToString(), out number ) )
			{
				throw new FormatException( "Klucz nie może zaczynać się od cyfry" );
			}

			if( Char.IsPunctuation( vrpCurrKey[0] ) )
			{
				throw new FormatException( "Klucz nie może zaczynać się od znaku specjalnego" );
			}

			for( int i = 0; i < vrpCurrKey.Length; i++ )
			{
				if( !Char.IsLetterOrDigit( vrpCurrKey[i] ) )
				{
					// Replace swaps all occurrences of that character at once without changing the
					// length, so the indexes stay valid for the rest of the loop.
					vrpCurrKey = vrpCurrKey.Replace( vrpCurrKey[i], '_');
				}
			}

			return vrpCurrKey;
		}
		#endregion

	}
}
