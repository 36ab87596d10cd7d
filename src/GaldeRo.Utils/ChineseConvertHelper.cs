/*
 * Makes ASCII-only file names by keeping every char below 128 and replacing each other UTF-16 code
 * unit with four uppercase hex digits.
 */
using System.Text;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 文件名转换
    /// </summary>
    public static class ChineseConvertHelper
    {
        /// <summary>
        /// 把非ASCII字符换成其十六进制编码，得到只含ASCII字符的文件名
        /// </summary>
        public static string Chinese2CipherText(string name)
        {
            StringBuilder sb = new StringBuilder();
            // An empty name returns ""; a null name throws when the loop starts.
            foreach (char c in name)
            {
                if (c < 128)
                {
                    sb.Append(c);
                }
                else
                {
                    // '中' (U+4E2D) becomes "4E2D", so "中a.jpg" gives "4E2Da.jpg". A character
                    // outside the BMP yields two 4-digit groups, one per surrogate.
                    sb.Append(((int)c).ToString("X4"));
                }
            }
            return sb.ToString();
        }
    }
}
