/*
 * Dialog for defining one checkbox survey element. On confirm, it checks that the key and question
 * are filled in and normalizes the key. It then builds a one-element XML string from the inputs,
 * wraps it in a UC_SurveyElement, passes it to the owning W_Survey and closes. Empty fields or a
 * rejected key are highlighted with the error style and reported in a W_Dialog, leaving the window
 * open for correction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml;
using telsaVan.Utilities;

namespace telsaVan.View
{
    public partial class W_Checkbox : Window
    {
        public W_Checkbox()
        {
            InitializeComponent();
        }

        private void brdDialogLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Kept so the FormatException handler can put back exactly what the user typed.
            string oldFormKey = txtFormKey.Text;

            // Reset to normal style
            txtFormKey.Style = (Style)FindResource("stlInput");
            // Styles are reset first so highlighting from an earlier failed attempt is cleared.
            txtQuestion.Style = (Style)FindResource("stlInput");

            try
            {
                if (!String.IsNullOrEmpty(txtFormKey.Text) && !String.IsNullOrEmpty(txtQuestion.Text))
                {
                    // Validate the keys
                    txtFormKey.Text = PrepareKey(txtFormKey.Text);

                    // PrepareXML reads txtFormKey.Text, so it must run after the normalized key
                    // has been written back. The owner must be a W_Survey; any other failure here
                    // goes to the generic handler.
                    UC_SurveyElement uc = new UC_SurveyElement(PrepareXML());
                    ((W_Survey)this.Owner).AddSurveyElement(uc);
					
                    this.Close();
                }
                else
                {
                    if (String.IsNullOrEmpty(txtFormKey.Text))
                    {
                        txtFormKey.Style = (Style)FindResource("stlInputError");
                    }
                    if (String.IsNullOrEmpty(txtQuestion.Text))
                    {
                        txtQuestion.Style = (Style)FindResource("stlInputError");
                    }
                    W_Dialog wD = new W_Dialog(E_DialogType.Error, "Pola 'klucz' oraz 'pytanie' są obowiązkowe.", "Błąd");
                    wD.ShowDialog();
                }
            }
            catch (FormatException ex)
            {
                txtFormKey.Style = (Style)FindResource("stlInputError");
                txtFormKey.Text = oldFormKey;

                W_Dialog wD = new W_Dialog(E_DialogType.Error, ex.Message, "Błąd");
                wD.ShowDialog();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        private string PrepareXML()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlCheckbox = xmlDoc.CreateElement("checkbox");

            xmlCheckbox.SetAttribute("desc", txtQuestion.Text);
            xmlCheckbox.SetAttribute("name", txtFormKey.Text);
            if (chkRequired.IsChecked.Value)
            {
                xmlCheckbox.SetAttribute("required", "1");
            }
            else
            {
                xmlCheckbox.SetAttribute("required", "0");
            }

            xmlDoc.AppendChild(xmlCheckbox);

            // For example, question "Agree?", key "opt_1" and Required checked give <checkbox
            // desc="Agree?" name="opt_1" required="1" />.
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Expects a non-empty key, which the caller guarantees. It rejects keys that start with
        /// "xml" in any case, with a digit or with punctuation. Any other character that is not a
        /// letter or digit becomes '_', so " a-b" turns into "_a_b".
        /// </summary>
        internal static string PrepareKey(string vrpCurrKey)
        {
            if (vrpCurrKey.StartsWith("xml", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("Klucz nie może zaczynać się od znaków 'xml'");
            }

            int tempNr;
            if (Int32.TryParse(vrpCurrKey[0].ToString(), out tempNr))
            {
                throw new FormatException("Klucz nie może zaczynać się od cyfry");
            }

            if (Char.IsPunctuation(vrpCurrKey[0]))
            {
                throw new FormatException("Klucz nie może zaczynać się od znaku specjalnego");
            }

            for (int i = 0; i < vrpCurrKey.Length; i++)
            {
                if (!char.IsLetterOrDigit(vrpCurrKey[i]))
                {
                    // Replace swaps every occurrence of that character at once and keeps the
                    // length, so index i stays aligned.
                    vrpCurrKey = vrpCurrKey.Replace(vrpCurrKey[i], '_');
                }
            }

            return vrpCurrKey;
        }
    }
}
