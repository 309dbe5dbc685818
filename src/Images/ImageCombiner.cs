/*
 * Builds derived icon files on disk from existing ones and returns their URLs: either a base image
 * with a 16×16 status mark drawn near its corner, or a gray copy of an image. Both public methods
 * map URLs to files under the configured ImageRootPath by file name alone, generate a file only
 * when it does not yet exist, and return the URL the caller should use. Source bitmaps are loaded
 * through an in-memory copy, and every save is done under one lock. Exceptions are passed to
 * ExceptionManager.LogException and never propagate to callers.
 */
using System;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using GALBERIX.Monitoring.Utility.Configurations;
using GALBERIX.Monitoring.Utility.ExceptionProcess;

namespace GALBERIX.Monitoring.Utility.Images
{
    /// <summary>
    /// 图片处理类
    /// </summary>
    public static class ImageCombiner
    {
        /// <summary>
        /// Serialises the Save in CombineImage and GrayImage.
        /// </summary>
        private static object m_Sync = new object();
        /// <summary>
        /// 检查设备和状态图片是否存在,如果不存在,进行图片合并
        /// </summary>
        /// <param name="configObjectImageUrl">The configuration object image URL.</param>
        /// <param name="statusImageUrl">The status image URL.</param>
        /// <returns></returns>
        public static string CheckCombinedImage(string configObjectImageUrl, string statusImageUrl)
        {
            // The base image URL is the fallback whenever the combined file cannot be found or
            // made.
            string result = configObjectImageUrl;
            try
            {
                if ((!string.IsNullOrEmpty(configObjectImageUrl)) && (!string.IsNullOrEmpty(statusImageUrl)) && configObjectImageUrl.LastIndexOf('.') >= 0)
                {
                    // The mark's name is the status URL minus the configured image root URL and
                    // minus its extension. Example: status ImageRootUrl + "Alarm.png" and base
                    // ".../Station.png" give ".../StationAlarm.png". A status URL with no '.'
                    // makes Substring throw, which the catch turns into the base URL.
                    string amtMark = statusImageUrl.Replace(ApplicationServerConfiguration.Instance.ImageRootUrl, string.Empty);
                    amtMark = amtMark.Substring(0, amtMark.LastIndexOf('.'));

                    result = configObjectImageUrl.Insert(configObjectImageUrl.LastIndexOf('.'), amtMark);

                    // The file name alone identifies the cached result, so each base and mark pair
                    // is combined once and later calls only test File.Exists.
                    string newImageFile = ConvertUrlToPath(result);
                    if (!File.Exists(newImageFile))
                    {
                        string imageFile = ConvertUrlToPath(configObjectImageUrl);
                        string amtMarkImage = ConvertUrlToPath(statusImageUrl);

                        if (File.Exists(imageFile) && File.Exists(amtMarkImage))
                        {
                            // 合并图片
                            CombineImage(imageFile, amtMarkImage, newImageFile);
                        }
                        else
                        {
                            // Either source file is missing: nothing is written and the base URL
                            // is returned.
                            result = configObjectImageUrl;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(LoggerType.ApplicationServer, "ImageCombiner CheckCombinedImage throw exception:{0} StackTrace:{1}", exception.Message, exception.StackTrace);
                result = configObjectImageUrl;
            }

            return result;
        }
        /// <summary>
        /// 检查置灰图片是否存在,如果不存在,生成置灰图片
        /// </summary>
        /// <param name="configObjectImageUrl">The configuration object image URL.</param>
        /// <returns></returns>
        public static string CheckGrayImage(string configObjectImageUrl)
        {
            // Null comes back for an empty URL or one with no '.'; otherwise the "_dark" URL is
            // returned, for example ".../Station.png" gives ".../Station_dark.png", even when the
            // source is missing and no gray file was written.
            string result = null;
            try
            {
                if ((!string.IsNullOrEmpty(configObjectImageUrl)) && configObjectImageUrl.LastIndexOf('.') >= 0)
                {
                    string amtMark = "_dark";
                    result = configObjectImageUrl.Insert(configObjectImageUrl.LastIndexOf('.'), amtMark);

                    string newImageFile = ConvertUrlToPath(result);
                    if (!File.Exists(newImageFile))
                    {
                        string imageFile = ConvertUrlToPath(configObjectImageUrl);
                        if (File.Exists(imageFile))
                        {
                            // 置灰
                            GrayImage(imageFile, newImageFile);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(LoggerType.ApplicationServer, "ImageCombiner GrayImage throw exception:{0} StackTrace:{1}", exception.Message, exception.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Combines the image.
        /// </summary>
        /// <param name="str0">The string0.</param>
        /// <param name="str1">The string1.</param>
        /// <param name="newImageFile">The new image file.</param>
        private static void CombineImage(String str0, String str1, String newImageFile)
        {
            Bitmap image0 = OpenImage(str0);
            // Drawing into a new Bitmap of the same size copies the pixels into an image that is
            // independent of the loaded one, which is disposed next.
            Bitmap image2 = new Bitmap(image0.Width, image0.Height);
            Graphics image2_graphics = Graphics.FromImage(image2);
            image2_graphics.DrawImage(image0, new Rectangle(0, 0, image2.Width, image2.Height), 0, 0, image0.Width, image0.Height, System.Drawing.GraphicsUnit.Pixel);

            image0.Dispose();
            image2_graphics.Dispose();

            //获取标记水印   
            Bitmap image1 = OpenImage(str1);
            // The mark is copied the same way; it is then scaled to 16×16 pixels whatever its size
            // and drawn 4 pixels in from the top-left corner, so a base narrower or shorter than
            // 20 pixels clips it.
            Bitmap image3 = new Bitmap(image1.Width, image1.Height);
            Graphics image2_graphics2 = Graphics.FromImage(image3);
            image2_graphics2.DrawImage(image1, new Rectangle(0, 0, image3.Width, image3.Height), 0, 0, image1.Width, image1.Height, System.Drawing.GraphicsUnit.Pixel);

            image1.Dispose();
            image2_graphics2.Dispose();

            //设置新图像为源图像画布  
            Graphics g = Graphics.FromImage(image2);
            // The canvas already holds the source image at its own size.
            //添加标记水印
            g.DrawImage(image3, 4, 4, 16, 16);
            g.Dispose();
            image3.Dispose();
            // Two requests for the same missing file can both reach this point; the lock keeps
            // their saves from overlapping, and the later save overwrites the earlier.
            lock (m_Sync)
            {
                try
                {
                    image2.Save(newImageFile);
                }
                finally
                {
                    image2.Dispose();
                }
            }
        }


        /// <summary>
        /// Grays the image.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="newImageFile">The new image file.</param>
        private static void GrayImage(String path, String newImageFile)
        {
            Bitmap image = OpenImage(path);
            Bitmap newImage = new Bitmap(image.Width, image.Height);
            Graphics image2_graphics = Graphics.FromImage(newImage);
            image2_graphics.DrawImage(image, new Rectangle(0, 0, newImage.Width, newImage.Height), 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel);

            image.Dispose();
            image2_graphics.Dispose();

            // Every pixel is read and rewritten, so cost grows with width times height.
            // Color.FromArgb with three values sets alpha to 255, so transparent areas come out
            // opaque.
            for (int y = 0; y < newImage.Height; y++)
            {
                for (int x = 0; x < newImage.Width; x++)
                {
                    int grayColor = GetGrayNumColor(newImage.GetPixel(x, y));
                    newImage.SetPixel(x, y, Color.FromArgb(grayColor, grayColor, grayColor));
                }
            }
            lock (m_Sync)
            {
                try
                {
                    newImage.Save(newImageFile);
                }
                finally
                {
                    newImage.Dispose();
                }
            }
        }

        /// <summary>
        /// 进行图片灰色化处理
        /// </summary>
        /// <param name="posClr">The positional CLR.</param>
        /// <returns></returns>
        private static int GetGrayNumColor(Color posClr)
        {
            // The three weights sum to 65536, so the shift by 16 keeps the result within 0 to 255:
            // white gives 255, and pure red (255,0,0) gives 255*19595 >> 16 = 76.
            return (posClr.R * 19595 + posClr.G * 38469 + posClr.B * 7472) >> 16;
        }


        /// <summary>
        /// Opens the image.
        /// </summary>
        /// <param name="strPhotoPath">The string photo path.</param>
        /// <returns></returns>
        private static Bitmap OpenImage(String strPhotoPath)
        {
            Bitmap result;

            //打开带标记的图片文件
            using (FileStream fsPhotoTag = new FileStream(strPhotoPath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read))
            {
                // The whole file is read into memory and the file stream closed before the bitmap
                // is used, so the source file is not left locked.
                byte[] photoBytes = new byte[fsPhotoTag.Length];

                //将图片中图片文件读取到Bytes中
                fsPhotoTag.Read(photoBytes, 0, Convert.ToInt32(fsPhotoTag.Length));
                using (MemoryStream s = new MemoryStream(photoBytes, true))
                {
                    s.Write(photoBytes, 0, photoBytes.Length);
                    s.Position = 0;

                    //打开Bytes中保存的图片
                    Bitmap bmPhoto = new Bitmap(s);
                    // A copy, since a bitmap read from a stream needs that stream while it lives.
                    result = new Bitmap(bmPhoto);
                    bmPhoto.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Conv the ert URL to path.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        private static string ConvertUrlToPath(string url)
        {
            // Only the text after the last '/' is kept, so folders in the URL are dropped:
            // "a/b/StationAlarm.png" maps to ImageRootPath combined with "StationAlarm.png". With
            // no '/' the index is -1 and the whole URL is used.
            int level = url.LastIndexOf("/");
            return Path.Combine(ApplicationServerConfiguration.Instance.ImageRootPath, url.Substring(level + 1, url.Length - level - 1));
        }
    }
}
