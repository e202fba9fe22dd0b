/*
 * Stores a photo sent from a mobile device against a visit and embeds the same picture in the
 * visit's HTML description, all inside one SQL transaction. VisitImageSave runs three stored
 * procedures in order: it inserts the photo, reads the current description, and saves the
 * description once PrepareHtmlDesc has appended the image. PrepareHtmlDesc only rewrites HTML
 * text: it makes sure the dalnotia block has its four fieldsets, then adds a paragraph with a
 * data-URI image and caption to the photo section. The caller receives a JSON array holding one
 * object with mp_sysid and mp_id.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MobileBase.Buisness;
using System.Collections;
using eltaVio.Utilities;
using JSON;
using HtmlAgilityPack;


namespace calbeNo.Buisness
{
    /// <summary>
    /// Holds only static members, so no instance state is shared between calls.
    /// </summary>
    public class ClM_Binary : ClM_Object
    {
        /// <summary>
        /// Passed as the second argument of each Cl_Diagnostics.LogEvent call in this class; being
        /// static, one setting covers every call in the process.
        /// </summary>
        public static bool vrcDiagnostics = false;
        /// <summary>
        /// Expects vrpData to carry mv_sysid, mp_id, mp_desc and mp_binary, the base64 image text;
        /// the connection must already be open, or BeginTransaction throws before anything runs.
        /// </summary>
        public static String VisitImageSave(SqlConnection vrpConnection, String vrpDeviceId, Hashtable vrpData)
        {
            using (SqlTransaction sTrans = vrpConnection.BeginTransaction("inmPhotoAdd"))
            {
                try
                {
                    Cl_Diagnostics.LogEvent("początek dodawania", vrcDiagnostics);
                    Hashtable lcHash = new Hashtable();
                    String lcDesc = String.Empty;
                    // A missing mv_sysid becomes 0, because Convert.ToInt32 of null is 0; 0 and
                    // any negative value take the else branch, so nothing is written and mp_sysid
                    // 0 is reported back.
                    int lcSysId = Convert.ToInt32(vrpData["mv_sysid"]);
                    Cl_Diagnostics.LogEvent("zdid: " + lcSysId.ToString(), vrcDiagnostics);
                    if (lcSysId > 0)
                    { 
                        using (SqlCommand sc = new SqlCommand("sp_mob_VisitPhotoAdd"))
                        {
                            sc.Connection = vrpConnection;
                            sc.CommandType = CommandType.StoredProcedure;
                            sc.Transaction = sTrans;
                            SqlParameter sp = new SqlParameter("@deviceID", SqlDbType.VarChar) { Value = vrpDeviceId };
                            SqlParameter sp1 = new SqlParameter("@desc", SqlDbType.VarChar) { Value = Convert.ToString(vrpData["mp_desc"]) };
                            // @size is the character count of the base64 text, not the decoded
                            // byte count: a 3000-byte image encodes to 4000 characters, so 4000 is
                            // sent.
                            SqlParameter sp2 = new SqlParameter("@size", SqlDbType.Int) { Value = Convert.ToString(vrpData["mp_binary"]).Length };
                            SqlParameter sp3 = new SqlParameter("@zd_id", SqlDbType.Int) { Value = lcSysId };
                            SqlParameter sp4 = new SqlParameter("@mob_id", SqlDbType.Int) { Value = Convert.ToInt32(vrpData["mp_id"]) };
                            sc.Parameters.Add(sp);
                            sc.Parameters.Add(sp1);
                            sc.Parameters.Add(sp2);
                            sc.Parameters.Add(sp3);
                            sc.Parameters.Add(sp4);

                            // The scalar returned by the insert procedure becomes mp_sysid in the
                            // reply, while mp_id repeats the incoming value.
                            lcHash.Add("mp_sysid", Convert.ToInt32(sc.ExecuteScalar()));
                            Cl_Diagnostics.LogEvent("dodanie do mob_binary", vrcDiagnostics);
                            lcHash.Add("mp_id", Convert.ToInt32(vrpData["mp_id"]));

                        }
                        // The description is read on the same transaction after the insert; a NULL
                        // result becomes an empty string through Convert.ToString, which
                        // PrepareHtmlDesc loads as an empty document.
                        using (SqlCommand sc = new SqlCommand("sp_mob_VisitDescriptionGet"))
                        {
                            sc.CommandType = CommandType.StoredProcedure;
                            sc.Connection = vrpConnection;
                            sc.Transaction = sTrans;
                            SqlParameter sp1 = new SqlParameter("@zd_id", SqlDbType.Int) { Value = lcSysId };
                            sc.Parameters.Add(sp1);
                            lcDesc = Convert.ToString(sc.ExecuteScalar());
                            Cl_Diagnostics.LogEvent("opis o długości " + (lcDesc.Length).ToString(), vrcDiagnostics);
                        }
                        // mv_sysid is converted again here and equals lcSysId; PrepareHtmlDesc
                        // uses it only to build its error message.
                        lcDesc = PrepareHtmlDesc(lcDesc, Convert.ToString(vrpData["mp_binary"]), Convert.ToString(vrpData["mp_desc"]), Convert.ToInt32 (vrpData["mv_sysid"]));
                        // The whole rewritten HTML replaces the stored description, and the value
                        // returned by ExecuteScalar is discarded.
                        using (SqlCommand sc = new SqlCommand("sp_mob_VisitDescriptionSave"))
                        {
                            sc.CommandType = CommandType.StoredProcedure;
                            sc.Connection = vrpConnection;
                            sc.Transaction = sTrans;
                            SqlParameter sp1 = new SqlParameter("@zd_id", SqlDbType.Int) { Value = lcSysId };
                            SqlParameter sp2 = new SqlParameter("@desc", SqlDbType.VarChar) { Value = lcDesc };
                            sc.Parameters.Add(sp1);
                            sc.Parameters.Add(sp2);
                            sc.ExecuteScalar();
                        }
                    }
                    else
                    {
                        lcHash.Add("mp_sysid", 0);
                        lcHash.Add("mp_id", Convert.ToInt32(vrpData["mp_id"]));
                    }
                    // The reply is always an array with one object; for example, mv_sysid 0 with
                    // mp_id 3 yields one object holding mp_sysid 0 and mp_id 3.
                    ArrayList lcAr = new ArrayList();
                    lcAr.Add(lcHash);
                    // Commit runs only after all three procedures succeed, so the photo row and
                    // the updated description are saved together or not at all; in the skipped
                    // branch it commits a transaction with no work.
                    sTrans.Commit();
                    return JSON.JSON.JsonEncode(lcAr);
                }
                catch
                {
                    // After the rollback, the bare throw rethrows the original exception with its
                    // stack intact.
                    sTrans.Rollback();
                    throw;
                }
            }
        }
        /// <summary>
        /// Adds the image as a base64 data URI with an encoded caption under the
        /// dalnotia/fieldset/photo section, creating the section structure when it is missing.
        /// </summary>
        internal static String PrepareHtmlDesc(String vrpCurrentHtml, String vrpImage, String vrpCaption, int zd_id)
        {
            try
            {
                HtmlDocument lcDoc = new HtmlDocument();
                // An empty string loads into a document with no nodes, which then goes down the
                // no-dalnotia path.
                lcDoc.LoadHtml(vrpCurrentHtml);
                // The first dalnotia element anywhere in the document is the one used.
                HtmlNode lcMobNode = lcDoc.DocumentNode.SelectSingleNode("//dalnotia");
                HtmlNode lcNew, lcImg;
                if (lcMobNode == null)
                {
                    // The new section block is appended as the last child of the node that
                    // ClM_Visit.BodyNode returns for this document.
                    HtmlNode lcMainNode = ClM_Visit.BodyNode(lcDoc);

                    // With no dalnotia and no body, a body is added at the end of the document and
                    // the section structure is built in it.
                    if (lcMainNode != null)
                    {
                        // The four fieldsets are built in the fixed order desc, result, survey,
                        // photo, each headed by a blue legend.
                        HtmlNode lcMainNode2 = HtmlNode.CreateNode("<dalnotia></dalnotia>");
                        HtmlNode lcPart = HtmlNode.CreateNode("<fieldset></fieldset>");
                        HtmlNode lcLegend = HtmlNode.CreateNode("<legend style=\"color:blue;\">&nbsp;Opis&nbsp;</legend>");
                        lcPart.AppendChild(lcLegend);
                        lcPart.AppendChild(HtmlNode.CreateNode("<desc></desc>"));
                        lcMainNode2.AppendChild(lcPart);
                        lcPart = HtmlNode.CreateNode("<fieldset></fieldset>");
                        lcLegend = HtmlNode.CreateNode("<legend style=\"color:blue;\">&nbsp;Rezultat&nbsp;</legend>");
                        lcPart.AppendChild(lcLegend);
                        lcPart.AppendChild(HtmlNode.CreateNode("<result></result>"));
                        lcMainNode2.AppendChild(lcPart);
                        lcPart = HtmlNode.CreateNode("<fieldset></fieldset>");
                        lcLegend = HtmlNode.CreateNode("<legend style=\"color:blue;\">&nbsp;Ankieta&nbsp;</legend>");
                        lcPart.AppendChild(lcLegend);
                        lcPart.AppendChild(HtmlNode.CreateNode("<survey></survey>"));
                        lcMainNode2.AppendChild(lcPart);
                        lcPart = HtmlNode.CreateNode("<fieldset></fieldset>");
                        lcLegend = HtmlNode.CreateNode("<legend style=\"color:blue;\">&nbsp;Zdjęcia&nbsp;</legend>");
                        lcPart.AppendChild(lcLegend);
                        lcPart.AppendChild(HtmlNode.CreateNode("<photo></photo>"));
                        lcMainNode2.AppendChild(lcPart);
                        lcMainNode.AppendChild(lcMainNode2);
                    }
                }
                else
                {
                    // Each section is checked separately, and the XPath matches under any
                    // dalnotia, not only lcMobNode; missing sections are appended to the end of
                    // lcMobNode in the order desc, result, survey, photo, so a dalnotia holding
                    // only a photo fieldset gains desc, result and survey fieldsets after it.
                    if (lcDoc.DocumentNode.SelectSingleNode("//dalnotia/fieldset/desc") == null)
                    {
                        HtmlNode lcPart = HtmlNode.CreateNode("<fieldset></fieldset>");
                        HtmlNode lcLegend = HtmlNode.CreateNode("<legend style=\"color:blue;\">&nbsp;Opis&nbsp;</legend>");
                        lcPart.AppendChild(lcLegend);
                        lcPart.AppendChild(HtmlNode.CreateNode("<desc></desc>") );
                        lcMobNode.AppendChild(lcPart);
                    }
                    if (lcDoc.DocumentNode.SelectSingleNode("//dalnotia/fieldset/result") == null)
                    {
                        HtmlNode lcPart = HtmlNode.CreateNode("<fieldset></fieldset>");
                        HtmlNode lcLegend = HtmlNode.CreateNode("<legend style=\"color:blue;\">&nbsp;Rezultat&nbsp;</legend>");
                        lcPart.AppendChild(lcLegend);
                        lcPart.AppendChild(HtmlNode.CreateNode("<result></result>") );
                        lcMobNode.AppendChild(lcPart);
                    }
                    if (lcDoc.DocumentNode.SelectSingleNode("//dalnotia/fieldset/survey") == null)
                    {
                        HtmlNode lcPart = HtmlNode.CreateNode("<fieldset></fieldset>");
                        HtmlNode lcLegend = HtmlNode.CreateNode("<legend style=\"color:blue;\">&nbsp;Ankieta&nbsp;</legend>");
                        lcPart.AppendChild(lcLegend);
                        lcPart.AppendChild(HtmlNode.CreateNode("<survey></survey>") );
                        lcMobNode.AppendChild(lcPart);
                    }
                    if (lcDoc.DocumentNode.SelectSingleNode("//dalnotia/fieldset/photo") == null)
                    {
                        HtmlNode lcPart = HtmlNode.CreateNode("<fieldset></fieldset>");
                        HtmlNode lcLegend = HtmlNode.CreateNode("<legend style=\"color:blue;\">&nbsp;Zdjęcia&nbsp;</legend>");
                        lcPart.AppendChild(lcLegend);
                        lcPart.AppendChild(HtmlNode.CreateNode("<photo></photo>") );
                        lcMobNode.AppendChild(lcPart);
                    }
                }
                // If several photo sections exist, the first in document order receives the image;
                // earlier images remain, so each call adds one more paragraph after them.
                HtmlNode lcPhotoDiv = lcDoc.DocumentNode.SelectSingleNode("//dalnotia/fieldset/photo");
                lcNew = HtmlNode.CreateNode("<p></p>");
                
                lcImg = HtmlNode.CreateNode("<img></img>");
                // The image text goes into the data URI unchanged, so vrpImage must already be
                // plain base64 without a prefix; the MIME type is fixed as image/jpg.
                lcImg.Attributes.Add("src", "data:image/jpg;base64," + vrpImage);
                lcNew.AppendChild(lcImg);
                // The caption is HTML-encoded before being parsed, so a caption such as A&B<x> is
                // stored as A&amp;B&lt;x&gt; and cannot add elements.
                lcNew.AppendChild(HtmlNode.CreateNode("<div>" + System.Net.WebUtility.HtmlEncode(vrpCaption) + "</div>") );
                
                lcPhotoDiv.AppendChild(lcNew);

                // OuterHtml of the document node serializes the whole document, so content outside
                // dalnotia is kept in the saved description.
                return lcDoc.DocumentNode.OuterHtml;
            }
            catch(Exception ex)
            {
                // The new exception carries only the message text, prefixed directly by the id
                // with no separator; id 42 and message Boom give 42Boom.
                throw new Exception(String.IsNullOrEmpty(zd_id.ToString()) ? "zdnull" : zd_id.ToString() + ex.Message);
            }
        }
    }
}
