/*
 * Moves photos embedded in visit descriptions out to JPEG files on disk. ArchivePhotos reads the
 * visits returned for a border date, then for each visit loads its HTML description and finds the
 * image elements under the photo fieldset. It decodes each base64 src through SavePhoto into a
 * folder layout chosen by vrpSeparateFolders, records the archive with sp_mob_PhotoArchiveDone,
 * and saves the description rewritten by RemovePhotosFromDescription. LastArchiveGet reads one
 * stored archive date. One run shares a single open connection, and ToFileNamePart cleans every
 * text used in a file or folder name.
 */
using HtmlAgilityPack;
using telsaVan.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace telsaVan.Business
{
    class ClM_PhotoArchive : Utilities.Cl_Common
    {
        /// <summary>
        /// A NULL first cell comes back as DBNull and is mapped to null. When the procedure returns
        /// no rows, ExecuteScalar gives a null reference, which fails the DBNull test and reaches
        /// Convert.ToDateTime(null), giving DateTime.MinValue.
        /// </summary>
        internal static DateTime? LastArchiveGet()
        {
            object vlpObjDate;

            try
            {
                using (SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
                {
                    vlpSql.Open();
                    
                    SqlCommand vlpCmd = new SqlCommand("sp_mob_PhotoArchiveDateGet");
                    vlpCmd.Connection = vlpSql;
                    vlpCmd.CommandType = CommandType.StoredProcedure;

                    using (SqlCommand vlpCommand = vlpCmd)
                    {
                        vlpObjDate = vlpCommand.ExecuteScalar();

                        if(vlpObjDate == DBNull.Value)
                        {
                            DateTime? vlpDate = null;
                            return vlpDate;
                        }

                        return Convert.ToDateTime(vlpObjDate);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        internal static void ArchivePhotos(string vrpPath, DateTime vrpBorderDate, bool vrpSeparateFolders)
        {
            try
            {
                using(SqlConnection vlpSql = new SqlConnection(GetConnectionString()))
                {
                    vlpSql.Open();

                    // Visits are read fully into memory before any other command runs. The loop
                    // below issues further commands on the same connection, which cannot happen
                    // while a data reader is still open on it unless MARS is enabled.
                    List<ClE_PhotoArchive> vlpVisits = new List<ClE_PhotoArchive>();

                    SqlCommand vlpCmd = new SqlCommand("sp_mob_ArchiveVisitsGet");
                    vlpCmd.Connection = vlpSql;
                    vlpCmd.CommandType = CommandType.StoredProcedure;

                    using (SqlCommand vlpCommand = vlpCmd)
                    {
                        // Which visits the border date selects is decided entirely by the
                        // procedure; this code only sends the value as SQL DateTime.
                        SqlParameter vlpDate = new SqlParameter("@date", SqlDbType.DateTime)
                        {
                            Value = vrpBorderDate
                        };

                        vlpCommand.Parameters.Add(vlpDate);

                        using(SqlDataReader vlpDr = vlpCommand.ExecuteReader())
                        {
                            while(vlpDr.Read())
                            {
                                ClE_PhotoArchive vlpVisit = new ClE_PhotoArchive();

                                if(vlpDr["zd_Id"] != DBNull.Value)
                                {
                                    vlpVisit.Id = Convert.ToInt32(vlpDr["zd_Id"]);
                                }

                                if(vlpDr["zd_Poczatek"] != DBNull.Value)
                                {
                                    vlpVisit.StartDate = Convert.ToDateTime(vlpDr["zd_Poczatek"]);
                                }

                                if (vlpDr["zd_Temat"] != DBNull.Value)
                                {
                                    vlpVisit.Topic = Convert.ToString(vlpDr["zd_Temat"]);
                                }

                                vlpVisits.Add(vlpVisit);
                            }
                        }
                    }

                    foreach(var vlpVisit in vlpVisits)
                    {
                        string vlpDesc = string.Empty;

                        SqlCommand vlpDescCmd = new SqlCommand("sp_mob_VisitDescriptionGet");
                        vlpDescCmd.Connection = vlpSql;
                        vlpDescCmd.CommandType = CommandType.StoredProcedure;

                        using (SqlCommand vlpCommand = vlpDescCmd)
                        {
                            vlpCommand.Parameters.Add(new SqlParameter("@zd_id", SqlDbType.Int)
                            {
                                Value = vlpVisit.Id
                            });

                            // Convert.ToString turns a NULL description into an empty string.
                            // LoadHtml then gets an empty document and no photos are found.
                            vlpDesc = Convert.ToString(vlpCommand.ExecuteScalar());
                        }

                        HtmlDocument vlpHD = new HtmlDocument();
                        vlpHD.LoadHtml(vlpDesc);

                        // SelectNodes returns null, not an empty collection, when nothing matches;
                        // in that case the loop is skipped and the visit is still recorded below.
                        HtmlNodeCollection vlpPhotos = vlpHD.DocumentNode.SelectNodes("//dalnotia/fieldset/photo//img");
                        string vlpPath = string.Empty;

                        if(vlpPhotos != null)
                        {
                            // The index runs from 1 to the match count because XPath positions
                            // start at 1. Each photo is looked up again by position: first as
                            // photo//img[i], and when that fails, as the img in the i-th p child
                            // of photo. For example, with three images each wrapped in its own p,
                            // img[2] matches nothing because every img is first in its parent, so
                            // p[2]/img finds the second image.
                            for (int vlpIterator = vlpPhotos.Count, vlpI = 1; vlpI <= vlpIterator; vlpI++)
                            {
                                HtmlNode vlpImg = vlpHD.DocumentNode.SelectSingleNode(string.Format("//dalnotia/fieldset/photo//img[{0}]", vlpI));
                                HtmlNode vlpDiv = vlpHD.DocumentNode.SelectSingleNode(string.Format("//dalnotia/fieldset/photo//div[{0}]", vlpI));

                                if (vlpImg == null)
                                {
                                    vlpImg = vlpHD.DocumentNode.SelectSingleNode(string.Format("//dalnotia/fieldset/photo/p[{0}]/img", vlpI));
                                    vlpDiv = vlpHD.DocumentNode.SelectSingleNode(string.Format("//dalnotia/fieldset/photo/p[{0}]/div", vlpI));
                                }

                                // An image found by neither path is skipped and produces no file.
                                if (vlpImg != null)
                                {
                                    // The caption div is matched by the same index as the image;
                                    // a photo without one gets an empty caption. Spaces and
                                    // invalid file-name characters are removed, giving
                                    // "Front door" becomes "Frontdoor".
                                    string vlpPhotoName = ToFileNamePart(vlpDiv == null ? null : vlpDiv.InnerText.Replace(" ", ""));
                                    string vlpTopic = ToFileNamePart(vlpVisit.Topic);
                                    // A missing src attribute makes Attributes["src"] null and
                                    // throws here. Only the exact prefix data:image/jpg;base64, is
                                    // removed, so any other prefix leaves text that SavePhoto's
                                    // base64 decoding rejects, which aborts the whole run.
                                    string vlpBasePhoto = vlpImg.Attributes["src"].Value;
                                    vlpBasePhoto = vlpBasePhoto.Replace("data:image/jpg;base64,", "");

                                    if (vrpSeparateFolders)
                                    {
                                        // string.Format renders a null caption as empty text, so a
                                        // photo without a caption gets a name like 3_.jpg. Photo 2
                                        // captioned Front door is saved as 2_Frontdoor.jpg.
                                        string vlpPicName = string.Format("{0}_{1}.jpg", vlpI, vlpPhotoName);
                                        vlpPicName = vlpPicName.Replace(":", "");

                                        // The date text follows the current culture. Colons and
                                        // other characters not allowed in file names, such as '/'
                                        // in some cultures, are removed.
                                        string vlpVisitStartDate = ToFileNamePart(vlpVisit.StartDate.ToString());
                                        vlpVisitStartDate = vlpVisitStartDate.Replace(":", "");

                                        // The folder is the chosen root plus the cleaned start
                                        // date and topic, so all photos of one visit share a
                                        // folder, and visits with the same start and topic share
                                        // it too.
                                        vlpPath = string.Format("{0}\\{1}_{2}", vrpPath, vlpVisitStartDate, vlpTopic);

                                        // CreateDirectory also creates any missing parent folders;
                                        // the check avoids repeating the call for later photos of
                                        // the same visit.
                                        if (!Directory.Exists(vlpPath))
                                        {
                                            Directory.CreateDirectory(vlpPath);
                                        }

                                        SavePhoto(vlpPath, vlpPicName, vlpBasePhoto);
                                    }
                                    else
                                    {
                                        // In flat mode, every file goes directly into vrpPath, and
                                        // the visit's date and topic are moved into the file name
                                        // ahead of the index and caption.
                                        string vlpPicName = string.Format("{0}_{1}_{2}_{3}.jpg", ToFileNamePart(vlpVisit.StartDate.ToString()), vlpI, vlpTopic, vlpPhotoName);
                                        vlpPicName = vlpPicName.Replace(":", "");
                                        vlpPath = vrpPath;

                                        SavePhoto(vlpPath, vlpPicName, vlpBasePhoto);
                                    }
                                }
                            }
                        }

                        // This runs for every visit. When the visit has no saved photo, @path is
                        // the empty string set before the loop; otherwise it holds the folder of
                        // the last photo saved.
                        SqlCommand vlpArchDone = new SqlCommand("sp_mob_PhotoArchiveDone");
                        vlpArchDone.CommandType = CommandType.StoredProcedure;
                        vlpArchDone.Connection = vlpSql;

                        using (SqlCommand vlpCommand = vlpArchDone)
                        {
                            SqlParameter vlpVisitId = new SqlParameter("@zd_id", SqlDbType.Int)
                            {
                                Value = vlpVisit.Id
                            };

                            SqlParameter vlpUser = new SqlParameter("@user", SqlDbType.VarChar)
                            {
                                Value = WindowsIdentity.GetCurrent().Name
                            };

                            SqlParameter vlpPathPr = new SqlParameter("@path", SqlDbType.VarChar)
                            {
                                Value = vlpPath
                            };

                            vlpCommand.Parameters.Add(vlpVisitId);
                            vlpCommand.Parameters.Add(vlpUser);
                            vlpCommand.Parameters.Add(vlpPathPr);

                            vlpCommand.ExecuteNonQuery();
                        }

                        // The description is saved after the archive record on the same
                        // connection, so a failure here leaves that visit recorded as archived
                        // while its description still holds the photos.
                        SqlCommand vlpDescSav = new SqlCommand("sp_mob_VisitDescriptionSave");
                        vlpDescSav.CommandType = CommandType.StoredProcedure;
                        vlpDescSav.Connection = vlpSql;

                        using (SqlCommand vlpCommand = vlpDescSav)
                        {
                            SqlParameter vlpVisitId = new SqlParameter("@zd_id", SqlDbType.Int)
                            {
                                Value = vlpVisit.Id
                            };

                            SqlParameter vlpDescPr = new SqlParameter("@desc", SqlDbType.VarChar);

                            vlpCommand.Parameters.Add(vlpVisitId);
                            vlpCommand.Parameters.Add(vlpDescPr);

                            // Runs for every visit, so each visit whose photos were archived
                            // gets the archive note added; one without a photo node keeps its
                            // description.
                            vlpDescPr.Value = RemovePhotosFromDescription(vlpDesc, vlpPath);

                            vlpCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null for null input. Otherwise it returns the text with every character from
        /// Path.GetInvalidFileNameChars removed; for example, a topic A/B: test gives AB test on
        /// Windows.
        /// </summary>
        private static string ToFileNamePart(string vrpValue)
        {
            if (vrpValue == null)
                return vrpValue;

            char[] vlpInvalid = Path.GetInvalidFileNameChars();
            return new string(vrpValue.Where(vlpC => !vlpInvalid.Contains(vlpC)).ToArray());
        }

        /// <summary>
        /// Decodes the base64 text, lets System.Drawing parse it as an image, and re-encodes it as
        /// JPEG at Path.Combine of folder and name. Malformed base64 throws FormatException, and
        /// bytes that are not an image make Image.FromStream throw ArgumentException. The memory
        /// stream is kept open until Save, because GDI+ needs the source stream for the image's
        /// lifetime.
        /// </summary>
        internal static void SavePhoto(string vrpPath, string vrpName, string vrpBasePhoto)
        {
            try
            {
                using (System.IO.MemoryStream vlpMemory = new System.IO.MemoryStream(System.Convert.FromBase64String(vrpBasePhoto)))
                {
                    using (System.Drawing.Image vlpImage = System.Drawing.Image.FromStream(vlpMemory))
                    {
                        string vlpPath = Path.Combine(vrpPath, vrpName);
                        vlpImage.Save(vlpPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Removes only the first photo fieldset node and appends a note element to its parent. A
        /// description without one is returned as it is.
        /// </summary>
        internal static string RemovePhotosFromDescription(string vrpCurrentDesc, string vrpPath)
        {
            HtmlDocument vlpHD = new HtmlDocument();
            vlpHD.LoadHtml(vrpCurrentDesc);

            // The same XPath prefix that ArchivePhotos searches is used here, so the removed
            // element is the one whose images were just saved.
            HtmlNode vlpRemove = vlpHD.DocumentNode.SelectSingleNode("//dalnotia/fieldset/photo");
            if (vlpRemove == null)
                return vrpCurrentDesc;
            HtmlNode vlpParent = vlpRemove.ParentNode;

            // Passing false drops the photo element together with every image inside it, instead
            // of keeping its children in place.
            vlpParent.RemoveChild(vlpRemove, false);

            // DateTime.Now is formatted in the current culture; the note names the Windows account
            // running the process and the target folder.
            string vlpNewNode = string.Format("<p>Zarchiwizowano {0} przez {1} do folderu {2}</>", DateTime.Now, WindowsIdentity.GetCurrent().Name, vrpPath);

            vlpParent.AppendChild(new HtmlNode(HtmlNodeType.Element, vlpHD, 0) {
                InnerHtml = vlpNewNode
            });

            // OuterHtml of the document node serializes the whole edited description, which
            // ArchivePhotos then stores in place of the original.
            return vlpHD.DocumentNode.OuterHtml;
        }
    }
}
