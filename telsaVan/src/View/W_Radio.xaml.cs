/*
 * Edits one choice question in a dialog of UC_RadioItem rows, each holding an option key and
 * description, and turns it into an XML fragment for the owner window. AddRadioItem and
 * RemoveRadioItem add and drop rows, resizing the window and canvas by 28 per row. On confirm,
 * Validate checks the question and form key, drops blank rows, normalizes keys through PrepareKey
 * and refills vrcOptions. Only if it passes does SaveElement call PrepareXML, which reads
 * vrcOptions, so Validate must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Utilities;
using System.Xml;

namespace telsaVan.View
{
    /// <summary>
    /// Logika interakcji dla klasy W_Radio.xaml
    /// </summary>
    public partial class W_Radio : Window
    {
        /// <summary>
        /// Option key to description pairs, rebuilt on every Validate call and read by PrepareXML;
        /// Dictionary.Add rejecting an existing key is how duplicate option keys are found.
        /// </summary>
        private Dictionary<string, string> vrcOptions = new Dictionary<string, string>();
        public W_Radio()
        {
            InitializeComponent();
            UC_RadioItem vrlRadioItem = new UC_RadioItem();
            this.stkElements.Children.Add(vrlRadioItem);
        }

        private void brdDialogLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        public void AddRadioItem()
        {
            Boolean vrlIsCorrect = true;
            // A new row is refused while any row is fully blank (key and description both empty),
            // so this path never creates a second blank row.
            List<UC_RadioItem> vrlRadios = this.stkElements.Children.OfType<UC_RadioItem>().ToList();
            foreach (UC_RadioItem uc in vrlRadios)
            {
                if (String.IsNullOrEmpty(uc.txtDesc.Text) && String.IsNullOrEmpty(uc.txtKey.Text)) 
                {
                    vrlIsCorrect = false;                
                }            
            }
            if (!vrlIsCorrect)
                return;

            // Each row is 28 units tall; window and canvas grow and shrink together by this step
            // on every add and remove so the layout follows the row count.
            this.Height = this.Height + 28; ;
            this.cnvContent.Height = this.cnvContent.Height + 28; ;
            UC_RadioItem vrlRadioItem = new UC_RadioItem();
            this.stkElements.Children.Add(vrlRadioItem);
        }

        public void RemoveRadioItem(UC_RadioItem vrpRadioItem)
        {
            // Children.Count counts every child of the panel. Above two children, a row with both
            // fields filled is removed outright.
            if (this.stkElements.Children.Count > 2 && !String.IsNullOrEmpty(vrpRadioItem.txtKey.Text) && !String.IsNullOrEmpty(vrpRadioItem.txtDesc.Text))
            {
                this.stkElements.Children.Remove(vrpRadioItem);
                this.Height = this.Height - 28; ;
                this.cnvContent.Height = this.cnvContent.Height - 28; ;
            }
            else if (this.stkElements.Children.Count == 2)
            {
                // With exactly two children the row is kept and only cleared, if either field
                // holds text.
                if (!String.IsNullOrEmpty(vrpRadioItem.txtKey.Text) || !String.IsNullOrEmpty(vrpRadioItem.txtDesc.Text))
                {
                    vrpRadioItem.txtKey.Text = "";
                    vrpRadioItem.txtDesc.Text = "";
                }
            }
            else if (this.stkElements.Children.Count > 2)
            {
                // Reached above two children when only one field is filled; such a row is removed
                // too, while a fully blank row is never removed here.
                if (!String.IsNullOrEmpty(vrpRadioItem.txtKey.Text) || !String.IsNullOrEmpty(vrpRadioItem.txtDesc.Text))
                {
                    this.stkElements.Children.Remove(vrpRadioItem);
                    this.Height = this.Height - 28; ;
                    this.cnvContent.Height = this.cnvContent.Height - 28; ;
                }
            }
        
        }
        
        /// <summary>
        /// Returns false on any problem but keeps checking, so every faulty row is marked in one
        /// pass. Side effects: blank rows are removed, the form key and accepted option keys are
        /// rewritten in normalized form.
        /// </summary>
        private Boolean Validate()
        {
            try
            {
                Boolean vrlIsCorrect = true;
                this.vrcOptions.Clear();

                if (String.IsNullOrEmpty(this.txtQuestion.Text))
                {
                    vrlIsCorrect = false;
                }

                if (!String.IsNullOrEmpty(this.txtFormKey.Text))
                {
                    // A FormatException from PrepareKey here falls to the outer catch, which shows
                    // the message and returns false.
                    this.txtFormKey.Text = PrepareKey(this.txtFormKey.Text);

                    // The loop walks a copied list, so removing a blank row from Children inside
                    // it does not disturb iteration.
                    List<UC_RadioItem> vrlRadios = this.stkElements.Children.OfType<UC_RadioItem>().ToList();
                    // check radios 
                    foreach (UC_RadioItem uc in vrlRadios)
                    {
                        // Clears an error style left by an earlier attempt.
                        uc.txtKey.Style = (Style)this.FindResource("stlInput");
                        if (String.IsNullOrEmpty(uc.txtDesc.Text) && String.IsNullOrEmpty(uc.txtKey.Text))
                        {
                            this.stkElements.Children.Remove(uc);
                            this.Height = this.Height - 28;
                            this.cnvContent.Height = this.cnvContent.Height - 28;
                            continue;
                        }
                        if (!String.IsNullOrEmpty(uc.txtDesc.Text) && !String.IsNullOrEmpty(uc.txtKey.Text))
                        {
                            String vrlCurrKey = uc.txtKey.Text;
                            try
                            {
                                // Example: 'my key' becomes 'my_key'. The box then shows the
                                // normalized key, which is also the dictionary key and the XML
                                // element name.
                                uc.txtKey.Text = PrepareKey(uc.txtKey.Text);
                                vrcOptions.Add(uc.txtKey.Text, uc.txtDesc.Text);
                           
                            }
                            catch (FormatException e)
                            {
                                uc.txtKey.Style = (Style)this.FindResource("stlInputError");
                                vrlIsCorrect = false;
                                // The typed text is restored so the user can correct what they
                                // entered.
                                uc.txtKey.Text = vrlCurrKey;
                                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, e.Message, "Błąd");
                                vrlDialog.ShowDialog();
                                continue;
                            }
                            catch (ArgumentException)
                            {
                                // An earlier row produced the same normalized key, e.g. 'a b' and
                                // 'a-b' both become 'a_b'.
                                uc.txtKey.Style = (Style)this.FindResource("stlInputError");
                                vrlIsCorrect = false;
                                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, String.Format("Klucz \'{0}\' został już dodany.", uc.txtKey.Text), "Klucz nieunikalny");
                                vrlDialog.ShowDialog();
                                continue;
                            }
                        }
                        else 
                        {
                            // Only one field is filled: the row fails validation but stays.
                            vrlIsCorrect = false;
                        }
                    }
                }
                else
                {
                    vrlIsCorrect = false;
                }

                return vrlIsCorrect;
            }
            catch (Exception e) {
                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, e.Message, "Błąd");
                vrlDialog.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// On any exception the error is shown and the dialog stays open; otherwise the element
        /// goes to the owning W_Survey and the dialog closes.
        /// </summary>
        private void SaveElement()
        {
            try
            {
                String vrlXML = this.PrepareXML();
                UC_SurveyElement vrlSurveyElement = new UC_SurveyElement(vrlXML);
                (this.Owner as W_Survey).AddSurveyElement(vrlSurveyElement);
                this.Close();
            }
            catch (Exception e) 
            {
                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Error, e.Message, "Błąd");
                vrlDialog.ShowDialog();
            }
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (this.Validate())
            {
                this.SaveElement();
            }
        }

        private String PrepareXML()
        {
            XmlElement vlrRootNode;
            XmlDocument vrlXmlDoc = new XmlDocument();

            // The root element name records the chosen display type; with neither option checked
            // an empty string is returned.
            if (this.rdbList.IsChecked.Value)
                vlrRootNode = vrlXmlDoc.CreateElement("select");
            else if (this.rdbRadio.IsChecked.Value)
                vlrRootNode = vrlXmlDoc.CreateElement("radio");
            else return "";

            vlrRootNode.SetAttribute("desc", this.txtQuestion.Text);
            vlrRootNode.SetAttribute("name", this.txtFormKey.Text);
            if (this.chkRequired.IsChecked.Value)
                vlrRootNode.SetAttribute("required", "1");
            else
                vlrRootNode.SetAttribute("required", "0");

            foreach (KeyValuePair<String, String> kp in this.vrcOptions)
            {
                // Each option becomes a child element named by its key with the description as
                // text, e.g. <my_key>Yes</my_key>, which is why PrepareKey must yield a legal XML
                // name.
                XmlElement vlrChildNode = vrlXmlDoc.CreateElement(kp.Key);
                vlrChildNode.InnerText = kp.Value;
                vlrRootNode.AppendChild(vlrChildNode);
            }

            vrlXmlDoc.AppendChild(vlrRootNode);

            return vrlXmlDoc.OuterXml;
        }

        /// <summary>
        /// Expects a non-empty string because it reads vrpCurrKey[0]; callers check for empty
        /// first. Throws FormatException for a key starting with 'xml' in any case, a digit or
        /// punctuation, otherwise replaces each non letter or digit with '_'.
        /// </summary>
        internal static String PrepareKey(String vrpCurrKey) 
        {
            if (vrpCurrKey.StartsWith("xml", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("Klucz nie może zaczynać się od znaków 'xml'");
            }
            else
            {
                int vrlNumber;
                if (int.TryParse(vrpCurrKey[0].ToString(), out vrlNumber))
                {
                    throw new FormatException("Klucz nie może zaczynać się od cyfry");
                }
                // '_' counts as punctuation, so a leading underscore is rejected, while a leading
                // space or '+' is not punctuation and becomes '_' below.
                if (Char.IsPunctuation(vrpCurrKey[0]))
                {
                    throw new FormatException("Klucz nie może zaczynać się od znaku specjalnego");
                }

                for (int i = 0; i < vrpCurrKey.Length; i++)
                {
                    if (!Char.IsLetterOrDigit(vrpCurrKey[i]))
                    {
                        // Replace swaps every occurrence of that character at once and keeps the
                        // length, so the index stays valid. Example: 'a b-c' becomes 'a_b_c'.
                        vrpCurrKey = vrpCurrKey.Replace(vrpCurrKey[i], '_');
                    }
                }

                return vrpCurrKey;
            }
        }
    }
}
