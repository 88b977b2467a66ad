/*
 * Static helpers for trimming names, showing elapsed time, looking up currencies and regions,
 * scanning text for contacts, generating reference codes, resizing images, formatting dates,
 * stripping markup and symmetric string encryption. The currency helpers each enumerate the
 * specific cultures and build a RegionInfo from every LCID, so each call scans all of them. The
 * image helpers decode bytes with System.Drawing and re-encode the result as JPEG. Encrypt and
 * Decrypt must derive their key and IV in the same order for a round trip to work.
 * QueryableExtensions adds ordering by a member name given at runtime.
 */
using Project.Repositories.UmbracoRep;
using Project.Repositories.auxCode;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Project.Repositories.auxCode
{
    public class AuxFunctions
    {
        public static string CleanName(string str)
        {
            // " #10" is removed before " #1". Otherwise "Room #10" would become "Room0" instead of
            // "Room". Strings with no '#' are returned unchanged.
            if (str.Contains("#"))
            {
                return str.Replace(" #10", "").Replace(" #1", "").Replace(" #2", "").Replace(" #3", "").Replace(" #4", "").Replace(" #5", "").Replace(" #6", "").Replace(" #7", "")
                    .Replace(" #8", "").Replace(" #9", "");
            }

            return str;
        }

        #region DateTimeFunctions

        /// <summary>
        /// Measures the time from the given moment until local now and picks the largest unit under
        /// its threshold. Convert.ToInt32 rounds half to even, so 90 minutes gives TotalHours 1.5
        /// and the result "2 h". A moment in the future gives negative minutes, which fall into the
        /// seconds branch, for example "-30 s".
        /// </summary>
        public static string SubtractTwoDates(DateTime data)
        {
            string ret;

            TimeSpan resultado = DateTime.Now.Subtract(data);

            double minutos = resultado.TotalMinutes;


            if (minutos < 1)
            {
                ret = Convert.ToInt32(resultado.TotalSeconds).ToString() + " s";
            }
            else if (minutos >= 1 && minutos < 60)
            {
                ret = Convert.ToInt32(minutos).ToString() + " min";
            }
            else if (minutos >= 60 && minutos < 1440)
            {
                ret = Convert.ToInt32(resultado.TotalHours).ToString() + " h";
            }
            else
            {
                ret = Convert.ToInt32(resultado.TotalDays).ToString() + " d";
            }

            return ret;
        }

        /// <summary>
        /// Expects three '-'-separated numbers in the order year, month, day. Fewer parts or
        /// non-numeric parts throw. The result has no time part.
        /// </summary>
        public static DateTime ConvertStringToDatetime(string date)
        {
            string[] dateArray = date.Split('-');
            return new DateTime(Convert.ToInt32(dateArray[0]), Convert.ToInt32(dateArray[1]), Convert.ToInt32(dateArray[2]));
        }

        #endregion

        /// <summary>
        /// Finds the first specific culture whose region uses the given ISO currency code, compared
        /// case-insensitively, and returns that region's symbol. When several regions share a code,
        /// culture enumeration order decides which one is used. First throws
        /// InvalidOperationException when no region matches.
        /// </summary>
        public static string GetCurrencySymbol(string code)
        {
            var cultureList = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

            var result = (from culture in cultureList
                          where culture.Name.Length > 0 && !culture.IsNeutralCulture
                          select new
                          {
                              culture,
                              region = new RegionInfo(culture.LCID)
                          }
                into c
                          where string.Equals(c.region.ISOCurrencySymbol, code, StringComparison.InvariantCultureIgnoreCase)
                          select c.region).First();
            return result.CurrencySymbol;
        }

        #region VerificarExistenciadeURLs

        public static bool StringContainsUrls(string txt)
        {
            return Regex.Matches(txt, @"(http|ftp|https):\/\/([\w\-_]+(?:(?:\.[\w\-_]+)+))([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?").Count > 0;
        }

        public static bool StringContainsEmails(string txt)
        {
            return Regex.Matches(txt, @"[a-zA-Z0-9\.]+@[a-zA-Z0-9\.]+\.[A-Za-z]+").Count > 0;
        }

        /// <summary>
        /// Needs seven or more consecutive digits. "1234567" matches, but "123 4567" does not,
        /// because separators break the run.
        /// </summary>
        public static bool StringContainsPhoneNumbers(string txt)
        {
            return Regex.IsMatch(txt, "[0-9]{7,}");
        }

        #endregion

        /// <summary>
        /// Appends a 17-digit local timestamp (year through milliseconds) and a number from 1 to
        /// 98, padded to two digits, giving 19 characters.
        /// </summary>
        public static string GenerateReferencia()
        {
            Random rnd = new Random();

            return DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + rnd.Next(1, 99).ToString("00");
        }

        /// <summary>
        /// The upper-cased prefix is followed by the 17-digit timestamp and a three-digit number
        /// from 100 to 998. A null prefix throws.
        /// </summary>
        public static string GenerateReferenciaAnuncios(string isocode)
        {
            Random rnd = new Random();

            return isocode.ToUpper() + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + rnd.Next(100, 999).ToString();
        }

        /// <summary>
        /// Next excludes its upper bound, so the value runs from 1000000 to 9999998 and always has
        /// seven digits.
        /// </summary>
        public static string GenerateReferenciaProfissional()
        {
            Random rnd = new Random();

            return rnd.Next(1000000, 9999999).ToString();
        }

        /// <summary>
        /// Uses the same search as GetCurrencySymbol but returns the whole RegionInfo. It also
        /// throws when no region uses the code.
        /// </summary>
        public static RegionInfo GetCurrency(string code)
        {
            var cultureList = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

            var result = (from culture in cultureList
                          where culture.Name.Length > 0 && !culture.IsNeutralCulture
                          select new
                          {
                              culture,
                              region = new RegionInfo(culture.LCID)
                          }
                into c
                          where string.Equals(c.region.ISOCurrencySymbol, code, StringComparison.InvariantCultureIgnoreCase)
                          select c.region).First();
            return result;
        }

        /// <summary>
        /// Gets a specific region through its two-letter ISO region code
        /// </summary>
        /// <param name="code">Two-letter ISO region code</param>
        /// <returns>RegionInfo - contains DisplayName, EnglishName, ISOCurrencySymbol</returns>
        public static RegionInfo GetCurrencyByIsoCode(string code)
        {
            var cultureList = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

            // Matching ignores case, so "PT" and "pt" find the same region. First throws when no
            // specific culture has that region.
            var result = (from culture in cultureList
                          where culture.Name.Length > 0 && !culture.IsNeutralCulture
                          select new
                          {
                              culture,
                              region = new RegionInfo(culture.LCID)
                          }
                           into c
                          where string.Equals(c.region.TwoLetterISORegionName.ToLower(), code, StringComparison.InvariantCultureIgnoreCase)
                          select c.region).First();
            return result;
        }

        /// <summary>
        /// Collects the currency code of every specific culture's region, removes duplicates and
        /// sorts with the default string comparer.
        /// </summary>
        public static List<string> GetCurrencySymbolList()
        {
            var cultureList = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

            List<string> result = (from culture in cultureList
                                   where culture.Name.Length > 0 && !culture.IsNeutralCulture
                                   select new
                                   {
                                       culture,
                                       region = new RegionInfo(culture.LCID)
                                   } into c
                                   select c.region.ISOCurrencySymbol).Distinct().OrderBy(x => x).ToList();
            return result;
        }

        /// <summary>
        /// Reads data from a stream until the end is reached. The
        /// data is returned as a byte array. An IOException is
        /// thrown if any of the underlying IO calls fail.
        /// </summary>
        /// <param name="input">The stream to read data from</param>
        /// <returns>Bytes</returns>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Reads 16 KB chunks from the stream's current position until Read returns 0. The
                // caller must rewind the stream first if needed.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Shrinks each side by the given percentage and always re-encodes as JPEG.
        /// </summary>
        public static Stream ResizeImage(byte[] imageBytes, int percentage)
        {
            using (MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
            {
                using (System.Drawing.Image imag = System.Drawing.Image.FromStream(ms))
                {
                    int originalW = imag.Width;
                    int originalH = imag.Height;

                    //percentage of the total image size to be reduced
                    double hPercent = (originalW * percentage) / 100;
                    double vPercent = (originalH * percentage) / 100;

                    int hResult = Convert.ToInt32(Math.Ceiling(originalW - hPercent));
                    int vResult = Convert.ToInt32(Math.Ceiling(originalH - vPercent));

                    // A percentage above 100 makes the result negative, and that side then keeps
                    // its original size.
                    if (hResult < 0)
                    {
                        hResult = originalW;
                    }
                    if (vResult < 0)
                    {
                        vResult = originalH;
                    }

                    using (Bitmap img = new System.Drawing.Bitmap(imag, new Size(hResult, vResult)))
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            img.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);

                            imageBytes = memoryStream.ToArray();
                        }
                    }
                }
            }

            return new MemoryStream(imageBytes);
        }

        /// <summary>
        /// Scales the image down proportionally so its width equals maxWidth. Images already within
        /// the limit are returned as the original bytes, without re-encoding.
        /// </summary>
        public static Stream ResizeImageByWidth(byte[] imageBytes, int maxWidth)
        {
            using (MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
            {
                using (System.Drawing.Image imag = System.Drawing.Image.FromStream(ms))
                {
                    int originalW = imag.Width;
                    int originalH = imag.Height;

                    if (originalW > maxWidth)
                    {
                        int diferenca = originalW - maxWidth;
                        // Gives the share of the width that exceeds the limit. For 2000x1000 with
                        // maxWidth 800, the excess is 1200 and the share is 60 percent, so the
                        // result is 800x400.
                        double percent = diferenca * 100.0 / originalW;

                        //percentage of the total image size to be reduced
                        double hPercent = (originalW * percent) / 100;
                        double vPercent = (originalH * percent) / 100;

                        int hResult = Convert.ToInt32(Math.Round(originalW - hPercent));
                        int vResult = Convert.ToInt32(Math.Ceiling(originalH - vPercent));

                        if (hResult < 0)
                        {
                            hResult = originalW;
                        }
                        if (vResult < 0)
                        {
                            vResult = originalH;
                        }

                        using (Bitmap img = new System.Drawing.Bitmap(imag, new Size(hResult, vResult)))
                        {
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                img.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);

                                imageBytes = memoryStream.ToArray();
                            }
                        }
                    }
                }
            }

            return new MemoryStream(imageBytes);
        }

        /// <summary>
        /// Draws the image scaled by the factor onto a new bitmap with high-quality settings and
        /// saves it to the target path in the source's format. Sizes are truncated: 0.5 on 1001x600
        /// gives 500x300. Any failure is caught, and then no file is written.
        /// </summary>
        public static void ReduceImageSize(double scaleFactor, Stream sourcePath, string targetPath)
        {
            try
            {
                using (var image = System.Drawing.Image.FromStream(sourcePath))
                {

                    var newWidth = (int)(image.Width * scaleFactor);
                    var newHeight = (int)(image.Height * scaleFactor);
                    using var thumbnailBitmap = new Bitmap(newWidth, newHeight);

                    using var thumbnailGraph = Graphics.FromImage(thumbnailBitmap);
                    thumbnailGraph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    thumbnailGraph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    thumbnailGraph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                    var imageRectangle = new Rectangle(0, 0, newWidth, newHeight);
                    thumbnailGraph.DrawImage(image, imageRectangle);

                    thumbnailBitmap.Save(targetPath, image.RawFormat);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds "yyyy-MM-dd HH:mm" from local time with a 24-hour clock by padding each part
        /// below 10 with a leading zero. The year is not padded.
        /// </summary>
        public static string GetTodayDateFormatted()
        {
            DateTime _hoje = DateTime.Now;

            string _year = _hoje.Year.ToString();
            string _month = _hoje.Month < 10 ? "0" + _hoje.Month.ToString() : _hoje.Month.ToString();
            string _day = _hoje.Day < 10 ? "0" + _hoje.Day.ToString() : _hoje.Day.ToString();
            string _hour = _hoje.Hour < 10 ? "0" + _hoje.Hour.ToString() : _hoje.Hour.ToString();
            string _min = _hoje.Minute < 10 ? "0" + _hoje.Minute.ToString() : _hoje.Minute.ToString();

            return _year + "-" + _month + "-" + _day + " " + _hour + ":" + _min;
        }

        public static string GetDateFormatted(DateTime date)
        {
            string _year = date.Year.ToString();
            string _month = date.Month < 10 ? "0" + date.Month.ToString() : date.Month.ToString();
            string _day = date.Day < 10 ? "0" + date.Day.ToString() : date.Day.ToString();

            return _year + "-" + _month + "-" + _day;
        }

        public static string GetTimeFormatted(DateTime date)
        {
            string _hour = date.Hour < 10 ? "0" + date.Hour.ToString() : date.Hour.ToString();
            string _min = date.Minute < 10 ? "0" + date.Minute.ToString() : date.Minute.ToString();

            return _hour + ":" + _min;
        }

        /// <summary>
        /// Returns an empty string for null. Otherwise it uses the same "yyyy-MM-dd HH:mm" layout
        /// as GetTodayDateFormatted.
        /// </summary>
        public static string GetDateTimeFormatted(DateTime? date)
        {
            if (date == null)
            {
                return string.Empty;
            }
            DateTime _date = date.GetValueOrDefault();

            string _year = _date.Year.ToString();
            string _month = _date.Month < 10 ? "0" + _date.Month.ToString() : _date.Month.ToString();
            string _day = _date.Day < 10 ? "0" + _date.Day.ToString() : _date.Day.ToString();
            string _hour = _date.Hour < 10 ? "0" + _date.Hour.ToString() : _date.Hour.ToString();
            string _min = _date.Minute < 10 ? "0" + _date.Minute.ToString() : _date.Minute.ToString();

            return _year + "-" + _month + "-" + _day + " " + _hour + ":" + _min;
        }

        public static bool emailIsValid(string email)
        {
            string expression = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";

            if (Regex.IsMatch(email, expression))
            {
                if (Regex.Replace(email, expression, string.Empty).Length == 0)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        public static string StripHtmlTags(string source)
        {
            // The lazy patterns remove each tag and each entity such as "&nbsp;" separately. '.'
            // does not cross newlines, so a tag split over two lines is left in place.
            return Regex.Replace(source, "<.*?>|&.*?;", string.Empty);
        }

        /// <summary>
        /// Removes tags but keeps entities, unlike StripHtmlTags.
        /// </summary>
        public static string StripHTML(string input)
        {
            return Regex.Replace(input, "<.*?>", String.Empty);
        }

        /// <summary>
        /// Encodes the text as UTF-16, encrypts it with AES under a key and IV derived by PBKDF2
        /// from a fixed passphrase and salt, and returns Base64. Because these inputs are fixed,
        /// the same text always gives the same output.
        /// </summary>
        public static string Encrypt(string clearText)
        {
            string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            using (Aes encryptor = Aes.Create())
            {
                var saltBytes = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, saltBytes);
                // Both values come from one derived byte stream, with the key first and then the
                // IV. Decrypt reads them in the same order, and swapping the order would give a
                // different key.
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing the CryptoStream flushes the final padded block into the memory
                        // stream before ms.ToArray reads it.
                        cs.Close();
                    }
                    clearText = Convert.ToBase64String(ms.ToArray());
                }
            }
            return clearText;
        }

        public static string Decrypt(string cipherText)
        {
            string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            // Puts back '+' characters that became spaces, as happens when Base64 passes through
            // URL query decoding. Input that is still not valid Base64 throws FormatException.
            cipherText = cipherText.Replace(" ", "+");
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes encryptor = Aes.Create())
            {
                var saltBytes = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, saltBytes);
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }
            return cipherText;
        }

        /// <summary>
        /// Keeps only ASCII letters, digits, '.' and '_'. Accented letters and other characters are
        /// dropped, so "Ação-1.txt" becomes "Ao1.txt".
        /// </summary>
        public static string RemoveSpecialCharacters(String str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

    }

    public static class QueryableExtensions
    {
        #region ExpressionsManipulation
        //OrderByDynamic
        public enum Order { Asc, Desc }
        /// <summary>
        /// Builds the lambda x =&gt; x.member and calls Queryable.OrderBy or OrderByDescending
        /// through an expression, so the query provider translates the ordering. A member name that
        /// T does not have makes PropertyOrField throw ArgumentException. The result replaces any
        /// earlier ordering instead of adding a secondary sort.
        /// </summary>
        public static IQueryable<T> OrderByDynamic<T>(this IQueryable<T> query, string orderByMember, Order direction)
        {
            var queryElementTypeParam = System.Linq.Expressions.Expression.Parameter(typeof(T));
            var memberAccess = System.Linq.Expressions.Expression.PropertyOrField(queryElementTypeParam, orderByMember);
            var keySelector = System.Linq.Expressions.Expression.Lambda(memberAccess, queryElementTypeParam);
            var orderBy = System.Linq.Expressions.Expression.Call(
                typeof(Queryable),
                direction == Order.Asc ? "OrderBy" : "OrderByDescending",
                new Type[] { typeof(T), memberAccess.Type },
                query.Expression,
                System.Linq.Expressions.Expression.Quote(keySelector));
            return query.Provider.CreateQuery<T>(orderBy);
        }
        #endregion
    }
}
