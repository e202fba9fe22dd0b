/*
 * Sends a Hashtable to the server and returns the reply as a Hashtable. The table becomes JSON,
 * RC4Cipher turns that into text for the SOAP request element, and the envelope is POSTed to the
 * address from eltaVio's Cl_HttpCommunication.ServerAddress. The reply is parsed as XML and the
 * text of its last node is decoded from JSON. Exceptions from any step reach the caller.
 */
using System;
using System.Net;
using System.IO;
using JSON;
using System.Collections;
using System.Text;
using System.Xml;
using eltaVio.Utilities;

namespace telsaVan.Utilities
{
    public class Cl_HttpCommunication : IDisposable
    {
        #region definicja tablicy kodów znakowych
        static UTF8Encoding vrlEncoding = new UTF8Encoding();
#endregion
        private const String vrcEnvelopeBegining = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><SOAP-ENV:Body SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><tns:processRequest xmlns:tns=\"http://service.example/\"><request xsi:type=\"xsd:string\">";
        private const String vrcEnvelopeEnd = "</request></tns:processRequest></SOAP-ENV:Body></SOAP-ENV:Envelope>";

        public void Dispose()
        {
        }

        public static Hashtable SendMessageToServer(Hashtable vrpTable)
        {
            try 
	        {
                Hashtable vrlTable = new Hashtable();

                //Koduje tabelę do ciągu JSON
                String vrlJsonString = JSON.JSON.JsonEncode(vrpTable);

                //Buduje kopertę SOAP
                vrlJsonString = vrcEnvelopeBegining + RC4Cipher(vrlJsonString) + vrcEnvelopeEnd;

                WebRequest vrlWebRequest = WebRequest.Create(new Uri(eltaVio.Utilities.Cl_HttpCommunication.ServerAddress()));
                vrlWebRequest.Method = "POST";
                vrlWebRequest.ContentType = "text/xml;charset=UTF-8";


                // StreamWriter writes UTF-8 without a byte order mark, matching the charset in
                // ContentType. Disposing it closes the request stream before GetResponse is
                // called.
                using (StreamWriter vrlStreameWriter = new StreamWriter(vrlWebRequest.GetRequestStream()))
                {
                    vrlStreameWriter.WriteLine(vrlJsonString);
                    vrlStreameWriter.Close();
                }

                using (WebResponse vrlWebResponse = vrlWebRequest.GetResponse())
                {
                    if (vrlWebResponse != null)
                    {
                        using (StreamReader responseReader = new StreamReader(vrlWebResponse.GetResponseStream(), vrlEncoding))
                        {
                            String vrlResponse = responseReader.ReadToEnd();
                            XmlDocument vrlXmlDoc = new XmlDocument();
                            // With no resolver set, external DTDs and entities named in the reply
                            // are not fetched while parsing.
                            vrlXmlDoc.XmlResolver = null;
                            vrlXmlDoc.LoadXml(vrlResponse);
                            // InnerText joins all text under the last node, and that text is taken
                            // as the JSON. The result is cast to Hashtable, so the reply's JSON
                            // has to decode to one.
                            vrlTable = (Hashtable)JSON.JSON.JsonDecode(vrlXmlDoc.LastChild.InnerText);
                            responseReader.Close();
                        }
                    }
                }

                return vrlTable;
	        }
	        catch
	        {
		        throw;
	        }
        }

        public static String RC4Cipher(String vrpMessage)
        {
            try
            {
                // The steps are Base64 first, then RC4.Encrypt with a fixed key, then RC4.bin2hex.
                // The receiver has to undo them in reverse order to get the JSON back.
                string vrlOutput = Convert.ToBase64String(vrlEncoding.GetBytes(vrpMessage));
                vrlOutput = RC4.Encrypt("RC4_KEY_PLACEHOLDER", vrlOutput, false);
                vrlOutput = RC4.bin2hex(vrlOutput);
                return vrlOutput;
            }
            catch
            {
                throw;
            }
        }
    }
}
