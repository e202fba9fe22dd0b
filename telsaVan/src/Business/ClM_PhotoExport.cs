/*
 * Reads a user's stored photos from SQL Server and writes each one as three square JPEG thumbnails
 * into subfolders 1, 2 and 3 under an export folder. PhotosGenerate opens one connection and reads
 * the photo list from a stored procedure. It hands each row with non-null id, product id, image
 * and main-flag columns to CreatePhotos, together with the configured big size. CreatePhotos
 * decodes the bytes with WPF, centres the image on white squares of the big size, 200 and 80
 * units, and saves them as JPEG. Both methods advance the shared static counter i, which decides
 * when CreatePhotos forces a garbage collection.
 */
using System;
using System.IO;
using telsaVan.Utilities;
using telsaVan.Entity;
using System.Windows.Media.Imaging;
using System.Data.SqlClient;
using System.Windows.Media;
using System.Windows.Controls;
using HtmlAgilityPack;
using telsaVan.Business;
using System.Windows;
using System.Data;

namespace telsaVan.Business
{
    class ClM_PhotoExport:Cl_Common
    {
        #region Field

        /// <summary>
        /// PhotosGenerate resets this to 0 at the start of each export, and both methods advance
        /// it. Because it is static, two exports running at once would share one count.
        /// </summary>
        private static int i;

        #endregion

        /// <summary>
        /// Generuje zdjęcia na podstawie pobranych danych
        /// </summary>
        /// <param name="vrpUserId"></param>
        /// <param name="vrpPath"></param>
        #region PhotosGenerate

