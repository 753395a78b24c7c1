/*
 * Helpers for building and reading Tieba requests: URL encoding in UTF-8 or GBK, Base64, client
 * ids and millisecond timestamps, the MD5 sign the client API checks, and cutting out text between
 * two markers. The static constructor registers GBK once, before any GBK method can run. getTbs is
 * the one place that uses TiebaWebRequestHelper: it sends the BDUSS as a cookie and reads the tbs
 * field from the JSON answer.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace TBlib
{
    /// <summary>
    /// 编码与取值工具
    /// </summary>
    public static class TiebaEncodingHelper
    {
        private static readonly Encoding gbk;
        private static readonly Random random = new Random();

        static TiebaEncodingHelper()
        {
            // On .NET Core the GBK code page is only available after this provider is registered,
            // and GetEncoding("GBK") would throw without it.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            gbk = Encoding.GetEncoding("GBK");
        }

        /// <summary>
        /// UTF-8 URL编码
        /// </summary>
        public static string encodeutf8(string s)
        {
            return HttpUtility.UrlEncode(s, Encoding.UTF8);
        }

        /// <summary>
        /// GBK URL编码
        /// </summary>
        public static string encodegbk(string s)
        {
            return HttpUtility.UrlEncode(s, gbk);
        }

        /// <summary>
        /// GBK URL解码
        /// </summary>
        public static string decodegbk(string s)
        {
            return HttpUtility.UrlDecode(s, gbk);
        }

        /// <summary>
        /// UTF-8字节的Base64
        /// </summary>
        public static string encodeBase64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// 客户端id 格式 wappc_毫秒时间戳_三位数
        /// </summary>
        public static string getCid()
        {
            // Next(100, 1000) gives 100 to 999, so the suffix always has exactly three digits.
            return "wappc_" + Timestamp() + "_" + random.Next(100, 1000);
        }

        /// <summary>
        /// 毫秒时间戳
        /// </summary>
        public static long Timestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// 客户端API签名：除sign外各项解码后的key=value依序相连，加tiebaclient!!!，取MD5大写
        /// </summary>
        public static string getSign(string posturl)
        {
            StringBuilder sb = new StringBuilder();
            // Pairs are taken in the order given, not sorted. Each pair is decoded whole, so
            // "b=2&a=1&sign=X" becomes "b=2a=1" before the suffix, and any "+" is decoded to a
            // space.
            foreach (string pair in posturl.Split('&'))
            {
                // A sign pair is skipped wherever it appears, so the same string gives the same
                // sign whether or not it already carries one.
                if (pair.StartsWith("sign=")) continue;
                sb.Append(HttpUtility.UrlDecode(pair, Encoding.UTF8));
            }
            sb.Append("tiebaclient!!!");
            // ToHexString returns uppercase hex, which gives the uppercase MD5 the client API
            // expects.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(sb.ToString())));
        }

        /// <summary>
        /// 取start与end之间的文本，找不到时抛出异常
        /// </summary>
        public static string getsubstr(string s, string start, string end)
        {
            return getsubstr(s, start, end, 0);
        }

        /// <summary>
        /// 从from处起取start与end之间的文本，找不到时抛出异常
        /// </summary>
        public static string getsubstr(string s, string start, string end, int from)
        {
            // For example, s "a[x]b" with markers "[" and "]" gives i = 1, then 2 after the start
            // marker, j = 3, and the result "x". The search for the end starts after the start
            // marker, so the start text is never counted as the end.
            int i = s.IndexOf(start, from, StringComparison.Ordinal);
            if (i == -1) throw new ArgumentException("not found: " + start);
            i += start.Length;
            int j = s.IndexOf(end, i, StringComparison.Ordinal);
            if (j == -1) throw new ArgumentException("not found: " + end);
            return s.Substring(i, j - i);
        }

        /// <summary>
        /// 取start与end之间的文本，找不到时返回空串
        /// </summary>
        public static string GetBetween(string s, string start, string end)
        {
            try
            {
                return getsubstr(s, start, end, 0);
            }
            catch (ArgumentException)
            {
                return "";
            }
        }

        /// <summary>
        /// 取当前用户的tbs
        /// </summary>
        public static string getTbs(string BDUSS)
        {
            CookieContainer cookieCon = new CookieContainer();
            // Removing "BDUSS=" and ";" lets callers pass either the bare value or the
            // "BDUSS=XXX;" form. The .baidu.com domain sends the cookie to tieba.baidu.com.
            cookieCon.Add(new Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            // A GET. If the answer has no tbs field, the cast yields null.
            return (string)JObject.Parse(TiebaWebRequestHelper.http("http://tieba.baidu.com/dc/common/tbs", 0, "", ref cookieCon))["tbs"];
        }
    }
}
