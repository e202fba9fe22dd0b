/*
 * Sends a Hashtable to the vendor server and returns the server's reply as a Hashtable. The table
 * is JSON-encoded, turned into a hex string by RC4Cipher, wrapped in a SOAP envelope and POSTed to
 * ServerAddress. The reply's last XML node is decoded from JSON, with no decryption. Instances
 * hold no state and Dispose does nothing; all of the work is done in static methods.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Collections;
using System.Configuration;

namespace eltaVio.Utilities
{
    public class Cl_HttpCommunication : IDisposable
    {
        /// <summary>
        /// The encrypted request goes into the request element as plain text; it is made only of
        /// hex digits, so it needs no XML escaping.
        /// </summary>
        private const string vrcEnvelopeBegining = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><SOAP-ENV:Body SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><tns:processRequest xmlns:tns=\"http://service.example/\"><request xsi:type=\"xsd:string\">";
        private const string vrcEnvelopeEnd = "</request></tns:processRequest></SOAP-ENV:Body></SOAP-ENV:Envelope>";

        /// <summary>
        /// A shared UTF-8 encoding without a byte-order mark. It is used both for the message bytes
        /// before encryption and for reading the reply.
        /// </summary>
        private static System.Text.Encoding vrcEncoding = new System.Text.UTF8Encoding();

        public void Dispose()
        {
        }

        public static Hashtable SendMessageToServer(Hashtable vrpTable)
        {
            try
            {
                Hashtable response = new Hashtable();
                string vrlMessage = JSON.JSON.JsonEncode(vrpTable);
                vrlMessage = vrcEnvelopeBegining + RC4Cipher(vrlMessage) + vrcEnvelopeEnd;

                #region HttpWebRequest

                // send message
                WebRequest webRequest = WebRequest.Create(new Uri(ServerAddress()));
                webRequest.Method = "POST";
                webRequest.ContentType = "text/xml;charset=UTF-8";

                // WriteLine adds a newline after the envelope. Disposing the writer closes the
                // request stream, which has to happen before GetResponse sends the request.
                using (StreamWriter sw = new StreamWriter(webRequest.GetRequestStream()))
                {
                    sw.WriteLine(vrlMessage);
                    sw.Close();                
                }

                #endregion

                #region Get response

                // geting response
                using (WebResponse webResponse = webRequest.GetResponse())
                {                    
                    if (webResponse != null)
                    {
                        // reading response                    
                        using (StreamReader sr = new StreamReader(webResponse.GetResponseStream(), vrcEncoding))
                        {
                            string result = sr.ReadToEnd();

                            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                            // LoadXml throws on a reply that isn't well-formed XML. LastChild
                            // passes over a leading XML declaration to reach the root element,
                            // whose InnerText joins all the text inside it.
                            doc.LoadXml(result);

                            response = (Hashtable)JSON.JSON.JsonDecode(doc.LastChild.InnerText);
                        }
                    }
                }

                #endregion

                // An empty table is returned only if no response object was obtained. Errors from
                // the request, the XML or the JSON are passed on to the caller.
                return response;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The vendor server's address: the appSettings key "LicenceServerUrl" of
        /// inMobilusHostingService.exe.config, else http://service.example/.
        /// </summary>
        public static string ServerAddress()
        {
            // The configuration file is read again on every call, so an edited address takes
            // effect without a restart.
            Configuration vrlConfig = ConfigurationManager.OpenExeConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe"));
            KeyValueConfigurationElement vrlSetting = vrlConfig.AppSettings.Settings["LicenceServerUrl"];
            return vrlSetting != null && !string.IsNullOrEmpty(vrlSetting.Value) ? vrlSetting.Value : "http://service.example/";
        }

        /// <summary>
        /// Base64 first makes the text pure ASCII, so each character maps to exactly one
        /// Windows-1252 byte inside RC4.Encrypt. The cipher bytes are then written as lower-case
        /// hex, two digits per byte. For example, "A" becomes "QQ==" (4 characters) and finally 8
        /// hex digits.
        /// </summary>
        public static string RC4Cipher(string vrpMessage)
        {
            try
            {
                string returnValue = Convert.ToBase64String(vrcEncoding.GetBytes(vrpMessage));
                returnValue = RC4.Encrypt("RC4_KEY_PLACEHOLDER", returnValue, false);
                returnValue = RC4.bin2hex(returnValue);

                return returnValue;
            }
            catch
            {
                throw;
            }
        }
    }
}
