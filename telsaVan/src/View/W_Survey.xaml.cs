/*
 * Edits a survey definition in a draggable window. A positive id loads the stored survey and
 * rebuilds its name, anonymity flag and element list from the saved XML; otherwise the window
 * starts from an empty survey. Elements live as UC_SurveyElement items in a list box:
 * AddSurveyElement adds them and refuses duplicate keys, and RemoveSurveyItem takes them out. On
 * OK, PrepareKey turns the name into a key, the elements' XML is wrapped in a form element, and
 * the result is saved under the loaded survey's id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Utilities;

namespace telsaVan.View
{
	/// <summary>
	/// Interaction logic for W_Survey.xaml
	/// </summary>
	public partial class W_Survey
	{
		/// <summary>
		/// Survey loaded in the constructor, or a new empty one. Only its Id is read back when
		/// saving, so saving overwrites the loaded record.
		/// </summary>
		private readonly ClE_Survey vrcSurvey;

		public W_Survey(Int32 vrpSurveyId)
		{
			InitializeComponent();

			// An id of zero or below means a new survey, so nothing is loaded and the form stays
			// empty.
			if (vrpSurveyId > 0)
			{
				vrcSurvey = ClM_Survey.GetSurvey(vrpSurveyId);

				FillForm();
			}
			else
			{
				vrcSurvey = new ClE_Survey();
			}
		}
		#region Events

		private void btnCancel_Click(Object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void brdDeviceLbl_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void btnAdd_Click(Object sender, RoutedEventArgs e)
		{
			btnAdd.ContextMenu.IsOpen = true;
		}

		private void MenuItem_Click(Object sender, RoutedEventArgs e)
		{
			var wRadio = new W_Radio {Owner = this};
			wRadio.ShowDialog();
		}

		private void MenuItem_Click_1(Object sender, RoutedEventArgs e)
		{
			var wCheckbox = new W_Checkbox {Owner = this};
			wCheckbox.ShowDialog();
		}

		private void MenuItem_Click_2(Object sender, RoutedEventArgs e)
		{
			var wText = new W_Text {Owner = this};
			wText.ShowDialog();
		}

		public void AddSurveyElement(UC_SurveyElement vrpElement)
		{
			// Every element already in the list is checked, and a matching key throws before
			// anything is added.
			foreach (var element in lbxSurveyElements.Items.OfType<UC_SurveyElement>().ToList())
			{
				if (element.Key == vrpElement.Key)
				{
					throw new Exception("Istnieje już element ankiety o podanym kluczu");
				}
			}

			lbxSurveyElements.Items.Add(vrpElement);
		}

		private void btnOK_Click(Object sender, RoutedEventArgs e)
		{
			// The user's original text, restored by the FormatException handler.
			var tempTxtName = txtName.Text;

			try
			{
				txtName.Style = (Style) FindResource("stlInput");
				if (!String.IsNullOrEmpty(txtName.Text))
				{
					txtName.Text = PrepareKey(txtName.Text);
					var xmlDoc = new XmlDocument();
					var formElem = xmlDoc.CreateElement("form");

					formElem.SetAttribute("name", txtName.Text);

					if (chkAnonymous.IsChecked.Value)
					{
						formElem.SetAttribute("anonymous", "1");
					}
					else
					{
						formElem.SetAttribute("anonymous", "0");
					}

					// Fragments are appended in list order, so the saved form keeps the order
					// shown. A fragment that is not well-formed makes the InnerXml setter throw.
					foreach (var element in lbxSurveyElements.Items.OfType<UC_SurveyElement>().ToList())
					{
						formElem.InnerXml += element.Xml;
					}

					xmlDoc.AppendChild(formElem);

					var uploadSurvey = new ClE_Survey();
					uploadSurvey.XML = xmlDoc.OuterXml;
					uploadSurvey.CustomerId = 0;
					uploadSurvey.Note = String.Empty;
					// Fields that only matter for a filled-in survey get fixed values: no
					// customer, no visit, an empty note and a Unix-epoch date.
					uploadSurvey.RealisationDate = new DateTime(1970, 1, 1, 0, 0, 0);
					uploadSurvey.VisitId = 0;
					uploadSurvey.Id = vrcSurvey.Id;
					uploadSurvey.Name = txtName.Text;

					ClM_Survey.SaveSurvey(uploadSurvey);

					// The Id comes from vrcSurvey, so zero marks a survey created here and a
					// positive value marks an edit. Each case shows its own success message.
					if (uploadSurvey.Id == 0)
					{
						var dlgInfo = new W_Dialog(E_DialogType.Info, "Poprawnie zapisano ankietę.", "Sukces");
						dlgInfo.ShowDialog();
					}
					else if (uploadSurvey.Id > 0)
					{
						var dlgInfo = new W_Dialog(E_DialogType.Info, "Poprawnie edytowano ankietę.", "Sukces");
						dlgInfo.ShowDialog();
					}
					Close();
				}
				else
				{
					txtName.Style = (Style) FindResource("stlInputError");
					var dlgError = new W_Dialog(E_DialogType.Error, "Uzupełnij nazwę ankiety", "Brak nazwy");
					dlgError.ShowDialog();
				}
			}
			catch (FormatException fe)
			{
				txtName.Text = tempTxtName;
				var dlgError = new W_Dialog(E_DialogType.Error, fe.Message, "Błąd");
				dlgError.ShowDialog();
			}
			catch (Exception ce)
			{
				Cl_Common.DisplayError(ce);
			}
		}

		#endregion

		public void RemoveSurveyItem(UC_SurveyElement vrpElem)
		{
			lbxSurveyElements.Items.Remove(vrpElem);
		}

		private void FillForm()
		{
			var xmlDoc = new XmlDocument();

			xmlDoc.LoadXml(vrcSurvey.XML);

			// The root must carry a name attribute. The anonymous attribute is optional, and a
			// value other than "0" or "1" leaves the checkbox unchanged.
			txtName.Text = xmlDoc.DocumentElement.Attributes["name"].Value;

			if (xmlDoc.DocumentElement.Attributes["anonymous"] != null)
			{
				if (xmlDoc.DocumentElement.Attributes["anonymous"].Value == "0")
				{
					chkAnonymous.IsChecked = false;
				}
				else if (xmlDoc.DocumentElement.Attributes["anonymous"].Value == "1")
				{
					chkAnonymous.IsChecked = true;
				}
			}

			// Each child of the root becomes one element control built from its own XML, the
			// reverse of how btnOK_Click writes them.
			foreach (XmlElement xmlNode in xmlDoc.DocumentElement.ChildNodes)
			{
				var surveyElement = new UC_SurveyElement(xmlNode.OuterXml);
				lbxSurveyElements.Items.Add(surveyElement);
			}
		}

		/// <summary>
		/// Throws FormatException for a key starting with "xml" in any case, with a digit or with
		/// punctuation, then turns each non-letter, non-digit into an underscore. Replace swaps
		/// every occurrence at once and keeps the length, so "my survey!" becomes "my_survey_". An
		/// empty string fails at index 0, so btnOK_Click rejects it first.
		/// </summary>
		internal static String PrepareKey(String vrpCurrKey)
		{
			if (vrpCurrKey.StartsWith("xml", StringComparison.OrdinalIgnoreCase))
			{
				throw new FormatException("Klucz nie może zaczynać się od znaków 'xml'");
			}

			Int32 temp;
			if (Int32.TryParse(vrpCurrKey[0].ToString(), out temp))
			{
				throw new FormatException("Klucz nie może zaczynać się od cyfry");
			}

			if (Char.IsPunctuation(vrpCurrKey[0]))
			{
				throw new FormatException("Klucz nie może zaczynać się od znaku specjalnego");
			}

			for (var i = 0; i < vrpCurrKey.Length; i++)
			{
				if (!Char.IsLetterOrDigit(vrpCurrKey[i]))
				{
					vrpCurrKey = vrpCurrKey.Replace(vrpCurrKey[i], '_');
				}
			}

			return vrpCurrKey;
		}
	}
}