        public static void PhotosGenerate(int vrpUserId, string vrpPath)
        {
            // Any failure, from the connection to a bad image, ends the whole export and is passed
            // on to the caller, and photos written before the failure stay on disk.
            try
            {
                // Resetting here makes the collection schedule in CreatePhotos start again from
                // the first photo of this export.
                i = 0;
                var lvrStr = GetConnectionString();
                // Side length of the big thumbnail; the medium and small sizes are fixed at 200
                // and 80.
                var sizePhoto = GetPhotoSize();
                var licenceKey = GetLicenceKey();
                using (SqlConnection lvrCon = new SqlConnection(lvrStr))
                {
                    lvrCon.Open();
                    using (SqlCommand cmd = new SqlCommand("sp_mob_UserPhotosCount"))
                    {
                        cmd.Connection = lvrCon;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter idUser = new SqlParameter("@us_id", System.Data.SqlDbType.Int) { Value = vrpUserId };
                        cmd.Parameters.Add(idUser);

                        Convert.ToInt32(cmd.ExecuteScalar());
                    }

                    using (SqlCommand cmd = new SqlCommand("sp_mob_UserPhotosList"))
                    {
                        cmd.Connection = lvrCon;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter idUser = new SqlParameter("@us_id", System.Data.SqlDbType.Int) { Value = vrpUserId };
                        cmd.Parameters.Add(idUser);
                        using (SqlDataReader rows = cmd.ExecuteReader())
                        {
                            while (rows.Read())
                            {
                                // A row missing any of these four columns is skipped without
                                // error, but the counter below still advances for it. zd_Glowne
                                // only takes part in this test and is not passed on.
                                if (rows["zd_Id"] != DBNull.Value && rows["zd_IdTowar"] != DBNull.Value && rows["zd_Zdjecie"] != DBNull.Value && rows["zd_Glowne"] != DBNull.Value)
                                {
                                    // Files are named by photo id and product id, so a repeated
                                    // pair overwrites its earlier files.
                                    CreatePhotos(Convert.ToInt32(rows["zd_Id"]), Convert.ToInt32(rows["zd_IdTowar"]), (byte[])rows["zd_Zdjecie"],  sizePhoto, vrpPath + "\\inMobilusZdjecia");
                                }
                                // Together with the increment at the end of CreatePhotos, a valid
                                // row moves i by two. With no skipped rows, CreatePhotos sees i =
                                // 0, 2, 4, ..., so the forced collection runs on the 1st, 51st,
                                // 101st photo and so on. A skipped row adds only one and shifts
                                // that schedule.
                                i++;
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Tworzenie zdjęć w odpowiednich wymiarach
        /// </summary>
        /// <param name="vrpPhotoId"></param>
        /// <param name="vrpProductId"></param>
        /// <param name="vrpData"></param>
        /// <param name="vrpSize"></param>
        /// <param name="vrpPath"></param>
        #region CreatePhotos

        private static void CreatePhotos(int vrpPhotoId, int vrpProductId, byte[] vrpData, int vrpSize, string vrpPath)
        {
            // CreateDirectory does nothing when the folder already exists, so running it for every
            // photo leaves earlier output in place. Folder 1 gets the big image, 2 the 80-unit one
            // and 3 the 200-unit one.
            Directory.CreateDirectory(vrpPath + "\\1");
            Directory.CreateDirectory(vrpPath + "\\2");
            Directory.CreateDirectory(vrpPath + "\\3");

            using (MemoryStream stream = new MemoryStream(vrpData))
            {
                BitmapImage bitmap = new BitmapImage();  
                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bitmap.CacheOption = BitmapCacheOption.Default;
                bitmap.EndInit();
                // Freezing after EndInit makes the decoded bitmap read-only before the three
                // drawings below use it.
                bitmap.Freeze();

                Rect lvrSizeBig;
                Rect lvrSizeMedium;
                Rect lvrSizeSmall;
                // Width and Height are WPF device-independent units (1/96 inch), so they equal
                // pixel counts only for 96-DPI images. The longer side is scaled to fill the
                // square and the shorter side is centred with equal margins. A square image takes
                // the else branch and gets zero margins.
                if (bitmap.Width > bitmap.Height)
                {
                    // Margin = floor((S - H / (W / S)) / 2). For an 800x600 image and S = 400: 600
                    // / 2 = 300, (400 - 300) / 2 = 50, giving the rect (0, 50, 400, 300). At 200
                    // the rect is (0, 25, 200, 150), and at 80 it is (0, 10, 80, 60).
                    var howBackBig = Convert.ToInt32(Math.Floor(((vrpSize - bitmap.Height / (bitmap.Width / vrpSize)) / 2)));
                    lvrSizeBig = new Rect(0, howBackBig, vrpSize, vrpSize - howBackBig * 2);

                    var howBackMedium = Convert.ToInt32(Math.Floor(((200 - bitmap.Height / (bitmap.Width / 200)) / 2)));
                    lvrSizeMedium = new Rect(0, howBackMedium, 200, 200 - howBackMedium * 2);

                    var howBackSmall = Convert.ToInt32(Math.Floor(((80 - bitmap.Height / (bitmap.Width / 80)) / 2)));
                    lvrSizeSmall = new Rect(0, howBackSmall, 80, 80 - howBackSmall * 2);
                }
                else
                {
                    // Mirror of the landscape case: the height fills the square and the width is
                    // centred. For example, a 600x800 image at 400 gives the rect (50, 0, 300,
                    // 400).
                    var howBackBig = Convert.ToInt32(Math.Floor(((vrpSize - bitmap.Width / (bitmap.Height / vrpSize)) / 2)));
                    lvrSizeBig = new Rect(howBackBig, 0, vrpSize - howBackBig * 2, vrpSize);

                    var howBackMedium = Convert.ToInt32(Math.Floor(((200 - bitmap.Width / (bitmap.Height / 200)) / 2)));
                    lvrSizeMedium = new Rect(howBackMedium, 0, 200 - howBackMedium * 2, 200);

                    var howBackSmall = Convert.ToInt32(Math.Floor(((80 - bitmap.Width / (bitmap.Height / 80)) / 2)));
                    lvrSizeSmall = new Rect(howBackSmall, 0, 80 - howBackSmall * 2, 80);
                }

                DrawingVisual lvrDvBig = new DrawingVisual();
                using (DrawingContext lvrDraw = lvrDvBig.RenderOpen())
                {
                    // The white fill covers the margins left around the scaled image, which would
                    // otherwise have no painted content in the JPEG.
                    lvrDraw.DrawRectangle(Brushes.White, null, new Rect(0, 0, vrpSize, vrpSize));
                    lvrDraw.DrawImage((ImageSource)bitmap, lvrSizeBig);
                    lvrDraw.Close();
                }

                // Rendering at 96 DPI makes the output pixel size equal the requested square size.
                RenderTargetBitmap lvrDealBig = new RenderTargetBitmap(vrpSize, vrpSize, 96, 96, PixelFormats.Default);
                lvrDealBig.Render(lvrDvBig);

                DrawingVisual lvrDvMedium = new DrawingVisual();
                using (DrawingContext lvrDraw = lvrDvMedium.RenderOpen())
                {
                    lvrDraw.DrawRectangle(Brushes.White, null, new Rect(0, 0, 200, 200));
                    lvrDraw.DrawImage((ImageSource)bitmap, lvrSizeMedium);
                    lvrDraw.Close();
                }

                RenderTargetBitmap lvrDealMedium = new RenderTargetBitmap(200, 200, 96, 96, PixelFormats.Default);
                lvrDealMedium.Render(lvrDvMedium);

                DrawingVisual lvrDvSmall = new DrawingVisual();
                using (DrawingContext lvrDraw = lvrDvSmall.RenderOpen())
                {
                    lvrDraw.DrawRectangle(Brushes.White, null, new Rect(0, 0, 80, 80));
                    lvrDraw.DrawImage((ImageSource)bitmap, lvrSizeSmall);
                    lvrDraw.Close();
                }

                RenderTargetBitmap lvrDealSmall = new RenderTargetBitmap(80, 80, 96, 96, PixelFormats.Default);
                lvrDealSmall.Render(lvrDvSmall);

                var jpegEncoderBig = new JpegBitmapEncoder();
                jpegEncoderBig.Frames.Add(BitmapFrame.Create(lvrDealBig));
                using (FileStream fileStreamBig = new FileStream(vrpPath + "\\1" + String.Format("\\{0}_{1}_1.jpg", vrpPhotoId, vrpProductId), FileMode.Create, FileAccess.Write))
                {
                    jpegEncoderBig.Save(fileStreamBig);
                    fileStreamBig.Close();
                }

                // The 80-unit image goes to folder 2 with suffix _2 and the 200-unit one to folder
                // 3 with suffix _3, so folder numbers do not follow size order.
                var jpegEncoderSmall = new JpegBitmapEncoder();
                jpegEncoderSmall.Frames.Add(BitmapFrame.Create(lvrDealSmall));
                using (FileStream fileStreamSmall = new FileStream(vrpPath + "\\2" + String.Format("\\{0}_{1}_2.jpg", vrpPhotoId, vrpProductId), FileMode.Create, FileAccess.Write))
                {
                    jpegEncoderSmall.Save(fileStreamSmall);
                    fileStreamSmall.Close();
                }

                var jpegEncoderMedium = new JpegBitmapEncoder();
                jpegEncoderMedium.Frames.Add(BitmapFrame.Create(lvrDealMedium));
                using (FileStream fileStreamMedium = new FileStream(vrpPath + "\\3" + String.Format("\\{0}_{1}_3.jpg", vrpPhotoId, vrpProductId), FileMode.Create, FileAccess.Write))
                {
                    jpegEncoderMedium.Save(fileStreamMedium);
                    fileStreamMedium.Close();
                }

                stream.Dispose();
            }

            // Forces a full collection and waits for pending finalizers at the counts traced in
            // PhotosGenerate. The increment below runs for every photo that reaches this point.
            if (i % 100 == 0)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            i++;
        }

        #endregion
    }
}
