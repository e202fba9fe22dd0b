/*
 * Shows one survey question, given as an XML fragment. It reads the name and desc attributes and
 * the element name of the document's first node into labels, and keeps both the raw XML and the
 * name as Key. Its delete icon asks the nearest W_Survey ancestor to remove it.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using telsaVan.Utilities;

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for UC_SurveyElement.xaml
    /// </summary>
    public partial class UC_SurveyElement
    {
        private readonly string vrcXml;
        private readonly string vrcKey;

        public UC_SurveyElement(string vrpXML)
        {
            InitializeComponent();
            vrcXml = vrpXML;
            //zaladowanie xml i wpisanie do labeli
            var doc = new XmlDocument();
            // With no resolver, no external references in the XML are fetched.
            doc.XmlResolver = null;
            doc.LoadXml(vrpXML);
            var nd = doc.FirstChild;
            // The first node must be an element with name and desc attributes; if either is
            // missing, the indexer returns null and the constructor throws.
            lblKey.Content = nd.Attributes["name"].Value;
            lblDesc.Content = nd.Attributes["desc"].Value;
            lblType.Content = nd.Name;
            vrcKey = nd.Attributes["name"].Value;
        }

        public string Xml
        {
            get { return vrcXml; }
        }

        public string Key
        {
            get { return vrcKey; }
        }

        private void imgDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //usuwam UC
            Cl_Common.FindParent<W_Survey>(this).RemoveSurveyItem(this);
        }
    }
}
