/*
 * Sends HTTP GET or urlencoded-form POST requests and returns the response body read as UTF-8.
 * Every public overload fills in defaults and passes them to the one private send method: a fresh
 * CookieContainer unless the caller gives one, following redirects unless told not to, and the
 * default User-Agent when ua is empty. HTTP_GO differs in passing no container and putting the
 * caller's own cookie string in the Cookie header.
 */
using System.IO;
using System.Net;
using System.Text;

namespace TBlib
{
    /// <summary>
    /// HTTP请求工具。method：0为GET，1为POST（data为urlencoded表单）；返回UTF-8正文，请求失败时抛出异常
    /// </summary>
    public static class TiebaWebRequestHelper
    {
        /// <summary>
        /// GET
        /// </summary>
        public static string http(string url)
        {
            // Each call uses a new container, so cookies set by the answer are not kept.
            return send(url, 0, "", new CookieContainer(), true, "", null);
        }

        /// <summary>
        /// GET，redirect：是否跟随重定向
        /// </summary>
        public static string http(string url, bool redirect)
        {
            return send(url, 0, "", new CookieContainer(), redirect, "", null);
        }

        /// <summary>
        /// GET，redirect：是否跟随重定向，ua：User-Agent
        /// </summary>
        public static string http(string url, bool redirect, string ua)
        {
            return send(url, 0, "", new CookieContainer(), redirect, ua, null);
        }

        /// <summary>
        /// 不带Cookie的请求
        /// </summary>
        public static string http(string url, int method, string data)
        {
            return send(url, method, data, new CookieContainer(), true, "", null);
        }

        /// <summary>
        /// 带Cookie的请求，回应的Cookie存入cookie
        /// </summary>
        public static string http(string url, int method, string data, ref CookieContainer cookie)
        {
            // The container object itself receives the response's cookies, so a caller can reuse
            // it for the next request. ref is never reassigned.
            return send(url, method, data, cookie, true, "", null);
        }

        /// <summary>
        /// 带Cookie的请求，redirect：是否跟随重定向
        /// </summary>
        public static string http(string url, int method, bool redirect, string data, ref CookieContainer cookie)
        {
            return send(url, method, data, cookie, redirect, "", null);
        }

        /// <summary>
        /// 以BDUSS串（BDUSS=XXX;）为Cookie头的请求，ua：User-Agent（空为默认）
        /// </summary>
        public static string HTTP_GO(string url, int method, string data, string bduss, string ua)
        {
            return send(url, method, data, null, true, ua, bduss);
        }

        private static string send(string url, int method, string data, CookieContainer cookie, bool redirect, string ua, string cookieHeader)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // No proxy is used, including the system default.
            request.Proxy = null;
            request.AllowAutoRedirect = redirect;
            if (cookie != null) request.CookieContainer = cookie;
            // With HTTP_GO the container is null, so this header is the only cookie source.
            if (cookieHeader != null) request.Headers.Add(HttpRequestHeader.Cookie, cookieHeader);
            if (ua != "") request.UserAgent = ua;
            // Any method other than 1 is sent as a GET, including 0.
            if (method == 1)
            {
                // data is sent as given, so the caller must already have URL-encoded the values. A
                // null data throws here.
                byte[] bs = Encoding.UTF8.GetBytes(data);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                Stream reqStream = request.GetRequestStream();
                reqStream.Write(bs, 0, bs.Length);
                reqStream.Close();
            }
            // GetResponse throws WebException on 4xx and 5xx status codes, so error pages never
            // come back as text. The using blocks close the response on every path.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // The body is read as UTF-8 whatever charset the server declares.
                return sr.ReadToEnd();
            }
        }
    }
}
