using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace TBlib
{
    /// <summary>
    /// 贴吧服务端操作类 请勿修改
    /// </summary>
    public class Tieba
    {
        /// <summary>
        /// 贴吧模拟wap方式登录
        /// </summary>
        /// <param name="un">用户名</param>
        /// <param name="pw">密码</param>
        /// <returns></returns>
        public static string WAPlogin(string un, string pw)
        {
            // Posts the mobile web login form to the passport endpoint and takes the session only
            // from the cookies that the response sets, not from the response body.
            String targetURI = "https://wappass.baidu.com/passport/login";
            // A plain HttpWebRequest is used here instead of TiebaWebRequestHelper, because the
            // cookie container has to be read back after the call.
            HttpWebRequest loginRequest = (HttpWebRequest)WebRequest.Create(targetURI);
            // Setting Proxy to null skips the system default proxy, so the login goes out
            // directly.
            loginRequest.Proxy = null;
            // This container collects every cookie the login response sets; the BDUSS cookie is
            // picked out of it once the response has arrived.
            CookieContainer cookieCon = new CookieContainer();
            // The user name and password are URL-encoded with TiebaEncodingHelper.encodeutf8 and
            // joined with fixed form fields; the uid field takes the value of
            // TiebaEncodingHelper.getCid.
            byte[] loginPayLoadBytes = Encoding.UTF8.GetBytes(
            "username=" + TiebaEncodingHelper.encodeutf8(un) +
           "&password=" + TiebaEncodingHelper.encodeutf8(pw) +
           "&submit=%E7%99%BB%E5%BD%95&quick_user=0&isphone=0&sp_login=waprate&uname_login=&loginmerge=1&vcodestr=&u=http%253A%252F%252Ftieba.baidu.com%252Fmo%252Fq----%252Csz%2540320_240-1-3---1%252Fm%253Ftn%253DbdIndex%2526lp%253D7202%2526uid%253D1435544283230_128&skin=default_v2&tpl=&ssid=&from=&uid=" + TiebaEncodingHelper.getCid() + "&type=1&bd_page_type=");
            loginRequest.Method = "POST";
            // The phone Safari user agent makes the request look like a mobile browser login,
            // which fits the wappass form being posted.
            loginRequest.UserAgent = "Mozilla/5.0 (iPhone; CPU iPhone OS 5_0 like Mac OS X) AppleWebKit/534.46 (KHTML, like Gecko) Version/5.1 Mobile/9A5313e Safari/7534.48.3";
            loginRequest.ContentType = "application/x-www-form-urlencoded";
            // The container must be attached before GetRequestStream, since cookies set by the
            // response are stored only if it is present when the request is sent.
            loginRequest.CookieContainer = cookieCon;
            // The body is written and the stream closed before GetResponse; GetResponse cannot
            // complete the request while the body stream is still open.
            Stream requestStream = loginRequest.GetRequestStream();
            requestStream.Write(loginPayLoadBytes, 0, loginPayLoadBytes.Length);
            requestStream.Close();

            // GetResponse throws WebException on an error status, and nothing here catches it, so
            // network or server errors reach the caller.
            HttpWebResponse loginResponse = (HttpWebResponse)loginRequest.GetResponse();
            // The body is not needed, only the cookies the response left in the container, so the
            // response is closed at once.
            loginResponse.Close();
            // Cookies are read for tieba.baidu.com, so a BDUSS cookie set for the wider .baidu.com
            // domain also matches this address.
            CookieCollection cookCol = cookieCon.GetCookies(new Uri("http://tieba.baidu.com/"));
            // Empty by default, so a login that set no BDUSS cookie returns "" and the caller can
            // treat that as failure.
            string BDUSS = "";
            // If more than one BDUSS cookie matches, the last one in the collection wins.
            foreach (Cookie me in cookCol)
            {
                if (me.Name == "BDUSS")
                {
                    // Wrapped as "BDUSS=value;", the shape the other methods expect: they strip
                    // ";" for form bodies or strip both "BDUSS=" and ";" for cookies.
                    BDUSS = "BDUSS=" + me.Value + ";";
                }
            }
            return BDUSS;
        }

        /// <summary>
        /// 贴吧模拟wap方式登录
        /// </summary>
        /// <param name="un">用户名</param>
        /// <param name="pw">密码</param>
        /// <param name="proxy">代理 格式：代理地址:代理端口 </param>
        /// <returns></returns>
        public static string WAPlogin(string un, string pw, string proxy)
        {
            // Same login as the overload above, but routed through the given proxy.
            String targetURI = "https://wappass.baidu.com/passport/login";
            HttpWebRequest loginRequest = (HttpWebRequest)WebRequest.Create(targetURI);
            // This null assignment is replaced at the proxy line below, so the request does go
            // through the given proxy.
            loginRequest.Proxy = null;
            CookieContainer cookieCon = new CookieContainer();
            // Same form body as the proxy-less overload; only the transport differs.
            byte[] loginPayLoadBytes = Encoding.UTF8.GetBytes(
            "username=" + TiebaEncodingHelper.encodeutf8(un) +
           "&password=" + TiebaEncodingHelper.encodeutf8(pw) +
           "&submit=%E7%99%BB%E5%BD%95&quick_user=0&isphone=0&sp_login=waprate&uname_login=&loginmerge=1&vcodestr=&u=http%253A%252F%252Ftieba.baidu.com%252Fmo%252Fq----%252Csz%2540320_240-1-3---1%252Fm%253Ftn%253DbdIndex%2526lp%253D7202%2526uid%253D1435544283230_128&skin=default_v2&tpl=&ssid=&from=&uid=" + TiebaEncodingHelper.getCid() + "&type=1&bd_page_type=");
            loginRequest.Method = "POST";
            loginRequest.UserAgent = "Mozilla/5.0 (iPhone; CPU iPhone OS 5_0 like Mac OS X) AppleWebKit/534.46 (KHTML, like Gecko) Version/5.1 Mobile/9A5313e Safari/7534.48.3";
            loginRequest.ContentType = "application/x-www-form-urlencoded";
            loginRequest.CookieContainer = cookieCon;
            // WebProxy(proxy, true) takes an address such as "host:port" and sends local addresses
            // directly; a malformed address throws here, before any request is made.
            loginRequest.Proxy = new WebProxy(proxy, true);
            Stream requestStream = loginRequest.GetRequestStream();
            requestStream.Write(loginPayLoadBytes, 0, loginPayLoadBytes.Length);
            requestStream.Close();
            // As in the other overload, an error status throws WebException out of this method.
            HttpWebResponse loginResponse = (HttpWebResponse)loginRequest.GetResponse();
            loginResponse.Close();
            // Cookie lookup and the BDUSS extraction below match the other overload.
            CookieCollection cookCol = cookieCon.GetCookies(new Uri("http://tieba.baidu.com/"));
            string BDUSS = "";
            foreach (Cookie me in cookCol)
            {
                if (me.Name == "BDUSS")
                {
                    BDUSS = "BDUSS=" + me.Value + ";";
                }
            }
            // Returns "BDUSS=value;" or "" when the server set no BDUSS cookie.
            return BDUSS;
        }

        /// <summary>
        /// Android方式登录  
        /// </summary>
        /// <param name="un">用户名</param>
        /// <param name="pw">密码</param>
        /// <returns>string 格式 errcode||vcode_md5||BDUSS||msg</returns>
        public static string Androidlogin(string un, string pw)
        {
            // Builds the mobile-client login body: the password is Base64-encoded first and then
            // URL-encoded, and the user name is URL-encoded once.
            string loginurl = "_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=3&_client_version=2.0.2&_phone_imei=460557100077575&from=baidu_appstore&isphone=0&net_type=3&passwd=" + TiebaEncodingHelper.encodeutf8(TiebaEncodingHelper.encodeBase64(pw)) + "&un=" + TiebaEncodingHelper.encodeutf8(un);
            // The sign is computed over the finished string and appended last, so it covers every
            // field before it.
            loginurl = loginurl + "&sign=" + TiebaEncodingHelper.getSign(loginurl);
            // Starts empty, so the fallback below always has something to replace.
            string ret = "";
            try
            {
                // A fresh cookie container per call; the session is taken from the JSON body, not
                // from cookies.
                CookieContainer cookie = new CookieContainer();
                // Sends the signed body to the HTTPS login endpoint through
                // TiebaWebRequestHelper.http with mode 1.
                ret = TiebaWebRequestHelper.http("https://c.tieba.baidu.com/c/s/login", 1, loginurl, ref cookie);
            }
            catch
            {
                // Any exception becomes a synthetic JSON error, so the parsing below always sees
                // the normal error shape; traced through the else branch it yields "-1||||程序内部错误",
                // because no anti object exists and the md5 part is empty.
                ret = "{\"error_code\":\"-1\",\"error_msg\": \"程序内部错误\"}";
            }
            // JObject.Parse throws if the server answered with something that is not JSON, and
            // that exception is not caught here.
            JObject s = JObject.Parse(ret);
            string ret_s;
            // error_code is compared as a string, so a numeric 0 in the JSON also matches after
            // the cast.
            if ((string)s["error_code"] == "0")
            {
                // The BDUSS field holds several '|' separated parts; only the first is kept.
                string[] Tmpbduss = ((string)s["user"]["BDUSS"]).Split('|');
                // The success string has three parts split by "||": the code 0, "BDUSS=value;" in
                // the same shape WAPlogin returns, and a message.
                ret_s = "0||BDUSS=" + Tmpbduss[0] + ";||登录成功!";
            }
            else
            {
                string vcodemd5;
                try
                {
                    // Reads the captcha md5 that the server includes when it wants a captcha; if
                    // anti is absent, indexing null throws and the catch below turns it into "".
                    vcodemd5 = (string)s["anti"]["vcode_md5"];
                }
                catch
                {
                    vcodemd5 = "";
                }
                // Failure string is "code||md5||message"; for example code 5 with md5 m and
                // message t gives "5||m||t".
                ret_s = (string)s["error_code"] + "||" + vcodemd5 + "||" + (string)s["error_msg"];
            }
            return ret_s;
        }

        /// <summary>
        /// Android方式登录  
        /// </summary>
        /// <param name="un">用户名</param>
        /// <param name="pw">密码</param>
        /// <param name="vcode">验证码</param>
        /// <param name="vcode_md5">验证码Md5</param>
        /// <returns>string 格式 errcode||vcode_md5||msg</returns>
        public static string Androidlogin(string un, string pw, string vcode, string vcode_md5)
        {
            //带app验证码登陆
            string loginurl = "_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.5.1&from=tieba&ka=open&net_type=1&passwd=" + TiebaEncodingHelper.encodeutf8(TiebaEncodingHelper.encodeBase64(pw)) + "&un=" + TiebaEncodingHelper.encodeutf8(un) + "&vcode=" + vcode + "&vcode_md5=" + vcode_md5;
            // The sign covers the captcha fields too, since they are part of the string before it.
            loginurl = loginurl + "&sign=" + TiebaEncodingHelper.getSign(loginurl);
            string ret = "";
            try
            {
                CookieContainer cookie = new CookieContainer();
                ret = TiebaWebRequestHelper.http("https://c.tieba.baidu.com/c/s/login", 1, loginurl, ref cookie);
            }
            catch
            {
                // Same synthetic error as the other overload, giving "-1||||程序内部错误" after the
                // branches below.
                ret = "{\"error_code\":\"-1\",\"error_msg\": \"程序内部错误\"}";
            }
            // Parse failures on a non-JSON reply propagate to the caller.
            JObject s = JObject.Parse(ret);
            string ret_s;
            if ((string)s["error_code"] == "0")
            {
                string[] Tmpbduss = ((string)s["user"]["BDUSS"]).Split('|');
                // Success has the same three-part "0||BDUSS=value;||message" shape as the overload
                // without a captcha.
                ret_s = "0||BDUSS=" + Tmpbduss[0] + ";||登录成功!";
            }
            else
            {
                string vcodemd5;
                try
                {
                    // A fresh captcha md5 is returned when the server asks again, for example
                    // after a wrong answer.
                    vcodemd5 = (string)s["anti"]["vcode_md5"];
                }
                catch
                {
                    vcodemd5 = "";
                }
                // Failure shape "code||md5||message", the same as the overload above.
                ret_s = (string)s["error_code"] + "||" + vcodemd5 + "||" + (string)s["error_msg"];
            }
            return ret_s;
        }

        /// <summary>   
        /// 获取fid
        /// </summary>   
        /// <param name="Tieba_kw">贴吧名</param>
        /// <returns></returns>   
        public static string getFid(string Tieba_kw)
        {
            string html;
            // Loads the forum's web page by name; the fid is scraped from inline script text, not
            // from an API.
            html = TiebaWebRequestHelper.http("http://tieba.baidu.com/f?ie=utf-8&kw=" + TiebaEncodingHelper.encodeutf8(Tieba_kw));
            // Takes the text between the first `forum_id":` and the next comma; the posting and
            // like methods call this, which costs each of them an extra request.
            string fid = TiebaEncodingHelper.getsubstr(html, "forum_id\":", ",", 0);
            return fid;
        }

        /// <summary>   
        /// 获取贴吧的帖子列表
        /// </summary>   
        /// <param name="BDUSS">BDUSS</param>
        /// <param name="tbname">贴吧名</param>
        /// <param name="page">页数</param>
        /// <param name="likenum">返回会员数量</param>  
        /// <param name="threadnum">返回主题数量</param>  
        /// <param name="info">返回吧介绍</param>  
        /// <param name="is_sign">返回该吧签到状态</param>
        /// <param name="is_like">返回该吧喜欢状态</param> 
        /// <param name="title">返回帖子列表标题</param>
        /// <param name="tid">返回帖子列表Tid</param>
        /// <param name="author">返回帖子作者</param>
        /// <returns></returns>   
        public static bool threadlist(string BDUSS, string tbname, string page, ref string likenum, ref string threadnum, ref string info, ref string is_sign, ref string is_like, ref string[] title, ref string[] tid, ref string[] author, ref string[] content, ref string[] times, ref string maxpage, ref string head)
        {
            // "BDUSS=value;" minus the semicolon becomes the first form field; rn=35 asks for 35
            // threads per page, and pn is the caller's page string.
            string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=3.4.0&from=an_yingyonghui&kw=" + TiebaEncodingHelper.encodeutf8(tbname) + "&net_type=3&pn=" + page + "&rn=35&st_type=tb_forumlist&timestamp=" + TiebaEncodingHelper.Timestamp();
            // The sign must be the last field, since it is computed over everything before it.
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
            try
            {

                // A hand-built POST instead of TiebaWebRequestHelper; every exception from here on
                // is caught below and turned into false.
                HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create("http://c.tieba.baidu.com/c/f/frs/page");
                // Null Proxy skips the system default proxy, as in the login methods.
                oRequest.Proxy = null;

                byte[] bs = Encoding.UTF8.GetBytes(posturl);
                oRequest.Method = "POST";
                oRequest.ContentType = "application/x-www-form-urlencoded";
                Stream reqStream = oRequest.GetRequestStream();
                reqStream.Write(bs, 0, bs.Length);
                reqStream.Close();

                // The response is read whole as text; it is expected to be JSON.
                StreamReader sr = new StreamReader(((HttpWebResponse)oRequest.GetResponse()).GetResponseStream());
                string html = sr.ReadToEnd();
                sr.Close();

                JObject json = JObject.Parse(html);
                // Anything but error code "0" takes the error branch, which puts the code and
                // message into title.
                if ((string)json["error_code"] == "0")
                {
                    // thread_list drives the loop below; if it is missing, the cast gives null and
                    // Count throws, so the method returns false.
                    JArray threads = (JArray)json["thread_list"];
                    ArrayList tmptitle = new ArrayList();
                    ArrayList tmptid = new ArrayList();
                    ArrayList tmpname = new ArrayList();
                    ArrayList tmptimes = new ArrayList();
                    ArrayList tmpcontent = new ArrayList();

                    // Forum-level values are assigned before the loop, so if a later step throws
                    // they keep their new values while the arrays keep their old ones.
                    likenum = (string)json["forum"]["member_num"];
                    threadnum = (string)json["forum"]["thread_num"];
                    info = (string)json["forum"]["slogan"];
                    // A deep path: a missing sign_in_info or user_info throws and makes the whole
                    // call return false.
                    is_sign = (string)json["forum"]["sign_in_info"]["user_info"]["is_sign_in"];
                    is_like = (string)json["forum"]["is_like"];

                    // total_page is returned as the server's string, not parsed.
                    maxpage = (string)json["page"]["total_page"];
                    head = (string)json["forum"]["avatar"];
                    // Each index i fills one entry in each list, so title[i], tid[i], author[i],
                    // content[i] and times[i] describe the same thread.
                    for (int i = 0; i < threads.Count; i++)
                    {
                        // Markers are prepended in a fixed order, so a thread that is both good
                        // and top gets "[is_good][is_top]" before its title.
                        string ex = "";
                        if ((string)json["thread_list"][i]["is_good"] == "1")
                        {
                            ex = ex + "[is_good]";
                        }
                        if ((string)json["thread_list"][i]["is_top"] == "1")
                        {
                            ex = ex + "[is_top]";
                        }
                        tmptitle.Add(ex + (string)json["thread_list"][i]["title"]);
                        tmptid.Add((string)json["thread_list"][i]["tid"]);
                        tmpname.Add((string)json["thread_list"][i]["author"]["name"]);
                        try
                        {
                            // The seconds timestamp becomes milliseconds by appending three zeros,
                            // for example 1500000000 becomes 1500000000000; the empty fallback
                            // applies only if the lookup throws.
                            tmptimes.Add((string)json["thread_list"][i]["last_time_int"] + "000");
                        }
                        catch
                        {
                            tmptimes.Add("");
                        }
                        try
                        {
                            string thdcontent;
                            // The first abstract text is HTML-encoded and followed by "...<br/>";
                            // an empty abstract array throws on [0], and the outer catch then
                            // stores "" for this thread.
                            thdcontent = HttpUtility.HtmlEncode((string)json["thread_list"][i]["abstract"][0]["text"]) + "...<br/>";
                            JArray media;
                            try
                            {
                                // A missing media field casts to null and Count throws, which the
                                // inner catch swallows, keeping the abstract text alone.
                                media = (JArray)json["thread_list"][i]["media"];
                                for (int j = 0; j < media.Count; j++)
                                {
                                    // Only media of type "3" become images; others are skipped but
                                    // still count toward the limit below.
                                    if ((string)json["thread_list"][i]["media"][j]["type"] == "3")
                                    {
                                        // The click handler gets the URL through AttrJs because it
                                        // sits in a JS string inside an HTML attribute, while src
                                        // only needs HtmlEncode.
                                        thdcontent = thdcontent + "<img onclick=\\\"callbackObj.web_showimg('" + AttrJs((string)json["thread_list"][i]["media"][j]["big_pic"]) + "')\\\" class='img_t' src='" + HttpUtility.HtmlEncode((string)json["thread_list"][i]["media"][j]["big_pic"]) + "' />";
                                    }
                                    // Breaking once j reaches 2 means at most the first three
                                    // media entries are examined, so a thread shows three images
                                    // at most.
                                    if (j >= 2)
                                    {
                                        break;
                                    }
                                }
                            }
                            catch
                            { }
                            // Added inside the outer try, so a failure before this line falls
                            // through to the "" entry instead.
                            tmpcontent.Add(thdcontent);
                        }
                        catch
                        {
                            tmpcontent.Add("");
                        }
                    }
                    // ArrayList.ToArray(typeof(string)) returns object arrays typed as string[],
                    // so the casts hold.
                    title = (string[])tmptitle.ToArray(typeof(string));
                    tid = (string[])tmptid.ToArray(typeof(string));
                    author = (string[])tmpname.ToArray(typeof(string));
                    content = (string[])tmpcontent.ToArray(typeof(string));
                    times = (string[])tmptimes.ToArray(typeof(string));

                }
                else
                {
                    // On an API error, title is reused to carry two entries, the error code then
                    // the message, and the other outputs keep their previous values.
                    ArrayList tmp = new ArrayList();
                    tmp.Add((string)json["error_code"]);
                    tmp.Add((string)json["error_msg"]);
                    title = (string[])tmp.ToArray(typeof(string));
                    return false;
                }
            }
            catch
            {
                // Any exception, including network errors and missing JSON paths, becomes false
                // with no message.
                return false;
            }
            return true;
        }

        /// <summary>   
        /// 获取帖子的楼层列表
        /// </summary>   
        /// <param name="BDUSS">BDUSS</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="page">页数</param>
        /// <param name="maxpage">返回最大页数</param>
        /// <param name="tbs">返回tbs</param>
        /// <param name="titlename">返回贴子名</param>
        /// <param name="content">返回帖子内容</param>
        /// <param name="author">返回帖子作者</param>
        /// <param name="pid">返回云端帖子id</param>
        /// <param name="leave">返回作者等级</param>
        /// <param name="time">返回发帖时间</param>
        /// <param name="head">返回作者头像URL尾</param>
        /// <returns></returns>   
        public static bool tidlist(string BDUSS, string tid, string page, ref string maxpage, ref string tbs, ref string titlename, ref string[] content, ref string[] author, ref string[] pid, ref string[] leave, ref string[] time, ref string[] head, bool is_lz, ref string[] floor, string lz_name, bool is_reserved)
        {

            // Empty by default, so the extra fields appear only when is_reserved is set.
            string isreserved_p = "";
            if (is_reserved)
            {
                // Adds q_type=2 and r=1, which are placed before rn so that they are included when
                // the sign is computed.
                isreserved_p = "&q_type=2&r=1";
            }
            // Matches thread links such as tieba.baidu.com/p/123 inside link content, so they open
            // in the app instead of the browser.
            Regex reg = new Regex(@"tieba.baidu.com/p/\d+");
            // Floor request with rn=30 posts per page; the fixed device and statistics fields go
            // out with every call.
            string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.2.2&back=0&from=1316a&kz=" + tid + "&model=GT-N7100&net_type=3&pn=" + page + isreserved_p + "&rn=30&stErrorNums=0&stMethod=2&stMode=1&stSize=13594&stTime=190&stTimesNum=1&timestamp=" + TiebaEncodingHelper.Timestamp() + "&with_floor=1";
            // For is_lz the whole string is rebuilt with lz=1 inserted, not appended, so the field
            // sits in the same place and the sign below still covers it.
            if (is_lz)
            {
                posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.2.2&back=0&from=1316a&kz=" + tid + "&lz=1&model=GT-N7100&net_type=3&pn=" + page + isreserved_p + "&rn=30&stErrorNums=0&stMethod=2&stMode=1&stSize=13594&stTime=190&stTimesNum=1&timestamp=" + TiebaEncodingHelper.Timestamp() + "&with_floor=1";
            }
            // The sign is computed over whichever of the two bodies was chosen.
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
            try
            {

                // Same hand-built POST pattern as threadlist, against the pb/page endpoint.
                HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create("http://c.tieba.baidu.com/c/f/pb/page");
                oRequest.Proxy = null;

                byte[] bs = Encoding.UTF8.GetBytes(posturl);
                oRequest.Method = "POST";
                oRequest.ContentType = "application/x-www-form-urlencoded";
                Stream reqStream = oRequest.GetRequestStream();
                reqStream.Write(bs, 0, bs.Length);
                reqStream.Close();

                StreamReader sr = new StreamReader(((HttpWebResponse)oRequest.GetResponse()).GetResponseStream());
                string html = sr.ReadToEnd();
                sr.Close();

                // Every exception from the request or the JSON paths below is caught at the end
                // and returned as false.
                JObject json = JObject.Parse(html);
                if ((string)json["error_code"] == "0")
                {
                    JArray posts = (JArray)json["post_list"];
                    ArrayList tmp_content = new ArrayList();
                    ArrayList tmp_author = new ArrayList();
                    ArrayList tmp_pid = new ArrayList();
                    ArrayList tmp_leave = new ArrayList();
                    ArrayList tmp_time = new ArrayList();
                    ArrayList tmp_head = new ArrayList();
                    ArrayList tmp_floor = new ArrayList();
                    // total_page and the anti tbs token are returned as strings; tbs is the token
                    // the posting calls need.
                    maxpage = (string)json["page"]["total_page"];
                    tbs = (string)json["anti"]["tbs"];
                    // The title comes from the first post, so a reply with an empty post_list
                    // throws on [0] and the method returns false.
                    titlename = (string)json["post_list"][0]["title"];
                    string tempauthorname;
                    // An empty lz_name means the first post's author of this page is treated as
                    // the thread owner when aligning sub-posts; callers on later pages pass the
                    // owner's name so the first post of that page is not taken instead.
                    if (lz_name == "")
                    {
                        tempauthorname = (string)json["post_list"][0]["author"]["name"];
                    }
                    else
                    {
                        tempauthorname = lz_name;
                    }
                    // One pass per floor; each builds one HTML string and one entry in each
                    // parallel list.
                    for (int i = 0; i < posts.Count; i++)
                    {
                        JArray contentinfo = (JArray)json["post_list"][i]["content"];
                        string posttext = "";
                        #region 楼层渲染
                        // Content segments are concatenated in server order; the type field
                        // decides how each is rendered.
                        for (int j = 0; j < contentinfo.Count; j++)
                        {
                            string type = ((string)json["post_list"][i]["content"][j]["type"]);
                            if (type == "0")
                            {
                                // Text holding "视频来自" is replaced by a bare line break; any other
                                // text is HTML-encoded and its newlines become <br />.
                                if (((string)json["post_list"][i]["content"][j]["text"]).IndexOf("视频来自") == -1)
                                {
                                    posttext = posttext + HttpUtility.HtmlEncode((string)json["post_list"][i]["content"][j]["text"]).Replace("\n", "<br />");
                                }
                                else
                                {
                                    posttext = posttext + "<br/>";
                                }
                            }
                            if (type == "1")
                            {
                                // Link segments carry their target in link, not text.
                                string postlinkstr = (string)json["post_list"][i]["content"][j]["link"];
                                MatchCollection linkmatches = reg.Matches(postlinkstr);
                                if (linkmatches.Count == 0)
                                {
                                    posttext = posttext + "<button type='button' title='" + HttpUtility.HtmlEncode(postlinkstr) + "' onclick='callbackObj.web_openlink(\\\"" + AttrJs(postlinkstr) + "\\\")'  class='am-btn am-btn-primary am-radius'><span class='am-external-link'></span>打开链接</button>";
                                }
                                else
                                {
                                    string linktid = linkmatches[0].Value.Replace("tieba.baidu.com/p/", "");
                                    posttext = posttext + "<button type='button' title='" + linktid + "' onclick='callbackObj.web_thread_enter2(\\\"" + linktid + "\\\")'  class='am-btn am-btn-primary am-radius'><span class='am-external-link'></span>打开帖子：" + linktid + "</button>";
                                }
                            }
                            // Emoticon names become image URLs through getemoturl; an unknown name
                            // gives an empty src.
                            if (type == "2") posttext = posttext + "<img src='" + HttpUtility.HtmlEncode(getemoturl((string)json["post_list"][i]["content"][j]["text"])) + "'/>";
                            // Images open through web_showimg with the AttrJs-escaped URL; src is
                            // only HTML-encoded.
                            if (type == "3") posttext = posttext + "        <img onclick='callbackObj.web_showimg(\\\"" + AttrJs((string)json["post_list"][i]["content"][j]["src"]) + "\\\");' class='img_t' src='" + HttpUtility.HtmlEncode((string)json["post_list"][i]["content"][j]["src"]) + "' />        ";
                            // For @-mentions, the "@" is removed from the name passed to
                            // web_user_see, while the shown text keeps it.
                            if (type == "4") posttext = posttext + "<a onclick='callbackObj.web_user_see(\\\"" + AttrJs(((string)json["post_list"][i]["content"][j]["text"]).Replace("@", "")) + "\\\");' >" + HttpUtility.HtmlEncode((string)json["post_list"][i]["content"][j]["text"]) + "</a>";
                            if (type == "5")
                            {
                                // Video segments render as a button that opens the text value as a
                                // link.
                                string videostr = (string)json["post_list"][i]["content"][j]["text"];
                                posttext = posttext + "<button type='button' title='" + HttpUtility.HtmlEncode(videostr) + "' onclick='callbackObj.web_openlink(\\\"" + AttrJs(videostr) + "\\\")'  class='am-btn am-btn-primary am-radius'><span class='am-external-link'></span>打开视频</button>";
                            }
                            try
                            {
                                // Looks one segment ahead; on the last segment the index is out of
                                // range, the lookup throws and the empty catch adds nothing.
                                string nexttype = (string)json["post_list"][i]["content"][j + 1]["type"];
                                // A <br/> goes in only where the content switches between an image
                                // and a non-image, so a run of images stays on one line.
                                if (nexttype == "3" & type != "3")
                                {
                                    posttext = posttext + "<br/>";
                                }
                                else if (type == "3" & nexttype != "3")
                                {
                                    posttext = posttext + "<br/>";
                                }
                            }
                            catch
                            { }
                        }
                        #endregion
                        #region 追加楼中楼信息
                        // Each floor's HTML ends in a div whose id is "sub_panel_" plus the post
                        // id, opened here and left for the caller to fill and close.
                        posttext = posttext + "<br/><br/><div id='sub_panel_" + (string)json["post_list"][i]["id"] + "'>";
                        // Sub-posts are rendered only when the server reports a non-zero count.
                        if ((string)json["post_list"][i]["sub_post_number"] != "0")
                        {
                            string floorstr = (string)json["post_list"][i]["floor"];
                            string sub_post_number = (string)json["post_list"][i]["sub_post_number"];
                            #region 二楼层渲染
                            // The sub-posts sit one level down, at sub_post_list.sub_post_list.
                            JArray subcontentinfo = (JArray)json["post_list"][i]["sub_post_list"]["sub_post_list"];
                            string subposttext = "<ul class='am-comments-list am-comments-list-flip'>";
                            for (int j = 0; j < subcontentinfo.Count; j++)
                            {
                                string subposttname = (string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["author"]["name"];
                                string subpostheadurl = (string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["author"]["portrait"];
                                // Seconds plus "000" become milliseconds, then local time, then a
                                // relative label such as "3天前".
                                string subposttime = DateStringFromNow(ConvertIntDateTime(Convert.ToDouble((string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["time"] + "000")));
                                // The name is escaped twice over: for a JS string inside an
                                // attribute, and separately for plain HTML text.
                                string subpostnamejs = AttrJs(subposttname);
                                string subpostnamehtml = HttpUtility.HtmlEncode(subposttname);
                                // Sub-posts whose author matches tempauthorname are laid out on
                                // the left with the avatar floated left; all others are flipped to
                                // the right.
                                if (tempauthorname == subposttname)
                                {
                                    subposttext = subposttext + "<li class='am-comment am-comment-primary list-left'>";
                                    // The avatar URL is built from the portrait value on the himg
                                    // host, HTML-encoded.
                                    subposttext = subposttext + "<a onclick='callbackObj.web_user_see(\\\"" + subpostnamejs + "\\\");'  id='" + subpostnamehtml + "'>" +
                                        "<img style='float:left;'  src='http://himg.bdimg.com/sys/portrait/item/" + HttpUtility.HtmlEncode(subpostheadurl) + "' class='am-comment-avatar' height='48' width='48'>";
                                }
                                else
                                {
                                    subposttext = subposttext + "<li class='am-comment am-comment-flip list-unlz '>";
                                    subposttext = subposttext + "<a onclick='callbackObj.web_user_see(\\\"" + subpostnamejs + "\\\");'  id='" + subpostnamehtml + "'>" +
                                        "<img style='float:right;' src='http://himg.bdimg.com/sys/portrait/item/" + HttpUtility.HtmlEncode(subpostheadurl) + "' class='am-comment-avatar' height='48' width='48'>";
                                }
                                subposttext = subposttext + "</a>" +
                                    "<div class='am-comment-main'>" +
                                    "<header class='am-comment-hd'>" +
                                    "<div class='am-comment-meta'>" +
                                    "<a onclick='callbackObj.web_user_see(\\\"" + subpostnamejs + "\\\");' class='am-comment-author'>" +
                                    subpostnamehtml + "&nbsp;&nbsp;";
                                // "1" or "0" tells the reply handler whether the page was loaded
                                // in owner-only mode.
                                string lzornot = "0";
                                if (is_lz)
                                {
                                    lzornot = "1";
                                }
                                // The reply button passes, in order: tid, floor post id, floor
                                // number, sub-post author, sub-post id, page, lz_name and the mode
                                // flag; the handler on the other side must read the same order.
                                subposttext = subposttext + "</a>&nbsp;&nbsp;<time datetime='" + subposttime + "' >" + subposttime + "</time>" +
                                    "<span style=\"float:right;\" onclick='callbackObj.web_tidreply3(\\\"" + tid + "\\\",\\\"" + (string)json["post_list"][i]["id"] + "\\\",\\\"" + floorstr + "\\\",\\\"" +
                                    subpostnamejs + "\\\",\\\"" + (string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["id"] + "\\\",\\\"" + page + "\\\",\\\"" + AttrJs(lz_name) + "\\\",\\\"" + lzornot +
                                    "\\\")' class=\"am-badge am-badge-primary am-radius\">回复</span>" +
                                    "</div>" +
                                    "</header>" +
                                    "<div class='am-comment-bd'>";

                                // Sub-post content uses a smaller set of types: 0, 1, 2 and 4 are
                                // rendered, and any other type is dropped.
                                JArray subcontentinfo2 = (JArray)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["content"];
                                for (int k = 0; k < subcontentinfo2.Count; k++)
                                {
                                    string subtype = ((string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["content"][k]["type"]);
                                    if (subtype == "0")
                                    {
                                        string subposttextraw = (string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["content"][k]["text"];
                                        // The lazy pattern takes the shortest name before " :", so
                                        // "回复 abc :hi" gives the name "abc".
                                        Regex reg2 = new Regex(@"回复 (.+?) :");
                                        MatchCollection match = reg2.Matches(subposttextraw);
                                        // Encoding happens before the replacement, so the search
                                        // string is encoded the same way and still matches names
                                        // that contain &, < or quotes.
                                        string subposttextstr = HttpUtility.HtmlEncode(subposttextraw);
                                        if (match.Count == 0)
                                        {
                                            subposttext = subposttext + subposttextstr;
                                        }
                                        else
                                        {
                                            string uname = match[0].Value.Replace("回复 ", "").Replace(" :", "");
                                            // Only the first "回复 name :" prefix becomes a
                                            // clickable badge, but Replace swaps every copy of
                                            // that exact encoded text.
                                            subposttextstr = subposttextstr.Replace(HttpUtility.HtmlEncode(match[0].Value), "<span onclick=\"callbackObj.web_user_see(\\'" + AttrJs(uname) + "\\');\" class=\"am-badge am-radius\">回复 ：" + HttpUtility.HtmlEncode(uname) + "</span>     ");
                                            subposttext = subposttext + subposttextstr;
                                        }
                                    }
                                    if (subtype == "1")
                                    {
                                        string submatches = (string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["content"][k]["link"];

                                        // The same thread-link pattern as for floor content,
                                        // applied to sub-post links.
                                        MatchCollection matches = reg.Matches(submatches);
                                        if (matches.Count == 0)
                                        {
                                            subposttext = subposttext + "<button type='button' title='" + HttpUtility.HtmlEncode(submatches) + "' onclick='callbackObj.web_openlink(\\\"" + AttrJs(submatches) + "\\\")'  class='am-btn  am-btn-primary am-radius'><span class='am-external-link'></span>打开链接</button>";
                                        }
                                        else
                                        {
                                            string tidtemp = matches[0].Value.Replace("tieba.baidu.com/p/", "");
                                            subposttext = subposttext + "<button type='button' title='" + tidtemp + "' onclick='callbackObj.web_thread_enter2(\\\"" + tidtemp + "\\\")'  class='am-btn am-btn-primary am-radius'><span class='am-external-link'></span>打开帖子：" + tidtemp + "</button>";
                                        }
                                    }
                                    if (subtype == "2") subposttext = subposttext + "<img src='" + HttpUtility.HtmlEncode(getemoturl((string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["content"][k]["text"])) + "'/>";
                                    if (subtype == "4") subposttext = subposttext + "<a onclick='callbackObj.web_user_see(\\\"" + AttrJs(((string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["content"][k]["text"]).Replace("@", "")) + "\\\");' >" + HttpUtility.HtmlEncode((string)json["post_list"][i]["sub_post_list"]["sub_post_list"][j]["content"][k]["text"]) + "</a>";
                                }
                                // Closes the body div, the main div and the list item opened for
                                // this sub-post.
                                subposttext = subposttext + "</div></div></li>";
                            }

                            // A "more" link appears only when there are more than 2 sub-posts, and
                            // it reports the count minus 2 as not yet loaded.
                            if (Convert.ToInt32(sub_post_number) > 2)//大于2显示
                            {
                                // data-maxpage is the sub-post page count at 30 per page: 20 gives
                                // 0.67 and so 1, 30 gives exactly 1 and so Ceiling(1)=1, 45 gives
                                // Ceiling(1.5)=2.
                                subposttext = subposttext + "<a title='" + sub_post_number + "'  floor='" + floorstr + "'  id='sub" + (string)json["post_list"][i]["id"] + "' data-maxpage='" + (Convert.ToDouble(sub_post_number) / 30 > 0 & Convert.ToDouble(sub_post_number) / 30 < 1 ? 1 : Math.Ceiling((decimal)(Convert.ToDouble(sub_post_number) / 30))) + "' tag='1'  onclick='openfloor(\\\"" + (string)json["post_list"][i]["id"] + "\\\")' style='margin-left: 60px;'>-还有[" + (Convert.ToInt32(sub_post_number) - 2) + "]楼没有加载，点击加载-</a>";
                            }
                            subposttext = subposttext + "</ul>";
                            #endregion
                            // The sub-post list is appended after the floor's own content, inside
                            // the sub_panel div opened above.
                            posttext += subposttext;
                        }
                        #endregion
                        #region 添加信息
                        // Every double quote in the finished HTML gets a backslash in front before
                        // it is stored.
                        tmp_content.Add(posttext.Replace("\"", "\\\""));
                        // The remaining fields are stored raw, with no HTML encoding; index i in
                        // every array refers to the same floor.
                        tmp_author.Add((string)json["post_list"][i]["author"]["name"]);
                        tmp_leave.Add((string)json["post_list"][i]["author"]["level_id"]);
                        tmp_pid.Add((string)json["post_list"][i]["id"]);
                        // time is the server's raw value here; unlike sub-posts, no relative label
                        // is made.
                        tmp_time.Add((string)json["post_list"][i]["time"]);
                        tmp_head.Add((string)json["post_list"][i]["author"]["portrait"]);
                        tmp_floor.Add((string)json["post_list"][i]["floor"]);
                        #endregion
                    }
                    content = (string[])tmp_content.ToArray(typeof(string));
                    author = (string[])tmp_author.ToArray(typeof(string));
                    pid = (string[])tmp_pid.ToArray(typeof(string));
                    leave = (string[])tmp_leave.ToArray(typeof(string));
                    time = (string[])tmp_time.ToArray(typeof(string));
                    head = (string[])tmp_head.ToArray(typeof(string));
                    floor = (string[])tmp_floor.ToArray(typeof(string));
                }
                else
                {
                    ArrayList tmp = new ArrayList();
                    tmp.Add((string)json["error_code"]);
                    tmp.Add((string)json["error_msg"]);
                    // On an API error, content carries the code and message and the other arrays
                    // are left as they were.
                    content = (string[])tmp.ToArray(typeof(string));
                    return false;
                }
            }
            catch
            {
                // Returns false on any exception, without a message.
                return false;
            }

            return true;
        }

        /// <summary>   
        /// 获取楼层的回复列表
        /// </summary>   
        /// <param name="BDUSS">BDUSS</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="pid">帖子的pid</param>
        /// <param name="page">页数</param>
        /// <param name="maxpage">返回最大页数</param>
        /// <param name="content">返回帖子内容</param>
        /// <param name="author">返回帖子作者</param>
        /// <param name="leave">返回作者等级</param>
        /// <param name="time">返回发帖时间</param>
        /// <param name="head">返回作者头像URL尾</param>
        /// <param name="ppid">云端楼层Id</param>
        /// <returns></returns>   
        public static bool floorlist(string BDUSS, string tid, string pid, string page, ref string maxpage, ref string[] content, ref string[] author, ref string[] leave, ref string[] time, ref string[] head, ref string[] ppid, bool isrefresh)
        {
            // Thread-link pattern for the "open thread" buttons in sub-post content.
            Regex reg = new Regex(@"tieba.baidu.com/p/\d+");
            // Sub-post page request for one floor: pid picks the floor, pn the page, with 30 per
            // page.
            string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.2.2&back=0&from=1316a&kz=" + tid + "&model=GT-N7100&net_type=3&pid=" + pid + "&pn=" + page + "&rn=30&stErrorNums=0&stMethod=2&stMode=1&stSize=13594&stTime=190&stTimesNum=1&timestamp=" + TiebaEncodingHelper.Timestamp() + "&with_floor=1";
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);

            // Unlike tidlist there is no try here: network errors, a non-JSON body or a missing
            // path throw out to the caller.
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create("http://c.tieba.baidu.com/c/f/pb/floor");
            oRequest.Proxy = null;

            byte[] bs = Encoding.UTF8.GetBytes(posturl);
            oRequest.Method = "POST";
            oRequest.ContentType = "application/x-www-form-urlencoded";
            Stream reqStream = oRequest.GetRequestStream();
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();

            StreamReader sr = new StreamReader(((HttpWebResponse)oRequest.GetResponse()).GetResponseStream());
            string html = sr.ReadToEnd();
            sr.Close();

            // A body that is not JSON throws here.
            JObject json = JObject.Parse(html);
            if ((string)json["error_code"] == "0")
            {
                JArray subposts = (JArray)json["subpost_list"];
                ArrayList tmp_content = new ArrayList();
                ArrayList tmp_author = new ArrayList();
                ArrayList tmp_leave = new ArrayList();
                ArrayList tmp_time = new ArrayList();
                ArrayList tmp_head = new ArrayList();
                ArrayList tmp_pid = new ArrayList();
                maxpage = (string)json["page"]["total_page"];
                // The start index is 0 when isrefresh is set; otherwise page "1" starts at 2,
                // skipping the first two sub-posts of page 1, and any other page starts at 0.
                for (int i = isrefresh == true ? 0 : ((page == "1") ? 2 : 0); i < subposts.Count; i++)
                {
                    JArray contentinfo = (JArray)json["subpost_list"][i]["content"];
                    string posttext = "";
                    #region 渲染楼层
                    // Rendering follows tidlist's sub-post rules, but the handlers here use \'
                    // quoting inside double-quoted attributes.
                    for (int j = 0; j < contentinfo.Count; j++)
                    {
                        if (((string)json["subpost_list"][i]["content"][j]["type"]) == "0")
                        {
                            string postcontentraw = (string)json["subpost_list"][i]["content"][j]["text"];
                            // The lazy pattern takes the shortest name before " :", so "回复 abc
                            // :hi" gives "abc".
                            Regex reg2 = new Regex(@"回复 (.+?) :");
                            MatchCollection match = reg2.Matches(postcontentraw);
                            // Encoded first, then newlines become <br />; the replacement below
                            // searches for the encoded form of the match.
                            string postcontentstr = HttpUtility.HtmlEncode(postcontentraw).Replace("\n", "<br />");
                            if (match.Count == 0)
                            {
                                posttext = posttext + postcontentstr;
                            }
                            else
                            {
                                string uname = match[0].Value.Replace("回复 ", "").Replace(" :", "");
                                // The first "回复 name :" prefix becomes a clickable badge calling
                                // web_user_see with the AttrJs-escaped name.
                                postcontentstr = postcontentstr.Replace(HttpUtility.HtmlEncode(match[0].Value), "<span onclick=\"callbackObj.web_user_see(\\'" + AttrJs(uname) + "\\');\" class=\"am-badge am-radius\">回复 ：" + HttpUtility.HtmlEncode(uname) + "</span>     ");
                                posttext = posttext + postcontentstr;
                            }
                        }
                        if (((string)json["subpost_list"][i]["content"][j]["type"]) == "1")
                        {
                            string postlinkstr = (string)json["subpost_list"][i]["content"][j]["link"];

                            MatchCollection matchs = reg.Matches(postlinkstr);
                            // No thread link in the target means a plain "open link" button;
                            // otherwise the thread id becomes an "open thread" button.
                            if (matchs.Count == 0)
                            {
                                posttext = posttext + "<button type='button' title='" + HttpUtility.HtmlEncode(postlinkstr) + "' onclick=\"callbackObj.web_openlink(\\'" + AttrJs(postlinkstr) + "\\');\"  class='am-btn  am-btn-primary am-radius'><span class='am-external-link'></span>打开链接</button>";
                            }
                            else
                            {
                                string tidtemp = matchs[0].Value.Replace("tieba.baidu.com/p/", "");
                                posttext = posttext + "<button type='button' title='" + tidtemp + "' onclick=\"callbackObj.web_thread_enter2(\\'" + tidtemp + "\\');\"  class='am-btn am-btn-primary am-radius'><span class='am-external-link'></span>打开帖子：" + tidtemp + "</button>";
                            }
                        }
                        if (((string)json["subpost_list"][i]["content"][j]["type"]) == "2") posttext = posttext + "<img src='" + HttpUtility.HtmlEncode(getemoturl((string)json["subpost_list"][i]["content"][j]["text"])) + "'/>";
                        if (((string)json["subpost_list"][i]["content"][j]["type"]) == "3")
                        {
                            // Images in sub-posts get a line break on each side, so each one
                            // stands on its own line.
                            posttext = posttext + "<br/><img onclick=\"callbackObj.web_showimg(\\'" + AttrJs((string)json["subpost_list"][i]["content"][j]["src"]) + "\\');\"class='img_t' src='" + HttpUtility.HtmlEncode((string)json["subpost_list"][i]["content"][j]["src"]) + "' /><br/>";
                        }
                        // As in tidlist, the "@" is removed only from the handler argument.
                        if (((string)json["subpost_list"][i]["content"][j]["type"]) == "4") posttext = posttext + "<a onclick='callbackObj.web_user_see(\\\"" + AttrJs(((string)json["subpost_list"][i]["content"][j]["text"]).Replace("@", "")) + "\\\");' >" + HttpUtility.HtmlEncode((string)json["subpost_list"][i]["content"][j]["text"]) + "</a>";
                    }
                    #endregion
                    #region 加载信息
                    // Double quotes get a backslash before storing, the same as in tidlist.
                    tmp_content.Add(posttext.Replace("\"", "\\\""));
                    // Author, level, id, time and portrait are stored raw, with index i matching
                    // the content entry.
                    tmp_author.Add((string)json["subpost_list"][i]["author"]["name"]);
                    tmp_leave.Add((string)json["subpost_list"][i]["author"]["level_id"]);
                    tmp_pid.Add((string)json["subpost_list"][i]["id"]);
                    tmp_time.Add((string)json["subpost_list"][i]["time"]);
                    tmp_head.Add((string)json["subpost_list"][i]["author"]["portrait"]);
                    #endregion
                }
                // Arrays are replaced only on success; the error branch below writes only content.
                content = (string[])tmp_content.ToArray(typeof(string));
                author = (string[])tmp_author.ToArray(typeof(string));
                leave = (string[])tmp_leave.ToArray(typeof(string));
                time = (string[])tmp_time.ToArray(typeof(string));
                head = (string[])tmp_head.ToArray(typeof(string));
                ppid = (string[])tmp_pid.ToArray(typeof(string));
            }
            else
            {
                ArrayList tmp = new ArrayList();
                tmp.Add((string)json["error_code"]);
                tmp.Add((string)json["error_msg"]);
                // On an API error, content holds [error_code, error_msg] and the method returns
                // false.
                content = (string[])tmp.ToArray(typeof(string));
                return false;
            }
            return true;

        }

        /// <summary>
        /// 获取Sug里的BDFeed
        /// </summary>
        /// <param name="BDUSS"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static List<BDFeed> GetBDFeed(string BDUSS)
        {
            // The result list; items are copied in one per match, and their authorhead is filled
            // in after the avatar threads finish.
            List<BDFeed> BDFeeds = new List<BDFeed>();
            BDFeed body;
            // One instance is reused for every match and added on each pass; the copy-then-replace
            // step at the end means the list needs its own copy of each item.
            body = new BDFeed();

            // Asks for up to 25 items from the followed-forum feed.
            string url = "http://tieba.baidu.com/f/index/feedlist?is_new=1&tag_id=like&limit=25&last_tid=0";

            string data;
            // Each match is one feed item's HTML, from its list item to the closing span and divs.
            string pattern =
                "<li class=\"clearfix j_feed_li \"(.+?)</span></div></div></li>";
            
            CookieContainer cookieCon = new System.Net.CookieContainer();
            // The session goes in as a bare cookie value for .baidu.com.
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            // The feed comes as JSON whose data.html field holds the HTML that the pattern is run
            // against.
            JObject jsondingyue = JObject.Parse(TiebaWebRequestHelper.http(url, 0, true, "", ref cookieCon));

            // The avatar array is sized to the match count; the same regex over the same text runs
            // again below, so the counts agree and every index used is in range.
            postheadurl = new string[Regex.Matches((string)jsondingyue["data"]["html"], pattern).Count];
            // startthread counts threads started and is each item's index; finishthread is shared
            // with the workers and reset before any of them start.
            int startthread = 0;
            finishthread = 0;
            foreach (Match m in Regex.Matches((string)jsondingyue["data"]["html"], pattern))
            {
                data = m.Value;
                // Each field is the text between two fixed markers in the item's HTML.
                body.PostUrl = TiebaEncodingHelper.getsubstr(data, "data-thread-id=\"",
                    "\">");
                body.TBName = TiebaEncodingHelper.getsubstr(data, "class=\"n_name feed-forum-link\" title=\"",
                    "\" data-id");
                body.Title = TiebaEncodingHelper.getsubstr(data, "title feed-item-link\" title=\"",
                    "\" data-id");
                body.PostAuthor = TiebaEncodingHelper.getsubstr(data, "class=\"post_author\">",
                    "</a>");
                body.PostTime = TiebaEncodingHelper.getsubstr(data, "class=\"time\">",
                    "</span>");
                body.PostSign = TiebaEncodingHelper.getsubstr(data, "<em data-num=\"",
                    "\">");
                // Each worker gets the author name and its own slot index as strings.
                string[] feedauthor = new string[2];
                feedauthor[0] = body.PostAuthor;
                feedauthor[1] = startthread.ToString();
                startthread++;
                // One thread per item fetches that author's avatar in getuserimgstr and writes it
                // into postheadurl at its index.
                Thread thread = new Thread(getuserimgstr);   
                thread.Start(feedauthor);
                
                try
                {
                    // A missing text block falls back to "".
                    body.Content = TiebaEncodingHelper.getsubstr(data, "<div class=\"n_txt\">",
                        "</div>");
                }
                catch
                {
                    body.Content = "";
                }
                try
                {
                    // The first image's original URL, cut at the width attribute; a failed lookup
                    // falls back to "".
                    body.ImageUrl = TiebaEncodingHelper.getsubstr(data, "original=\"", "\" oriWidth=");

                }
                catch
                {
                    body.ImageUrl = "";
                }
                BDFeeds.Add(body);

            }
            // Polls every 300 ms until all workers have counted themselves done; with no matches
            // both counters are 0, and the loop exits at once, giving an empty list.
            while (true)
            {
                if (finishthread == startthread)
                {
                    // Each item is copied out, given its avatar, and written back at the same
                    // index, so the order stays the same.
                    for (int i = 0; i < startthread; i++)
                    {
                        BDFeed tmp = BDFeeds[i];
                        tmp.authorhead = postheadurl[i];
                        BDFeeds.RemoveAt(i);
                        BDFeeds.Insert(i, tmp);
                    }
                    break;
                }
                Thread.Sleep(300);
            }
            // The method is Synchronized because the avatar array and counter are static, so a
            // second call at the same moment would reset them under the first one's workers.
            return BDFeeds;
        }

        /// <summary>
        /// 获取贴吧搜索结果
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="page"></param>
        /// <param name="result"></param>
        /// <param name="maxpage"></param>
        /// <returns></returns>
        public static bool getSearchResult(string keyword, string page, ref string[] result, ref string maxpage)
        {
            string html = "";
            try
            {
                // Page 1 is requested without pn; later pages add pn, with 10 results per page.
                if (page == "1")
                {
                    html = TiebaWebRequestHelper.http("http://tieba.baidu.com/f/search/res?ie=utf-8&qw=" + TiebaEncodingHelper.encodeutf8(keyword) + "&rn=10&un=&sm=1", true);
                }
                else
                {
                    html = TiebaWebRequestHelper.http("http://tieba.baidu.com/f/search/res?ie=utf-8&qw=" + TiebaEncodingHelper.encodeutf8(keyword) + "&rn=10&un=&sm=1&pn=" + page, true);
                }
            }
            catch
            {
                // A failed fetch returns false, leaving result and maxpage untouched.
                return false;
            }
            // Results are flattened, six strings per hit, in the order of the six patterns below.
            ArrayList list = new ArrayList();
            try
            {
                // Each pattern grabs one field of every hit; the fields are paired by index across
                // the six match lists.
                Regex reg0 = new Regex(@"class=""bluelink"" target=""_blank"" >(.+?)</a></span>");
                Regex reg1 = new Regex(@"<div class=""p_content"">(.+?)</div>");
                Regex reg2 = new Regex(@"target=""_blank""><font class=""p_violet"">(.+?)</font></a>作者");
                Regex reg3 = new Regex(@"target=_blank><font class=""p_violet"">(.+?)</font></a>            <font class=""");
                Regex reg4 = new Regex(@"<font class=""p_green p_date"">(.+?)</font>");
                Regex reg5 = new Regex(@"<a class=""bluelink"" href=""/p/\d+");
                MatchCollection match0 = reg0.Matches(html);
                MatchCollection match1 = reg1.Matches(html);
                MatchCollection match2 = reg2.Matches(html);
                MatchCollection match3 = reg3.Matches(html);
                MatchCollection match4 = reg4.Matches(html);
                MatchCollection match5 = reg5.Matches(html);
                // match2 sets the hit count; if any other list is shorter, indexing throws and the
                // catch puts the error entries in place.
                for (int i = 0; i < match2.Count; i++)
                {
                    // The wrapping markup and <em> highlight tags are stripped, leaving plain
                    // text.
                    list.Add(match0[i].Value.Replace("class=\"bluelink\" target=\"_blank\" >", "").Replace("</a></span>", "").Replace("<em>", "").Replace("</em>", ""));
                    list.Add(match1[i].Value.Replace("<div class=\"p_content\">", "").Replace("</div>", "").Replace("<em>", "").Replace("</em>", ""));
                    list.Add(match2[i].Value.Replace("target=\"_blank\"><font class=\"p_violet\">", "").Replace("</font></a>作者", ""));
                    list.Add(match3[i].Value.Replace("target=_blank><font class=\"p_violet\">", "").Replace("</font></a>            <font class=\"", ""));
                    list.Add(match4[i].Value.Replace("<font class=\"p_green p_date\">", "").Replace("</font>", ""));
                    // Only the numeric thread id after "/p/" is kept.
                    list.Add(match5[i].Value.Replace(@"<a class=""bluelink"" href=""/p/", ""));
                }
                // With no hits the list is empty, list[3] throws, and the catch below stores the
                // error entries; the check itself catches a hit whose fourth field is blank.
                if (list[3].ToString() == "")
                {
                    list.Clear();
                    // The error shape is six entries with "err" second, so callers reading in
                    // steps of six see one entry that marks the error.
                    list.Add(null);
                    list.Add("err");
                    list.Add(null);
                    list.Add(null);
                    list.Add(null);
                    list.Add(null);
                }
            }
            catch
            {
                list.Clear();
                list.Add(null);
                list.Add("err");
                list.Add(null);
                list.Add(null);
                list.Add(null);
                list.Add(null);
            }
            result = (string[])list.ToArray(typeof(string));
            string maxpage0;
            try
            {
                // The last page number is taken from the "尾页" link.
                Regex reg_tpage = new Regex("&pn=\\d+\" class=\"last\">尾页</a>");
                maxpage0 = reg_tpage.Matches(html)[0].Value.Replace("&pn=", "").Replace("\" class=\"last\">尾页</a>", "");
                // Any miss, whether no link or an empty number, becomes "1", so a single-page
                // result has maxpage "1".
                if (maxpage0 == "") maxpage0 = "1";
            }
            catch
            {
                maxpage0 = "1";
            }
            maxpage = maxpage0;
            // Returns true even when result holds the error entries; only a failed fetch gives
            // false.
            return true;

        }

        /// <summary>   
        /// 获取实时话题
        /// </summary>   
        /// <returns></returns>   
        public static List<HotMsg> GetHotMsg()
        {
            Match LastMatch;
            // The hot-topic page embeds JSON in script; the pattern takes everything from "ret":
            // up to the trailing "ie":"utf-8"} object.
            LastMatch = Regex.Match((new WebClient()).DownloadString(@"http://tieba.baidu.com/mo/q/hotMessage/list"), "\"ret\":[\\S\\s]+?,\"ie\":\"utf-8\"\\},");
            // The ie suffix is cut off and braces added to make the slice a JSON object of the
            // form {"ret":[...]}; with no match it becomes "{}", and reading ret then throws out
            // of this method.
            string TopicString = "{" + LastMatch.Value.Replace(",\"ie\":\"utf-8\"},", "") + "}";
            List<HotMsg> toplist = new List<HotMsg>();
            JObject jso = JObject.Parse(TopicString);
            // At most 20 topics, fewer if the page lists fewer.
            for (int i = 0; i < Math.Min(20, ((JArray)jso["ret"]).Count); i++)
            {
                HotMsg hotmsg = new HotMsg();
                hotmsg.mul_id = (string)jso["ret"][i]["mul_id"];
                hotmsg.mul_name = (string)jso["ret"][i]["mul_name"];
                // Discussion count and tag come from the nested topic_info object; a missing
                // topic_info throws.
                hotmsg.real_discuss_num = (string)jso["ret"][i]["topic_info"]["real_discuss_num"];
                hotmsg.topic_tag = (string)jso["ret"][i]["topic_info"]["topic_tag"];
                toplist.Add(hotmsg);
            }
            return toplist;
        }

        /// <summary>
        /// 贴吧表情转网址
        /// </summary>
        /// <param name="emotname">表情</param>
        /// <returns></returns>

        public static string getemoturl(string emotname)
        {
            #region 表情
            // Checks run in order and the first substring hit wins, so the more specific names
            // come first: "bd_123" matches "bd_" before the later "b_" and "b" checks, and "B_" is
            // case-sensitive.
            if (emotname.IndexOf("llb") != -1) return "http://tb2.bdstatic.com/tb/editor/images/luoluobu/" + emotname + ".gif";
            // Names holding "image_" are client emoticons: after removing "image_emoticon", one or
            // two characters left, such as "image_emoticon5", give the client PNG; anything longer
            // gives a fixed face image.
            if (emotname.IndexOf("image_") != -1)
            {
                if (emotname.Replace("image_emoticon", "").Length == 1 || emotname.Replace("image_emoticon", "").Length == 2)
                {
                    return "http://static.tieba.baidu.com/tb/editor/images/client/" + emotname + ".png";
                }
                else return "http://tb2.bdstatic.com/tb/editor/images/face/i_f01.png";//404
            }
            if (emotname.IndexOf("xyj") != -1) return "http://tb2.bdstatic.com/tb/editor/images/xyj/" + emotname + ".gif";
            if (emotname.IndexOf("bearchildren") != -1) return "http://tb2.bdstatic.com/tb/editor/images/bearchildren/" + emotname + ".gif";
            if (emotname.IndexOf("tiexing") != -1) return "http://tb2.bdstatic.com/tb/editor/images/tiexing/" + emotname + ".gif";
            if (emotname.IndexOf("ltn") != -1) return "http://tb2.bdstatic.com/tb/editor/images/lt/" + emotname + ".gif";
            if (emotname.IndexOf("bfmn") != -1) return "http://tb2.bdstatic.com/tb/editor/images/bfmn/" + emotname + ".gif";
            if (emotname.IndexOf("zxh") != -1) return "http://tb2.bdstatic.com/tb/editor/images/pczxh/" + emotname + ".gif";
            if (emotname.IndexOf("ali") != -1) return "http://tb2.bdstatic.com/tb/editor/images/ali/" + emotname + ".gif";
            if (emotname.IndexOf("wdj") != -1) return "http://tb2.bdstatic.com/tb/editor/images/wdj/" + emotname + ".gif";
            if (emotname.IndexOf("lxs") != -1) return "http://tb2.bdstatic.com/tb/editor/images/lxs/" + emotname + ".gif";
            if (emotname.IndexOf("B_") != -1) return "http://tb2.bdstatic.com/tb/editor/images/bobo/" + emotname + ".gif";
            if (emotname.IndexOf("bd_") != -1) return "http://tb2.bdstatic.com/tb/editor/images/baodong_d/" + emotname + ".gif";
            if (emotname.IndexOf("10th") != -1) return "http://tb2.bdstatic.com/tb/editor/images/10th/" + emotname + ".gif";
            if (emotname.IndexOf("yz") != -1) return "http://tb2.bdstatic.com/tb/editor/images/shadow/" + emotname + ".gif";
            if (emotname.IndexOf("w_") != -1) return "http://tb2.bdstatic.com/tb/editor/images/ldw/" + emotname + ".gif";
            if (emotname.IndexOf("b_") != -1) return "http://tb2.bdstatic.com/tb/editor/images/baodong/" + emotname + ".gif";
            // Broad single-letter checks come last, so they catch only names that none of the
            // longer prefixes matched.
            if (emotname.IndexOf("b") != -1) return "http://tb2.bdstatic.com/tb/editor/images/qpx_n/" + emotname + ".gif";
            if (emotname.IndexOf("t") != -1) return "http://tb2.bdstatic.com/tb/editor/images/tsj/" + emotname + ".gif";
            #endregion
            // A name with none of the listed substrings, including "", gives "", which callers put
            // into src as is.
            return "";
        }

        /// <summary>   
        /// 获取话题帖子列表
        /// </summary>   
        /// <param name="topicname">话题名</param>
        /// <param name="id">话题id</param>
        /// <returns></returns>   
        public static bool getHotTopic(string topicname, string id, string page, out string[] tid, out string[] title, out string[] content, out string[] replynum, out string[] tbname, out string[] author, out string[] avatar, out string[] time, out int errcode)
        {
            // Parallel lists: index i in each one describes the same thread.
            ArrayList tmp_tid = new ArrayList();
            ArrayList tmp_title = new ArrayList();
            ArrayList tmp_content = new ArrayList();
            ArrayList tmp_tbname = new ArrayList();
            ArrayList tmp_author = new ArrayList();
            ArrayList tmp_avatar = new ArrayList();
            ArrayList tmp_replynum = new ArrayList();
            ArrayList tmp_time = new ArrayList();

            // The hot-message thread list is fetched with an iPhone user agent and parsed as JSON;
            // a parse failure is not caught.
            JObject jsonhotthread = JObject.Parse(TiebaWebRequestHelper.http("http://tieba.baidu.com/mo/q/hotMessage/thread?topic_name=" + TiebaEncodingHelper.encodeutf8(topicname) + "&page=" + page + "&topic_id=" + id, true, @"Mozilla/5.0 (iPhone; CPU iPhone OS 8_0 like Mac OS X) AppleWebKit/600.1.3 (KHTML, like Gecko) Version/8.0 Mobile/12A4345d Safari/600.1.4"));
            JArray jsonarray = (JArray)jsonhotthread["data"]["thread_list"];
            // An empty thread list returns false with errcode 1 and every output an empty array,
            // not null.
            if (jsonarray.Count == 0)
            {
                tid = (string[])tmp_tid.ToArray(typeof(string));
                title = (string[])tmp_title.ToArray(typeof(string));
                content = (string[])tmp_content.ToArray(typeof(string));
                tbname = (string[])tmp_tbname.ToArray(typeof(string));
                author = (string[])tmp_author.ToArray(typeof(string));
                avatar = (string[])tmp_avatar.ToArray(typeof(string));
                replynum = (string[])tmp_replynum.ToArray(typeof(string));
                time = (string[])tmp_time.ToArray(typeof(string));
                errcode = 1;
                return false;
            }
            for (int i = 0; i < jsonarray.Count; i++)
            {
                tmp_tid.Add((string)jsonhotthread["data"]["thread_list"][i]["thread_id"]);
                tmp_title.Add((string)jsonhotthread["data"]["thread_list"][i]["title"]);
                // The abstract is HTML-encoded; images may be appended after it.
                string thdcontent = HttpUtility.HtmlEncode((string)jsonhotthread["data"]["thread_list"][i]["abstract"]);
                // A missing media field gives null here, Count throws inside the try, and the
                // content stays the abstract alone.
                JArray mediaArray = (JArray)jsonhotthread["data"]["thread_list"][i]["media"];
                try
                {
                    // A break goes in only when at least one media entry exists, so text-only
                    // threads get no trailing break.
                    if (mediaArray.Count != 0)
                    {
                        thdcontent += "<br/>";
                    }
                    for (int j = 0; j < mediaArray.Count; j++)
                    {
                        // Only "pic" entries render; the small picture is shown and the big one
                        // opens on click.
                        if ((string)mediaArray[j]["type"] == "pic")
                        {
                            thdcontent = thdcontent + "<img onclick='callbackObj.web_showimg(\\\"" + AttrJs((string)mediaArray[j]["big_pic"]) + "\\\");' class='img_t' src='" + HttpUtility.HtmlEncode((string)mediaArray[j]["small_pic"]) + "' />";
                        }
                        // The loop stops after index 2, so at most three media entries are
                        // examined.
                        if (j >= 2)
                        {
                            break;
                        }
                    }
                }
                catch
                { }
                tmp_content.Add(thdcontent);
                tmp_tbname.Add((string)jsonhotthread["data"]["thread_list"][i]["forum_name"]);
                tmp_author.Add((string)jsonhotthread["data"]["thread_list"][i]["user_name"]);
                tmp_avatar.Add((string)jsonhotthread["data"]["thread_list"][i]["avatar"]);
                tmp_replynum.Add((string)jsonhotthread["data"]["thread_list"][i]["post_num"]);
                // Seconds plus "000" give milliseconds, turned into a relative label such as
                // "2周前".
                tmp_time.Add(DateStringFromNow(ConvertIntDateTime(Convert.ToDouble((string)jsonhotthread["data"]["thread_list"][i]["last_modified_time"] + "000"))));
            }
            // errcode 0 pairs with true; 1 pairs with the empty-list false above.
            errcode = 0;
            tid = (string[])tmp_tid.ToArray(typeof(string));
            title = (string[])tmp_title.ToArray(typeof(string));
            content = (string[])tmp_content.ToArray(typeof(string));
            tbname = (string[])tmp_tbname.ToArray(typeof(string));
            author = (string[])tmp_author.ToArray(typeof(string));
            avatar = (string[])tmp_avatar.ToArray(typeof(string));
            replynum = (string[])tmp_replynum.ToArray(typeof(string));
            time = (string[])tmp_time.ToArray(typeof(string));

            return true;
        }

        /// <summary>   
        /// 删除一个标签
        /// </summary>   
        /// <param name="c">需要处理的字符串</param>
        /// <returns></returns>   
        public static string deletetag(string c)
        {
            // The lazy pattern removes each topic-tag opening span up to its first `">`.
            Regex reg = new Regex(@"<span class=""topic-tag""(.+?)"">");
            MatchCollection match = reg.Matches(c);
            string temp = c;
            for (int i = 0; i < match.Count; i++)
            {
                // Each matched opening tag is removed; for `<span class="topic-tag"
                // x="1">Hot</span> news` this leaves `Hot</span> news`.
                temp = temp.Replace(match[i].Value, "");
            }
            // Every "</span>" is removed, not only those that closed topic tags, so the example
            // becomes "Hot news".
            return temp.Replace("</span>", "");
        }

        /// <summary>   
        /// 获取热议话题的精品热帖列表
        /// </summary>   
        /// <param name="topicname">话题名</param>
        /// <param name="id">话题id</param>
        /// <returns></returns>   
        public static bool getHotTopicGood(string topicname, string id, out string num, out string[] tid, out string[] title, out string[] content, out string[] replynum, out string[] tbname, out string[] author, out string[] time, out int errcode)
        {
            ArrayList tmp_tid = new ArrayList();
            ArrayList tmp_title = new ArrayList();
            ArrayList tmp_content = new ArrayList();
            ArrayList tmp_tbname = new ArrayList();
            ArrayList tmp_author = new ArrayList();
            ArrayList tmp_replynum = new ArrayList();
            ArrayList tmp_time = new ArrayList();
            try
            {
                // Scrapes the hot-topic web page; exceptions anywhere below go to the catch, which
                // returns errcode 2.
                string hoturl = TiebaWebRequestHelper.http("http://tieba.baidu.com/hottopic/browse/hottopic?topic_id=" + id + "&topic_name=" + TiebaEncodingHelper.encodeutf8(topicname));

                // The discussion count text between the topic-talk-number span and its closing
                // tag.
                num = TiebaEncodingHelper.getsubstr(hoturl, "class=\"topic-talk-number\">", "</span>");

                // Only the good-thread list block is searched, so matches from other lists on the
                // page are left out.
                string threads = TiebaEncodingHelper.getsubstr(hoturl, "<ul class=\"thread-list track-good-list\">", "</ul>");
                Regex reg0 = new Regex(@"<span class=""reply-num"">(.+?)</span>");
                MatchCollection match0 = reg0.Matches(threads);

                // The author pattern depends on the exact run of spaces in the page markup.
                Regex reg10 = new Regex(@"""}>                (.+?)</a>");
                MatchCollection match10 = reg10.Matches(threads);

                Regex reg1 = new Regex(@"class=""title track-thread-title"">(.+?)</a>");
                MatchCollection match1 = reg1.Matches(threads);

                Regex reg2 = new Regex(@"href=""/p/(.+?)"" target=""_blank""");
                MatchCollection match2 = reg2.Matches(threads);

                Regex reg3 = new Regex(@"</a>                (.+?)</div>");
                MatchCollection match3 = reg3.Matches(threads);

                Regex reg4 = new Regex(@"class=""forum-name"">(.+?)</a>");
                MatchCollection match4 = reg4.Matches(threads);

                Regex reg5 = new Regex(@"<span class=""last-time"">(.+?)</span>");
                MatchCollection match5 = reg5.Matches(threads);
                // The title matches set the thread count; the other lists are indexed by the same
                // i and throw if shorter.
                for (int i = 0; i < match1.Count; i++)
                {
                    tmp_tid.Add(match2[i].Value.Replace("href=\"/p/", "").Replace("\" target=\"_blank\"", ""));
                    tmp_title.Add(deletetag(match1[i].Value.Replace("class=\"title track-thread-title\">", "").Replace("</a>", "")));
                    tmp_time.Add(match5[i].Value.Replace("<span class=\"last-time\">", "").Replace("</span>", ""));
                    // Authors are taken only for the first three threads, from author matches 0, 2
                    // and 4, so for more than three threads the author array is shorter than the
                    // others.
                    if (i == 0)
                        tmp_author.Add(match10[i].Value.Replace("\"}>                ", "").Replace("</a>", ""));
                    if (i == 1)
                        tmp_author.Add(match10[2].Value.Replace("\"}>                ", "").Replace("</a>", ""));
                    if (i == 2)
                        tmp_author.Add(match10[4].Value.Replace("\"}>                ", "").Replace("</a>", ""));
                    tmp_replynum.Add(match0[i].Value.Replace("<span class=\"reply-num\">", "").Replace("</span>", ""));
                    tmp_tbname.Add(match4[i].Value.Replace("class=\"forum-name\">", "").Replace("</a>", ""));
                    // Content starts empty; the catch below stores "" for this thread if any step
                    // throws.
                    string threadcontent = "", match3final;
                    try
                    {
                        // Narrows the match to the text block and then to the content paragraph.
                        threadcontent = TiebaEncodingHelper.getsubstr(match3[i].Value, "</a>                ", "</div>");
                        threadcontent = TiebaEncodingHelper.getsubstr(threadcontent, "<p class=\"content\">", "</p>");
                        // Threads with a photo block add their images after the text.
                        if (match3[i].Value.IndexOf("photo-wrapper") != -1)
                        {
                            Regex reg6 = new Regex(@"<img src=""(.+?)"" data-");
                            MatchCollection match6 = reg6.Matches(match3[i].Value);
                            if (match6.Count != 0)
                            {
                                threadcontent = threadcontent + "<br/>";
                            }
                            for (int j = 0; j < match6.Count; j++)
                            {
                                match3final = match6[j].Value.Replace("<img src=\"", "").Replace("\" data-", "");
                                // The click target swaps "abpic" for "pic" in the URL, while src
                                // keeps the original.
                                threadcontent = threadcontent + "<img onclick='callbackObj.web_showimg(\\\"" + AttrJs(match3final.Replace("abpic", "pic")) + "\\\");' class='img_t' src='" + HttpUtility.HtmlEncode(match3final) + "' />";
                            }
                        }
                        // Topic-tag spans are removed from the content, and the title gets the
                        // same removal.
                        tmp_content.Add(deletetag(threadcontent));

                    }
                    catch
                    {
                        tmp_content.Add("");
                    }
                }

                tid = (string[])tmp_tid.ToArray(typeof(string));
                title = (string[])tmp_title.ToArray(typeof(string));
                content = (string[])tmp_content.ToArray(typeof(string));
                tbname = (string[])tmp_tbname.ToArray(typeof(string));
                author = (string[])tmp_author.ToArray(typeof(string));
                replynum = (string[])tmp_replynum.ToArray(typeof(string));
                time = (string[])tmp_time.ToArray(typeof(string));

                // errcode 0 pairs with true; 2 pairs with the catch path.
                errcode = 0;
                return true;
            }
            catch
            {
                // On failure num is "" and every array holds what was collected before the
                // exception.
                num = "";
                tid = (string[])tmp_tid.ToArray(typeof(string));
                title = (string[])tmp_title.ToArray(typeof(string));
                content = (string[])tmp_content.ToArray(typeof(string));
                tbname = (string[])tmp_tbname.ToArray(typeof(string));
                author = (string[])tmp_author.ToArray(typeof(string));
                time = (string[])tmp_time.ToArray(typeof(string));
                replynum = (string[])tmp_replynum.ToArray(typeof(string));

                errcode = 2;
                return false;
            }
        }

        /// <summary>
        /// 检测BDUSS有效性
        /// </summary>
        /// <param name="BDUSS">BDUSS</param>
        /// <returns></returns>
        public static bool TesBDUSS(string BDUSS)
        {
            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            // The user-info endpoint answers with the literal text "null" for a session it does
            // not accept; any other body counts as valid.
            if (TiebaWebRequestHelper.http("http://tieba.baidu.com/f/user/json_userinfo?_=1454155863097", 0, "", ref cookieCon) == "null")
                return false;
            return true;
        }

        /// <summary>
        /// 获取用户名
        /// </summary>
        /// <param name="BDUSS">BDUSS</param>
        /// <returns></returns>
        public static string GetName(string BDUSS)
        {
            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            // Same user-info endpoint as TesBDUSS, read as raw text.
            string json = TiebaWebRequestHelper.http("http://tieba.baidu.com/f/user/json_userinfo?_=1454155863097", 0, "", ref cookieCon);
            // user_name_url holds a GBK percent-encoded name, which decodegbk turns back into
            // text.
            return TiebaEncodingHelper.decodegbk(TiebaEncodingHelper.GetBetween(json, "user_name_url\":\"", "\",\"user_name_weak"));
            
        }

        /// <summary>
        /// 获取User ID
        /// </summary>
        /// <param name="name">User名</param>
        /// <returns></returns>
        public static string getUid(string name)
        {
            // The name is URL-encoded from its UTF-8 bytes.
            string encodedname = HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes(name));
            // Takes the text between the first `id":` and the next comma in the panel response.
            string id = TiebaEncodingHelper.getsubstr(TiebaWebRequestHelper.http("http://tieba.baidu.com/home/get/panel?ie=utf-8&un=" + encodedname), "id\":", ",",0);
            return id;
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="BDUSS">BDUSS</param>
        /// <returns></returns>
        public static BDUMsg getBDUMSg(string BDUSS)
        {
            BDUMsg body = new BDUMsg();
            string html = "";
            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            // The user-info JSON is scraped as text between fixed neighbouring keys, so a change
            // in the order of those keys breaks the extraction.
            html = TiebaWebRequestHelper.http("http://tieba.baidu.com/f/user/json_userinfo?_=1454155863097", 0, "", ref cookieCon);
            body.Email = TiebaEncodingHelper.getsubstr(html, "email\":\"", "\",\"ope");
            body.Phone = TiebaEncodingHelper.getsubstr(html, "mobilephone\":\"", "\",\"ema");
            body.User_Portrait = TiebaEncodingHelper.getsubstr(html, "user_portrait\":\"", "\",\"user_nam");
            // Detail fields are set to "" here; GetBDDetail is the method that fills them.
            body.User_Detail.Age = "";
            body.User_Detail.PostNum = "";
            body.User_Detail.TBNum = "";
            body.User_Detail.Genter = "";
            body.User_Detail.PlaceOfBirth = "";
            body.User_Detail.PlaceOfNow = "";
            body.User_Detail.Profile = "";
            body.User_Detail.Concern = "";
            body.User_Detail.Fans = "";
            return body;
        }

        /// <summary>
        /// 获取关注贴吧列表的页数
        /// </summary>
        /// <param name="BDUSS">BDUSS</param>
        /// <returns></returns>
        public static int GetPageNum(string BDUSS)
        {
            string pagenum;
            string html = "";
            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            // Reads the first page of the followed-forum list for its paging links.
            html = TiebaWebRequestHelper.http("http://tieba.baidu.com/f/like/mylike?&pn=1", 0, true, "", ref cookieCon);
            try
            {
                // The text between "下一页" and "尾页" holds the last-page link, and its pn value is
                // the page count.
                pagenum = TiebaEncodingHelper.getsubstr(html, "下一页", "尾页");
                pagenum = TiebaEncodingHelper.getsubstr(pagenum, "pn=", "\"");
                // No pn value means a single page.
                if (pagenum == "")
                {
                    return 1;
                }
                // The count is capped at 100, so "pn=250" returns 100 and "pn=7" returns 7.
                if (Convert.ToInt32(pagenum) >= 100)
                {
                    return 100;
                }
                return Convert.ToInt32(pagenum);
            }
            catch
            {
                // An unparsable number also gives 1.
                return 1;
            }
        }

        /// <summary>
        /// 获取关注贴吧列表某一页的贴吧数量
        /// </summary>
        /// <param name="BDUSS">BDUSS</param>
        /// <param name="num">页数</param>
        /// <returns></returns>
        public static int GetTBNum(string BDUSS, int num)
        {
            string key = "cur_exp";
            string html = "";
            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            // Fetches the given page of the followed-forum list.
            html = TiebaWebRequestHelper.http("http://tieba.baidu.com/f/like/mylike?&pn=" + Convert.ToString(num), 0, true, "", ref cookieCon);
            if (html.Contains(key))
            {
                // Counts "cur_exp" occurrences from the length change after removing them, minus
                // one: 21 occurrences remove 147 characters, 147 / 7 = 21, minus 1 gives 20.
                return (html.Length - html.Replace(key, "").Length) / key.Length - 1;
            }
            // A page without the key reports 0 forums.
            return 0;
        }

        /// <summary>
        /// 获取用户详细信息
        /// </summary>
        /// <param name="BDUSS">BDUSS</param>
        /// <param name="Name">User名</param>
        /// <returns></returns>
        public static BDDetail GetBDDetail(string BDUSS, string Name)
        {
            BDDetail detail;
            detail = new BDDetail();
            string html = "";

            CookieContainer cookieCon = new CookieContainer();
            cookieCon.Add(new Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));

            // The first page is the profile detail page, with the name URL-encoded as UTF-8.
            html = TiebaWebRequestHelper.http("http://www.baidu.com/p/" + TiebaEncodingHelper.encodeutf8(Name) + "/detail", 0, "", ref cookieCon);
            try
            {
                // Each field is cut twice: first the section between two labels, then the span
                // value inside it; the fallback is used only if extraction throws.
                detail.Genter = TiebaEncodingHelper.getsubstr(html, "性别", "生日");
                detail.Genter = TiebaEncodingHelper.getsubstr(detail.Genter, "<span class=profile-cnt>", "</span>");
            }
            catch
            {
                detail.Genter = "无";
            }
            try
            {

                detail.PlaceOfBirth = TiebaEncodingHelper.getsubstr(html, "出生地", "居住地");
                detail.PlaceOfBirth = TiebaEncodingHelper.getsubstr(detail.PlaceOfBirth, "<span class=profile-cnt>", "</span>");

            }
            catch
            {
                detail.PlaceOfBirth = "未知";
            }
            try
            {
                detail.PlaceOfNow = TiebaEncodingHelper.getsubstr(html, "居住地", "个人简介");
                detail.PlaceOfNow = TiebaEncodingHelper.getsubstr(detail.PlaceOfNow, "<span class=profile-cnt>", "</span>");
            }
            catch
            {
                detail.PlaceOfNow = "未知";
            }
            try
            {
                detail.Profile = TiebaEncodingHelper.getsubstr(html, "个人简介", "</dl>");
                detail.Profile = TiebaEncodingHelper.getsubstr(detail.Profile, "<span class=profile-cnt>", "</span>");
            }
            catch
            {
                detail.Profile = "你什么都没有留下";
            }

            // The second page is the forum home page, where the name is GBK-encoded instead.
            html = TiebaWebRequestHelper.http("http://tieba.baidu.com/home/main?un=" + TiebaEncodingHelper.encodegbk(Name) + "&fr=index", 0, true, "", ref cookieCon);
            try
            {
                // Age and post count are the text after their labels up to the closing span.
                detail.Age = TiebaEncodingHelper.getsubstr(html, "吧龄:", "</span>");
            }
            catch
            {
                detail.Age = "未知";
            }
            try
            {
                detail.PostNum = TiebaEncodingHelper.getsubstr(html, "发贴:", "</span>");
            }
            catch
            {
                detail.PostNum = "未知";
            }
            try
            {
                // Following and fan counts come from the linked number inside each label's
                // section.
                detail.Concern = TiebaEncodingHelper.getsubstr(html, "我关注的人", "</span>");
                detail.Concern = TiebaEncodingHelper.getsubstr(detail.Concern, "_blank\">", "</a>)");
            }
            catch
            {
                detail.Concern = "未知";
            }
            try
            {
                detail.Fans = TiebaEncodingHelper.getsubstr(html, "关注我的人", "</span>");
                detail.Fans = TiebaEncodingHelper.getsubstr(detail.Fans, "_blank\">", "</a>)");
            }
            catch
            {
                detail.Fans = "未知";
            }

            // Fields whose extraction failed keep their fallback text, such as "未知".
            return detail;

        }

        /// <summary>
        /// Worker for GetBDFeed: the argument is a two-element string array holding the author name
        /// and the slot index.
        /// </summary>
        public static void getuserimgstr(object name)
        {
            string[] feedauthor = (string[])name;

            try
            {
                // Loads the author's panel JSON to read the portrait id.
                JObject panel = JObject.Parse(TiebaWebRequestHelper.http("http://tieba.baidu.com/home/get/panel?ie=utf-8&un=" + TiebaEncodingHelper.encodeutf8(feedauthor[0])));
                // The slot write and the counter increment happen together under objlock, so
                // GetBDFeed sees a finished count only with its slot filled.
                lock (objlock)
                {
                    // The avatar URL is the portrait id on the avatar host.
                    postheadurl[Convert.ToInt32(feedauthor[1])] = "http://tb.himg.baidu.com/sys/portrait/item/" + (string)panel["data"]["portrait"];
                    finishthread += 1;
                }
            }
            catch
            {
                // Any failure still fills the slot with a local placeholder image and counts as
                // finished, so GetBDFeed's wait loop can end.
                lock (objlock)
                {

                    postheadurl[Convert.ToInt32(feedauthor[1])] = "./img/timg.jpg";
                    finishthread += 1;
                }
            }
        }

        /// <summary>
        /// 完美获取回复我的
        /// </summary>
        /// <param name="BDUSS"></param>
        /// <param name="user_p"></param>
        /// <returns></returns>
        public static List<BDreplyme> getReplyme(string BDUSS, string user_p)
        {
            // Two requests: the user's home page to find the numeric space id, then that space's
            // reply page.
            List<BDreplyme> BDReplyme = new List<BDreplyme>();
            string posturl = "http://tieba.baidu.com/i/" + user_p + "?fr=home";

            // A struct, since it is used without new; each pass reassigns its fields and adds a
            // copy to the list.
            BDreplyme body;
            string data, title, content, html;

            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            html = TiebaWebRequestHelper.http(posturl, 0, true, "", ref cookieCon);
            // The id is cut from the PageData.itieba_id script assignment; the reply page URL is
            // built from it.
            html = TiebaEncodingHelper.getsubstr(html, "PageData.itieba_id = '", "';");

            string url = "http://tieba.baidu.com/i/" + html + "/replyme";
            // The second request uses false where the first used true, through the same cookie
            // container.
            html = TiebaWebRequestHelper.http(url, 0, false, "", ref cookieCon);
            string pattern =
                       @"replyme_text clearfix j_replyme([\s\S]+?)reply icon_reply";
            foreach (Match m in Regex.Matches(html, pattern))
            {
                data = m.Value;
                // The relative post link is prefixed with the site root.
                body.PUrl = "http://tieba.baidu.com/" + TiebaEncodingHelper.getsubstr(data, "replyme_content\"><a href=\""
                    , "\" target=\"_blank\">");
                body.TB = TiebaEncodingHelper.getsubstr(data, "\"  target=\"_blank\">"
                    , "</a>");
                body.Time = TiebaEncodingHelper.getsubstr(data, "feed_time\">"
                    , "</div>");
                // The title is cut in two steps: the thread link section, then its title
                // attribute.
                title = TiebaEncodingHelper.getsubstr(data, "itb_thread", "_blank");
                title = TiebaEncodingHelper.getsubstr(title, "title=\"", "\" target=");
                content = TiebaEncodingHelper.getsubstr(data, "replyme_content", "feed_rich");
                content = TiebaEncodingHelper.getsubstr(content, "target=\"_blank\">", "</a></div>");
                // This overload joins title and content with " >> " and leaves user empty.
                body.Summary = title + " >> " + content;
                body.user = "";
                BDReplyme.Add(body);
            }
            return BDReplyme;

        }

        /// <summary>
        /// 完美获取回复与消息
        /// </summary>
        /// <param name="BDUSS"></param>
        /// <param name="user_p"></param>
        /// <param name="a">0为回复，1为艾特</param>
        /// <returns></returns>
        public static List<BDreplyme> getReplyme(string BDUSS, string user_p, int a)
        {
            // Same two-step fetch as the overload above.
            List<BDreplyme> BDReplyme = new List<BDreplyme>();
            string posturl = "http://tieba.baidu.com/i/" + user_p + "?fr=home";

            BDreplyme body;
            string data, title, content, html;

            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            html = TiebaWebRequestHelper.http(posturl, 0, true, "", ref cookieCon);
            html = TiebaEncodingHelper.getsubstr(html, "PageData.itieba_id = '", "';");

            string url = "http://tieba.baidu.com/i/" + html + "/replyme";
            html = TiebaWebRequestHelper.http(url, 0, false, "", ref cookieCon);
            string pattern =
                       @"replyme_text clearfix j_replyme([\s\S]+?)reply icon_reply";
            foreach (Match m in Regex.Matches(html, pattern))
            {
                data = m.Value;
                body.PUrl = "http://tieba.baidu.com/" + TiebaEncodingHelper.getsubstr(data, "replyme_content\"><a href=\""
                    , "\" target=\"_blank\">");
                body.TB = TiebaEncodingHelper.getsubstr(data, "\"  target=\"_blank\">"
                    , "</a>");
                body.Time = TiebaEncodingHelper.getsubstr(data, "feed_time\">"
                    , "</div>");
                title = TiebaEncodingHelper.getsubstr(data, "itb_thread", "_blank");
                title = TiebaEncodingHelper.getsubstr(title, "title=\"", "\" target=");
                content = TiebaEncodingHelper.getsubstr(data, "replyme_content", "feed_rich");
                content = TiebaEncodingHelper.getsubstr(content, "target=\"_blank\">", "</a></div>");
                // This overload joins title and content with "||" and also extracts the replying
                // user's name.
                body.Summary = title + "||" + content;
                // The user name is the link text ending in the full-width colon before
                // "</a></div>".
                body.user = TiebaEncodingHelper.getsubstr(data, "_blank\">", "：</a></div>");
                BDReplyme.Add(body);
            }
            return BDReplyme;

        }

        /// <summary>
        /// 完美获取艾特我的
        /// </summary>
        /// <param name="BDUSS"></param>
        /// <param name="user_p"></param>
        /// <returns></returns>
        public static List<BDreplyme> getAtme(string BDUSS, string user_p, int a)
        {
            // Same flow as getReplyme but against the atme page and its atme markers.
            List<BDreplyme> BDReplyme = new List<BDreplyme>();
            string posturl = "http://tieba.baidu.com/i/" + user_p + "?fr=home";

            BDreplyme body;
            string data, title, content, html;

            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            html = TiebaWebRequestHelper.http(posturl, 0, true, "", ref cookieCon);
            html = TiebaEncodingHelper.getsubstr(html, "PageData.itieba_id = '", "';");

            string url = "http://tieba.baidu.com/i/" + html + "/atme";
            html = TiebaWebRequestHelper.http(url, 0, false, "", ref cookieCon);
            string pattern =
                       @"atme_text clearfix j_atme([\s\S]+?)reply icon_reply";
            foreach (Match m in Regex.Matches(html, pattern))
            {
                data = m.Value;
                body.PUrl = "http://tieba.baidu.com/" + TiebaEncodingHelper.getsubstr(data, "atme_content\"><a href=\""
                    , "\" target=\"_blank\">");
                body.TB = TiebaEncodingHelper.getsubstr(data, "\"  target=\"_blank\">"
                    , "</a>");
                body.Time = TiebaEncodingHelper.getsubstr(data, "feed_time\">"
                    , "</div>");
                title = TiebaEncodingHelper.getsubstr(data, "itb_thread", "_blank");
                title = TiebaEncodingHelper.getsubstr(title, "title=\"", "\" target=");
                // The content section here ends at feed_from instead of feed_rich.
                content = TiebaEncodingHelper.getsubstr(data, "atme_content", "feed_from");
                content = TiebaEncodingHelper.getsubstr(content, "target=\"_blank\">", "</a></div>");
                // "||"-joined summary with the user name, matching the getReplyme overload that
                // takes an int.
                body.Summary = title + "||" + content;
                body.user = TiebaEncodingHelper.getsubstr(data, "_blank\">", "：</a></div>");
                BDReplyme.Add(body);
            }
            return BDReplyme;

        }

        /// <summary>
        /// 获取粉丝
        /// </summary>
        /// <param name="BDUSS"></param>
        /// <param name="user_p"></param>
        /// <returns></returns>
        public static List<string> getFans(string BDUSS, string user_p)
        {
            // Each fan becomes one string "name ||portrait||inid", for example "a ||p||7"; there
            // is a space before the first separator.
            List<string> fans = new List<string>();

            string rows, n, inid, portalt, html;

            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            string posturl = "http://tieba.baidu.com/i/" + user_p + "?fr=home";
            html = TiebaWebRequestHelper.http(posturl, 0, true, "", ref cookieCon);
            // Same home-page lookup of the space id as the reply readers.
            html = TiebaEncodingHelper.getsubstr(html, "PageData.itieba_id = '", "';");

            string url = "http://tieba.baidu.com/i/" + html + "/fans";
            html = TiebaWebRequestHelper.http(url, 0, false, "", ref cookieCon);

            // Each match is one fan card; group 1 is the card body used below.
            string pattern = @"<div class=""user""(.*?)</a></div></div></div></div>";

            foreach (Match m in Regex.Matches(html, pattern))
            {
                rows = m.Groups[1].Value;
                n = "";
                // A missing field gives an empty group value, not an exception, so an entry may
                // have empty parts.
                var matches = Regex.Match(rows, @"href=""#"" n=""(.*?)"" inid=");
                n = n + matches.Groups[1].Value + " ||";

                portalt = Regex.Match(rows, @"child_(.*?)"" style=").Groups[1].Value;
                n = n + portalt + "||";

                // inid is digits only; BanFans takes this value.
                matches = Regex.Match(rows, @"inid=""(\d+)");
                inid = matches.Groups[1].Value;
                n += inid;

                fans.Add(n);

            }


            return fans;

        }

        /// <summary>
        /// 完美获取艾特我的
        /// </summary>
        /// <param name="BDUSS"></param>
        /// <param name="user_p"></param>
        /// <returns></returns>
        public static List<BDreplyme> getAtme(string BDUSS, string user_p)
        {
            // Same as the atme overload above, but with a " >> " summary and an empty user.
            List<BDreplyme> BDReplyme = new List<BDreplyme>();
            string posturl = "http://tieba.baidu.com/i/" + user_p + "?fr=home";

            BDreplyme body;
            string data, title, content, html;

            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            html = TiebaWebRequestHelper.http(posturl, 0, true, "", ref cookieCon);
            html = TiebaEncodingHelper.getsubstr(html, "PageData.itieba_id = '", "';");

            string url = "http://tieba.baidu.com/i/" + html + "/atme";
            html = TiebaWebRequestHelper.http(url, 0, false, "", ref cookieCon);
            string pattern =
                       @"atme_text clearfix j_atme([\s\S]+?)reply icon_reply";
            foreach (Match m in Regex.Matches(html, pattern))
            {
                data = m.Value;
                body.PUrl = "http://tieba.baidu.com/" + TiebaEncodingHelper.getsubstr(data, "atme_content\"><a href=\""
                    , "\" target=\"_blank\">");
                body.TB = TiebaEncodingHelper.getsubstr(data, "\"  target=\"_blank\">"
                    , "</a>");
                body.Time = TiebaEncodingHelper.getsubstr(data, "feed_time\">"
                    , "</div>");
                title = TiebaEncodingHelper.getsubstr(data, "itb_thread", "_blank");
                title = TiebaEncodingHelper.getsubstr(title, "title=\"", "\" target=");
                content = TiebaEncodingHelper.getsubstr(data, "atme_content", "feed_from");
                content = TiebaEncodingHelper.getsubstr(content, "target=\"_blank\">", "</a></div>");
                body.Summary = title + " >> " + content;
                body.user = "";
                BDReplyme.Add(body);
            }
            return BDReplyme;

        }

        /// <summary>
        /// 完美获取收藏贴子
        /// </summary>
        /// <param name="BDUSS"></param>
        /// <param name="user_p"></param>
        /// <returns></returns>
        public static List<BDStoreThread> getStoreThread(string BDUSS, string user_p)
        {
            // Same home-page lookup, then the storethread page.
            List<BDStoreThread> BDStoreThreads = new List<BDStoreThread>();
            string posturl = "http://tieba.baidu.com/i/" + user_p + "?fr=home";

            // A struct filled field by field and added as a copy on each pass.
            BDStoreThread body;
            string data, part, html, tbname;

            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            html = TiebaWebRequestHelper.http(posturl, 0, true, "", ref cookieCon);
            html = TiebaEncodingHelper.getsubstr(html, "PageData.itieba_id = '", "';");

            string url = "http://tieba.baidu.com/i/" + html + "/storethread";
            html = TiebaWebRequestHelper.http(url, 0, false, "", ref cookieCon);
            string pattern =
                       @"feed_item clearfix feed_favts j_feed_favts([\s\S]+?)p_favth_menu";
            foreach (Match m in Regex.Matches(html, pattern))
            {
                data = m.Value;
                body.PUrl = "http://tieba.baidu.com/" + TiebaEncodingHelper.getsubstr(data, "itb_thread\" href=\""
                    , "\" title=\"");
                // The author is read from the user section, then from its link text.
                part = TiebaEncodingHelper.getsubstr(data, "itb_user"
                    , "</span></div>");
                body.author = TiebaEncodingHelper.getsubstr(part, "target=\"_blank\">"
                    , "</a>");
                body.time = TiebaEncodingHelper.getsubstr(data, "favth_item_time\">"
                    , "</span></div>");

                part = TiebaEncodingHelper.getsubstr(data, "itb_thread", "_blank");
                part = TiebaEncodingHelper.getsubstr(part, "title=\"", "\" target=");
                body.Title = part;

                tbname = TiebaEncodingHelper.getsubstr(data, "itb_kw", "_blank");
                tbname = TiebaEncodingHelper.getsubstr(tbname, "title=\"", "\" target=");
                // Title ends up as "thread title >> forum name".
                body.Title += " >> " + tbname;
                BDStoreThreads.Add(body);
            }
            return BDStoreThreads;

        }

        /// <summary>
        /// 拉黑粉丝
        /// </summary>
        /// <param name="bduss"></param>
        /// <param name="inid"></param>
        public static void BanFans(string bduss, string inid)
        {
            const string url = "http://tieba.baidu.com/i/commit";
            // The tbs token is cut to its first 16 characters; a shorter token makes Substring
            // throw.
            string tbs = TiebaEncodingHelper.getTbs(bduss).Substring(0, 16);
            string poststr;
            // Adds the fan's inid to the blacklist with the session token.
            poststr = string.Format("cmd=add_black_list&itieba_id={0}&tbs={1}&ie=utf-8", inid, tbs);
            CookieContainer cookieCon = new System.Net.CookieContainer();
            cookieCon.Add(new System.Net.Cookie("BDUSS", bduss.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            var bs = Encoding.UTF8.GetBytes(poststr);
            var oRequest = (HttpWebRequest)WebRequest.Create(url);
            oRequest.Proxy = null;
            oRequest.CookieContainer = cookieCon;
            // Origin, X-Requested-With and Referer make the request look like the web page's own
            // AJAX call.
            oRequest.Headers.Add(@"Origin", @"http://tieba.baidu.com");
            oRequest.Headers.Add(@"X-Requested-With", @"XMLHttpRequest");
            oRequest.Referer = @"http://tieba.baidu.com/i/100000001/fans";
            oRequest.Method = "POST";
            oRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            Stream reqStream = oRequest.GetRequestStream();
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
            // Only the request matters; the response is closed unread, and an error status throws
            // WebException to the caller.
            oRequest.GetResponse().GetResponseStream().Close();
        }

        public static void UpdataImg(string path, string BDUSS, string BDu_p)
        {


            //发送POST请求并获取服务器的回应流
            CookieContainer cookieCon = new System.Net.CookieContainer();
            // The cookie value is the text between "BDUSS=" and ";" in the caller's string, scoped
            // to .baidu.com.
            cookieCon.Add(new Uri(@"http://tieba.baidu.com"), new Cookie("BDUSS", TiebaEncodingHelper.getsubstr(BDUSS, "BDUSS=", ";", 0), "", ".baidu.com"));
            HttpWebRequest request;
            // The upload URL ends with the caller's portrait id.
            request = (HttpWebRequest)WebRequest.Create(@"http://himg.baidu.com/sys/upload/" + BDu_p);

            request.AllowAutoRedirect = true;

            //设置Cookie
            request.CookieContainer = cookieCon;

            request.Method = "POST";

            // This boundary goes in the header; the head and tail resources frame the image bytes,
            // and under the multipart standard their delimiter lines must use this same boundary.
            string boundary = "----------ei4cH2KM7gL6cH2ae0Ij5cH2cH2gL6";
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            byte[] head = Encoding.UTF8.GetBytes(TBlib.Properties.Resources.String1);

            byte[] tail = Encoding.UTF8.GetBytes(TBlib.Properties.Resources.String2);
            WebClient wc = new WebClient();
            // The whole image is read into memory through WebClient, so path must be an address
            // WebClient can open, such as an absolute file path or URL.
            byte[] image = wc.DownloadData(path);
            wc.Dispose();
            Stream os;
            os = request.GetRequestStream();
            // Body order is head, raw image bytes, tail.
            os.Write(head, 0, head.Length); //写入参数
            os.Write(image, 0, image.Length);
            os.Write(tail, 0, tail.Length);
            os.Close();
            var respon = request.GetResponse() as HttpWebResponse;
            // The response is closed unread; an error status throws from GetResponse.
            respon.GetResponseStream().Close();
        }

        /// <summary>
        /// 转换为距今的时间描述
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string DateStringFromNow(DateTime dt)
        {

            // Measured against local now, so dt must be in local time, as ConvertIntDateTime
            // gives.
            TimeSpan span = DateTime.Now - dt;

            // More than 60 days shows the date itself, in the current culture's short format.
            if (span.TotalDays > 60)

            {

                return dt.ToShortDateString();

            }

            else

                if (span.TotalDays > 30)

                {

                    return "1个月前";

                }

                else

                    if (span.TotalDays > 14)

                    {

                        return "2周前";

                    }

                    else

                        if (span.TotalDays > 7)

                        {

                            return "1周前";

                        }

                        else

                            if (span.TotalDays > 1)

                            {

                                return string.Format("{0}天前", (int)Math.Floor(span.TotalDays));

                            }

                            else

                                if (span.TotalHours > 1)

                                {

                                    return string.Format("{0}小时前", (int)Math.Floor(span.TotalHours));

                                }

                                else

                                    if (span.TotalMinutes > 1)

                                    {

                                        return string.Format("{0}分钟前", (int)Math.Floor(span.TotalMinutes));

                                    }

                                    else

                                        if (span.TotalSeconds >= 1)

                                        {

                                            return string.Format("{0}秒前", (int)Math.Floor(span.TotalSeconds));

                                        }

                                        else

                                        {

                                            // Under one second, including a dt in the future where
                                            // the span is negative, shows "1秒前".
                                            return "1秒前";

                                        }

        }

        /// <summary>
        /// 毫秒时间戳转本地时间
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static DateTime ConvertIntDateTime(double d)
        {

            // The initial value is overwritten before use.
            DateTime time = DateTime.MinValue;

            // The epoch is converted to local time, so adding milliseconds gives a local time.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));

            // Takes milliseconds; callers append "000" to second timestamps, so "1000" becomes
            // 1,000,000 ms, which is 1000 seconds after the epoch.
            time = startTime.AddMilliseconds(d);

            return time;

        }

        /// <summary>
        /// 模拟一键签到调用客户端API
        /// </summary>
        /// <param name="bduss">BDUSS</param>
        /// <param name="Name">签到贴吧名</param>
        /// <returns>0/成功，1为发生错误</returns>
        public static int Sign(string bduss, string Name, out string msg)
        {
            string error_code;
            // Replaced below; the fallback message comes from the empty check.
            string msg1 = "UNKNOW";
            // fid is sent empty; the forum is named by kw, and tbs comes from
            // TiebaEncodingHelper.getTbs, which needs the session.
            string posturl = bduss.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=6.2.2&fid=&kw=" + HttpUtility.UrlEncode(Name, System.Text.Encoding.UTF8) + "&tbs=" + TiebaEncodingHelper.getTbs(bduss) + "&timestamp=" + TiebaEncodingHelper.Timestamp().ToString();
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
            // HTTP_GO gets the session as well as the signed body.
            string ret = TiebaWebRequestHelper.HTTP_GO("http://c.tieba.baidu.com/c/c/forum/sign", 1, posturl, bduss, "");
            // Codes are cut from the raw text rather than parsed, so a reply that is not JSON
            // gives "" and a return of 1.
            error_code = TiebaEncodingHelper.GetBetween(ret, "error_code\":\"", "\"");
            msg1 = System.Text.RegularExpressions.Regex.Unescape(TiebaEncodingHelper.GetBetween(ret, "error_msg\":\"", "\""));
            // An empty message, such as from no reply, is reported as a timeout text.
            if (msg1 == "")
                msg1 = "签到超时";
            msg = msg1;
            // Both 0 and 160002 count as success and return 0; every other code returns 1.
            if (error_code == "0" || error_code == "160002")
            {
                return 0;
            }
            else
                return 1;
        }

        /// <summary>  
        /// 喜欢吧
        /// </summary> 
        /// <param name="BDUSS">BDUSS</param>
        /// <param name="tb_kw">贴吧名</param>
        public static bool Like(String BDUSS, String tb_kw, String name)
        {
            Boolean s_bool = false;
            string like_url = "http://tieba.baidu.com/f/like/commit/add";
            // Two extra requests before the like itself: the fid lookup and the tbs token.
            string fid = getFid(tb_kw);
            string tbs = TiebaEncodingHelper.getTbs(BDUSS);
            // The name is GBK-encoded and then every % becomes %25, so "%C4" goes out as "%25C4".
            string like_poststr = "fid=" + fid + "&fname=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&uid=" + TiebaEncodingHelper.encodegbk(name).Replace("%", "%25") + "&ie=gbk&tbs=" + tbs;
            string rets = TiebaWebRequestHelper.HTTP_GO(like_url, 1, like_poststr, BDUSS, "");
            // Success only when the text between `no":` and `,"data` is exactly "0".
            if (TiebaEncodingHelper.GetBetween(rets, "no\":", ",\"data") == "0") s_bool = true;
            return s_bool;
        }

        /// <summary>  
        /// 取消喜欢
        /// </summary> 
        /// <param name="BDUSS">BDUSS</param>
        /// <param name="tb_kw">贴吧名</param>
        public static bool UnLike(String BDUSS, String tb_kw, String name)
        {
            Boolean s_bool = false;
            string unlike_url = "http://tieba.baidu.com/f/like/commit/delete";
            // Same inputs as Like, against the delete endpoint.
            string fid = getFid(tb_kw);
            string tbs = TiebaEncodingHelper.getTbs(BDUSS);
            // ie=utf-8 appears twice in this body; the name gets the same %25 treatment as in
            // Like.
            string like_poststr = "ie=utf-8&fid=" + fid + "&fname=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&ie=utf-8&uid=" + TiebaEncodingHelper.encodegbk(name).Replace("%", "%25") + "&tbs=" + tbs;
            string rets = TiebaWebRequestHelper.HTTP_GO(unlike_url, 1, like_poststr, BDUSS, "");
            // Same success test as Like.
            if (TiebaEncodingHelper.GetBetween(rets, "no\":", ",\"data") == "0") s_bool = true;
            return s_bool;
        }

        /// <summary>
        /// 模拟客户端方式回贴老API
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tb_kw">贴吧名 不带"吧"</param>
        /// <param name="content">回复内容</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="Client_type">模拟客户端类型（2=模拟安卓）</param>
        /// <param name="msg">返回信息</param>
        /// <param name="Vcode_md5">返回验证码的md5值</param>
        /// <param name="IsOld">是否为无验证码方式 是=无验证</param>
        /// <param name="pid">楼层回复的pid 不带这个pid则为楼中楼回复</param>
        /// <param name="vcodeurl">返回验证码的url</param>
        /// <param name="errcode">Out错误代码</param>
        /// <returns>是否成功 成功=true</returns>
        public static bool ClientAddOld(String BDUSS, String tb_kw, String content, String tid, String Client_type, out String msg, out String Vcode_md5, Boolean IsOld, String pid, out String vcodeurl, out string errcode)
        {
            Boolean success = false;
            string msg1 = "未知错误";//返回信息

            string filename = "";
            string vcodeurl_s = "";
            string posturl;
            string URLstr = "http://c.tieba.baidu.com/c/c/post/add";
            // Both lookups run before the body is built, so every reply costs two extra requests.
            string fid = getFid(tb_kw);
            string tbs = TiebaEncodingHelper.getTbs(BDUSS);
            // Without IsOld the body uses version 4.1.2 and a timestamp.
            if (!IsOld)
            {
                posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=" + Client_type + "&_client_version=4.1.2&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + "&from=tieba&kw=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&tbs=" + tbs + "&tid=" + tid + "&timestamp=" + TiebaEncodingHelper.Timestamp().ToString();
            }
            else
            {
                // With IsOld and a pid, the body quotes that floor with quote_id, sets anonymous=1
                // and floor_num=0; without a pid it is a plain reply with net_type and no
                // timestamp.
                if (pid != "")
                    posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=" + Client_type + "&_client_version=3.2.1&anonymous=1&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + "&floor_num=0&from=tieba&kw=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&quote_id=" + pid + "&tbs=" + tbs + "&tid=" + tid + "&timestamp=" + TiebaEncodingHelper.Timestamp().ToString();
                else
                    posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=" + Client_type + "&_client_version=3.2.1&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + "&from=tieba&kw=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&net_type=1&tbs=" + tbs + "&tid=" + tid;
            }
            // The sign is appended after whichever body was chosen.
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
            string ret = TiebaWebRequestHelper.HTTP_GO(URLstr, 1, posturl, BDUSS, "");
            // The code is cut from the raw text while the message fields are read from parsed
            // JSON; a reply that is not JSON throws at Parse.
            string error_code = TiebaEncodingHelper.GetBetween(ret, "error_code\":\"", "\"");

            JObject json = JObject.Parse(ret);
            errcode = error_code;
            if (error_code == "0")
            {
                msg1 = "回复成功";
                success = true;
            }
            else if (error_code == "1")
            {
                msg1 = "用户未登录";
            }
            else if (error_code == "5" || error_code == "6")
            {
                // Codes 5 and 6 carry the captcha image URL and md5 in info; 5 gives "需要验证码" and 6
                // "验证码错误".
                vcodeurl_s = (string)json["info"]["vcode_pic_url"];
                filename = (string)json["info"]["vcode_md5"];
                if (error_code == "5")
                    msg1 = "需要验证码";
                else
                    msg1 = "验证码错误";
            }
            else
            {
                // Any other code uses the server's own error_msg.
                msg1 = (string)json["error_msg"];
            }
            msg = msg1;
            vcodeurl = vcodeurl_s;
            Vcode_md5 = filename;
            // Only code 0 returns true; the outputs carry everything else.
            return success;
        }

        /// <summary>
        /// 模拟客户端方式回贴老API
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tb_kw">贴吧名 不带"吧"</param>
        /// <param name="content">回复内容</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="Client_type">模拟客户端类型（2=模拟安卓）</param>
        /// <param name="msg">返回信息</param>
        /// <param name="Vcode_md5">返回验证码的md5值</param>
        /// <param name="IsOld">是否为无验证码方式 是=无验证</param>
        /// <param name="vcode">验证码值</param>
        /// <param name="vcode_md5">验证码的MD5值</param>
        /// <param name="pid">楼层回复的pid 不带这个pid则为直接回复</param>
        /// <param name="vcodeurl">返回验证码的url</param>
        /// <param name="errcode">Out错误代码</param>
        /// <returns>是否成功 成功=true</returns>
        public static bool ClientAddOld(String BDUSS, String tb_kw, String content, String tid, String Client_type, out String msg, out String Vcode_md5, Boolean IsOld, String vcode, String vcode_md5, String pid, out String vcodeurl, out string errcode)
        {
            Boolean success = false;
            string msg1 = "未知错误";//返回信息

            string vcodeurl_s = "";
            string posturl;
            string URLstr = "http://c.tieba.baidu.com/c/c/post/add";
            string fid = getFid(tb_kw);
            string tbs = TiebaEncodingHelper.getTbs(BDUSS);
            // The same shapes as the overload above, with the captcha answer and md5 appended; in
            // the non-IsOld body vcode is not URL-encoded.
            if (!IsOld)
                posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=" + Client_type + "&_client_version=4.1.2&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + "&from=tieba&kw=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&tbs=" + tbs + "&tid=" + tid + "&timestamp=" + TiebaEncodingHelper.Timestamp().ToString() + "&vcode=" + vcode + "&vcode_md5=" + vcode_md5;
            else
            {
                // With a pid, quote_id is placed after from, and anonymous stays 0 here.
                if (pid != "")
                    posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=" + Client_type + "&_client_version=3.2.1&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + "&from=tieba&quote_id=" + pid + "&kw=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&net_type=1&tbs=" + tbs + "&tid=" + tid + "&vcode=" + TiebaEncodingHelper.encodeutf8(vcode) + "&vcode_md5=" + vcode_md5;
                else
                    posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=" + Client_type + "&_client_version=3.2.1&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + "&from=tieba&kw=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&net_type=1&tbs=" + tbs + "&tid=" + tid + "&vcode=" + TiebaEncodingHelper.encodeutf8(vcode) + "&vcode_md5=" + vcode_md5;
            }
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
            string ret = TiebaWebRequestHelper.HTTP_GO(URLstr, 1, posturl, BDUSS, "");
            string error_code = TiebaEncodingHelper.GetBetween(ret, "error_code\":\"", "\"");
            // Cleared first, so it stays "" unless a new captcha is asked for.
            Vcode_md5 = "";
            JObject json = JObject.Parse(ret);
            errcode = error_code;
            if (error_code == "0")
            {
                msg1 = "回复成功";
                success = true;
            }
            else if (error_code == "1")
            {
                msg1 = "用户未登录";
            }
            else if (error_code == "5" || error_code == "6")
            {
                // A fresh captcha URL and md5 for another attempt.
                vcodeurl_s = (string)json["info"]["vcode_pic_url"];
                Vcode_md5 = (string)json["info"]["vcode_md5"];
                msg1 = error_code == "5" ? "需要验证码" : "验证码错误";
            }
            else if (error_code == "220034")
            {
                // Rate-limit and ban codes get fixed messages; other codes use error_msg.
                msg1 = "你的操作过于频繁";
            }
            else if (error_code == "340016")
            {
                msg1 = "账号被封禁";
            }
            else
            {
                msg1 = (string)json["error_msg"];
            }

            vcodeurl = vcodeurl_s;
            msg = msg1;
            return success;
        }

        /// <summary>
        /// 模拟客户端方式发帖老API
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tb_kw">贴吧名 不带"吧"</param>
        /// <param name="title">帖子标题</param>
        /// <param name="content">回复内容</param>
        /// <param name="Client_type">模拟客户端类型（2=模拟安卓）</param>
        /// <param name="msg">返回信息</param>
        /// <param name="Vcode_md5">返回验证码的md5值</param>
        /// <param name="Vcodeurl">返回验证码的网址</param>
        /// <param name="errcode">Out错误代码</param>
        /// <returns>是否成功 成功=true</returns>
        public static bool ClientPostOld(String BDUSS, String tb_kw, String title, String content, String Client_type, out String msg, out String Vcode_md5, out string Vcodeurl, out string errcode)
        {
            Boolean success = false;
            string msg1 = "未知错误";//返回信息s
            string Vcode_md5_s = "";
            string Vcodeurl_s = "";
            string posturl;
            string URLstr = "http://c.tieba.baidu.com/c/c/thread/add";
            string fid = getFid(tb_kw);
            string tbs = TiebaEncodingHelper.getTbs(BDUSS);
            // New-thread body: title last before the sign, timestamp included.
            posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=" + Client_type + "&_client_version=3.2.1&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + "&from=tieba&kw=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&net_type=1&tbs=" + tbs + "&timestamp=" + TiebaEncodingHelper.Timestamp().ToString() + "&title=" + TiebaEncodingHelper.encodeutf8(title);
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
            string ret = TiebaWebRequestHelper.HTTP_GO(URLstr, 1, posturl, BDUSS, "");
            string error_code = TiebaEncodingHelper.GetBetween(ret, "error_code\":\"", "\"");
            // A reply that is not JSON throws here, after errcode was already cut from the text.
            JObject json = JObject.Parse(ret);
            errcode = error_code;
            if (error_code == "0")
            {
                msg1 = "发帖成功";
                success = true;
            }
            else if (error_code == "1")
            {
                msg1 = "用户未登录";
            }
            else if (error_code == "5" || error_code == "6")
            {
                // Codes 5 and 6 return the captcha md5 and image URL for a retry.
                Vcode_md5_s = (string)json["info"]["vcode_md5"];
                Vcodeurl_s = (string)json["info"]["vcode_pic_url"];
                msg1 = error_code == "5" ? "需要验证码" : "验证码错误";
            }
            else if (error_code == "220034")
            {
                msg1 = "你的操作过于频繁";
            }
            else if (error_code == "340016")
            {
                msg1 = "账号被封禁";
            }
            else
            {
                msg1 = (string)json["error_msg"];
            }
            msg = msg1;
            Vcode_md5 = Vcode_md5_s;
            Vcodeurl = Vcodeurl_s;
            return success;
        }

        /// <summary>
        /// 模拟客户端方式发帖老API
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tb_kw">贴吧名 不带"吧"</param>
        /// <param name="title">帖子标题</param>
        /// <param name="content">回复内容</param>
        /// <param name="Client_type">模拟客户端类型（2=模拟安卓）</param>
        /// <param name="msg">返回信息</param>
        /// <param name="vcode">验证码值</param>
        /// <param name="vcode_md5">验证码的MD5值</param>
        /// <param name="vcodemd5">返回验证码的md5值</param>
        /// <param name="vcodeurl">返回验证码的网址</param>
        /// <param name="errcode">Out错误代码</param>
        /// <returns>是否成功 成功=true</returns>
        public static bool ClientPostOld(String BDUSS, String tb_kw, String title, String content, String Client_type, out String msg, String vcode, String vcode_md5, out String vcodemd5, out string vcodeurl, out string errcode)
        {
            Boolean success = false;
            string msg1 = "未知错误";//返回信息s
            string posturl;
            string URLstr = "http://c.tieba.baidu.com/c/c/thread/add";
            string fid = getFid(tb_kw);
            string tbs = TiebaEncodingHelper.getTbs(BDUSS);
            // Same as the overload above, plus the URL-encoded captcha answer, its md5 as given,
            // and vcode_tag=11.
            posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=" + Client_type + "&_client_version=3.2.1&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + "&from=tieba&kw=" + TiebaEncodingHelper.encodeutf8(tb_kw) + "&net_type=1&tbs=" + tbs + "&timestamp=" + TiebaEncodingHelper.Timestamp().ToString() + "&title=" + TiebaEncodingHelper.encodeutf8(title) + "&vcode=" + TiebaEncodingHelper.encodeutf8(vcode) + "&vcode_md5=" + vcode_md5 + "&vcode_tag=11";
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
            string ret = TiebaWebRequestHelper.HTTP_GO(URLstr, 1, posturl, BDUSS, "");
            // Cleared so no stale md5 survives a non-captcha result.
            vcodemd5 = "";
            string vcodeurl_s = "";
            string error_code = TiebaEncodingHelper.GetBetween(ret, "error_code\":\"", "\"");
            JObject json = JObject.Parse(ret);
            errcode = error_code;
            if (error_code == "0")
            {
                msg1 = "发帖成功";
                success = true;
            }
            else if (error_code == "1")
            {
                msg1 = "用户未登录";
            }
            else if (error_code == "5" || error_code == "6")
            {
                vcodemd5 = (string)json["info"]["vcode_md5"];
                vcodeurl_s = (string)json["info"]["vcode_pic_url"];
                msg1 = error_code == "5" ? "需要验证码" : "验证码错误";
                // Overwrites the JSON value with the raw text between `vcode_md5":"` and `",`, so
                // the raw slice is what the caller gets.
                vcodemd5 = TiebaEncodingHelper.GetBetween(ret, "vcode_md5\":\"", "\",");
            }
            else if (error_code == "220034")
            {
                msg1 = "你的操作过于频繁";
            }
            else if (error_code == "340016")
            {
                msg1 = "账号被封禁";
            }
            else
            {
                msg1 = (string)json["error_msg"];
            }
            vcodeurl = vcodeurl_s;
            msg = msg1;
            return success;
        }

        /// <summary>
        /// Wap方式发帖内容验证
        /// </summary>
        /// <param name="content">帖子内容</param>
        /// <param name="timestamp">时间搓</param>
        /// <returns></returns>
        private static string WapContentCheck(string content, string timestamp)
        {
            // Markers of the form 【tbboxpic:…】 are taken out of the text and sent separately as
            // the image list.
            Regex reg = new Regex(@"【tbboxpic:(.+?)】");
            MatchCollection match = reg.Matches(content);
            string temp = content;
            string boxpicstring;
            for (int i = 0; i < match.Count; i++)
            {
                temp = temp.Replace(match[i].Value, "");
            }
            // "#(" is rewritten as "(#" before encoding.
            temp = temp.Replace("#(", "(#");
            temp = TiebaEncodingHelper.encodeutf8(temp);
            boxpicstring = "";
            // The result is used as the co value, so the appended "&_t=…&tag=11&upload_img_info="
            // become their own form fields after the content.
            temp = temp + "&_t=" + timestamp + "&tag=11&upload_img_info=";
            for (int i = 0; i < match.Count; i++)
            {
                // Payloads are joined with "|", with no separator after the last: "a,b" and "c"
                // give "a,b|c".
                if (i + 1 == match.Count)
                {
                    boxpicstring = boxpicstring + match[i].Value.Replace("【tbboxpic:", "").Replace("】", "");
                }
                else
                {
                    boxpicstring = boxpicstring + match[i].Value.Replace("【tbboxpic:", "").Replace("】", "") + "|";
                }
            }
            // The joined list is URL-encoded, and lowercase %2c and %7c escapes are uppercased.
            temp = temp + TiebaEncodingHelper.encodeutf8(boxpicstring).Replace("%2c", "%2C").Replace("%7c", "%7C");
            return temp;
        }

        /// <summary>
        /// 模拟Wap方式发帖
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="title">帖子标题</param>
        /// <param name="content">回复内容</param>
        /// <param name="errcode">返回错误代码</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="md5_type">存储验证码的地址</param>
        /// <param name="md5">返回验证码的md5值</param>
        /// <returns></returns>
        public static bool PostThread(string BDUSS, string tbname, string title, string content, out int errcode, out string errmsg, out int md5_type, out string md5)
        {
            try
            {
                // The timestamp goes both in the URL and, through WapContentCheck, in the body.
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string posturl = "http://tieba.baidu.com/mo/q/apubpost?_t=" + timestamp;
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                CookieContainer cookieCon = new System.Net.CookieContainer();
                // The web endpoint takes the session as a cookie, not as a form field.
                cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
                string wapcontent = WapContentCheck(content, timestamp);
                string poststr;
                // ti is the title; co is already encoded by WapContentCheck, so it is not encoded
                // again.
                poststr = "ti=" + TiebaEncodingHelper.encodeutf8(title) + "&co=" + wapcontent + "&fid=" + fid + "&src=2&word=" + TiebaEncodingHelper.encodeutf8(tbname) + "&tbs=" + tbs + "&lp=5020&hasprefix=0";
                JObject json = JObject.Parse(TiebaWebRequestHelper.http(posturl, 1, poststr, ref cookieCon));
                md5 = "";
                md5_type = 0;
                // The numeric no field is the error code; a missing or non-numeric value throws
                // and is turned into false below.
                errcode = (int)json["no"];
                if ((int)json["no"] == 0)
                {
                    errmsg = "成功";
                }
                else if ((int)json["no"] == 10101 || (int)json["no"] == 402)
                {
                    errmsg = "请输入验证码";
                    md5_type = (int)json["data"]["vcode_type"];
                    md5 = (string)json["data"]["vcode_md5"];
                }
                else
                {
                    errmsg = (string)json["error"];
                }
                // True means the reply was parsed, not that the post was made; errcode 0 is
                // success.
                return true;
            }
            catch
            {
                // Any exception clears the outputs to "" and 0 and returns false.
                md5 = errmsg = "";
                md5_type = errcode = 0;
                return false;
            }
        }

        /// <summary>
        /// 模拟Wap方式发帖
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="title">帖子标题</param>
        /// <param name="content">回复内容</param>
        /// <param name="vcode">验证码值</param>
        /// <param name="vcodemd5">验证码md5</param>
        /// <param name="errcode">返回错误代码</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="md5_type">存储验证码的地址</param>
        /// <param name="md5">返回验证码的md5值</param>
        /// <returns></returns>
        public static bool PostThread(string BDUSS, string tbname, string title, string content, string vcode, string vcodemd5, out int errcode, out string errmsg, out int md5_type, out string md5)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string posturl = "http://tieba.baidu.com/mo/q/apubpost?_t=" + timestamp;
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                CookieContainer cookieCon = new System.Net.CookieContainer();
                cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
                string wapcontent = WapContentCheck(content, timestamp);
                string poststr;
                // Same as the overload above, plus the captcha md5 as bs and the URL-encoded
                // answer as input_vcode.
                poststr = "ti=" + TiebaEncodingHelper.encodeutf8(title) + "&co=" + wapcontent + "&bs=" + vcodemd5 + "&input_vcode=" + TiebaEncodingHelper.encodeutf8(vcode) + "&fid=" + fid + "&src=2&word=" + TiebaEncodingHelper.encodeutf8(tbname) + "&tbs=" + tbs + "&lp=5020&hasprefix=0";
                JObject json = JObject.Parse(TiebaWebRequestHelper.http(posturl, 1, poststr, ref cookieCon));
                md5 = "";
                md5_type = 0;
                // As in the overload above, true means the reply was parsed and errcode carries
                // the result.
                errcode = (int)json["no"];
                if ((int)json["no"] == 0)
                {
                    errmsg = "成功";
                }
                else if ((int)json["no"] == 10101 || (int)json["no"] == 402)
                {
                    errmsg = "请输入验证码";
                    md5_type = (int)json["data"]["vcode_type"];
                    md5 = (string)json["data"]["vcode_md5"];
                }
                else
                {
                    errmsg = (string)json["error"];
                }
                return true;
            }
            catch
            {
                md5 = errmsg = "";
                md5_type = errcode = 0;
                return false;
            }
        }

        /// <summary>
        /// 模拟Wap方式瞬楼
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="content">回复内容</param>
        /// <param name="errcode">返回错误代码</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="md5_type">存储验证码的地址</param>
        /// <param name="md5">返回验证码的md5值</param>
        /// <returns></returns>
        public static bool PostAdd(string BDUSS, string tbname, string tid, string content, out int errcode, out string errmsg, out int md5_type, out string md5)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string posturl = "http://tieba.baidu.com/mo/q/apubpost?_t=" + timestamp;
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                CookieContainer cookieCon = new System.Net.CookieContainer();
                cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
                string wapcontent = WapContentCheck(content, timestamp);
                string poststr;
                // A floor reply: src=1 and z=tid instead of a title.
                poststr = "co=" + wapcontent + "&fid=" + fid + "&src=1&word=" + TiebaEncodingHelper.encodeutf8(tbname) + "&tbs=" + tbs + "&z=" + tid + "&lp=5020";
                JObject json = JObject.Parse(TiebaWebRequestHelper.http(posturl, 1, poststr, ref cookieCon));
                md5 = "";
                md5_type = 0;
                errcode = (int)json["no"];
                if ((int)json["no"] == 0)
                {
                    errmsg = "成功";
                }
                else if ((int)json["no"] == 10101 || (int)json["no"] == 402)
                {
                    errmsg = "请输入验证码";
                    md5_type = (int)json["data"]["vcode_type"];
                    md5 = (string)json["data"]["vcode_md5"];
                }
                else
                {
                    errmsg = (string)json["error"];
                }
                return true;
            }
            catch
            {
                md5 = errmsg = "";
                md5_type = errcode = 0;
                return false;
            }
        }

        /// <summary>
        /// 模拟Wap方式瞬楼
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="content">回复内容</param>
        /// <param name="vcode">验证码值</param>
        /// <param name="vcodemd5">验证码md5</param>
        /// <param name="errcode">返回错误代码</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="md5_type">存储验证码的地址</param>
        /// <param name="md5">返回验证码的md5值</param>
        /// <returns></returns>
        public static bool PostAdd(string BDUSS, string tbname, string tid, string content, string vcode, string vcodemd5, out int errcode, out string errmsg, out int md5_type, out string md5)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string posturl = "http://tieba.baidu.com/mo/q/apubpost?_t=" + timestamp;
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                CookieContainer cookieCon = new System.Net.CookieContainer();
                cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
                string wapcontent = WapContentCheck(content, timestamp);
                string poststr;
                // _t and tag are also added by WapContentCheck inside co; the captcha md5 goes as
                // bs and the answer as input_vcode.
                poststr = "co=" + wapcontent + "&_t=" + timestamp + "&tag=11&bs=" + vcodemd5 + "&input_vcode=" + TiebaEncodingHelper.encodeutf8(vcode) + "&fid=" + fid + "&src=1&word=" + TiebaEncodingHelper.encodeutf8(tbname) + "&tbs=" + tbs + "&z=" + tid + "&lp=5020";
                JObject json = JObject.Parse(TiebaWebRequestHelper.http(posturl, 1, poststr, ref cookieCon));
                md5 = "";
                md5_type = 0;
                errcode = (int)json["no"];
                if ((int)json["no"] == 0)
                {
                    errmsg = "成功";
                }
                else if ((int)json["no"] == 10101 || (int)json["no"] == 402)
                {
                    errmsg = "请输入验证码";
                    md5_type = (int)json["data"]["vcode_type"];
                    md5 = (string)json["data"]["vcode_md5"];
                }
                else
                {
                    errmsg = (string)json["error"];
                }
                return true;
            }
            catch
            {
                md5 = errmsg = "";
                md5_type = errcode = 0;
                return false;
            }
        }

        /// <summary>
        /// 模拟Wap方式楼中楼
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="pid">楼层回复的pid</param>
        /// <param name="lzlid">楼中楼回复的pid</param>
        /// <param name="floor">楼层</param>
        /// <param name="errcode">返回错误代码</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="content">评论内容</param>
        /// <param name="md5">返回验证码的md5值</param>
        /// <returns></returns>
        public static bool PostFloor(string BDUSS, string tbname, string tid, string pid, string lzlid, string floor, string content, out int errcode, out string errmsg, out int md5_type, out string md5)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string posturl = "http://tieba.baidu.com/mo/q/apubpost?_t=" + timestamp;
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                CookieContainer cookieCon = new System.Net.CookieContainer();
                cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
                string wapcontent = WapContentCheck(content, timestamp);
                string poststr;
                // A floor-in-floor reply names the thread, floor post id, sub-post id and floor
                // number.
                poststr = "co=" + wapcontent + "&fid=" + fid + "&src=1&z=" + tid + "&pid=" + pid + "&lzl_id=" + lzlid + "&floor=" + floor + "&word=" + TiebaEncodingHelper.encodeutf8(tbname) + "&tbs=" + tbs;
                JObject json = JObject.Parse(TiebaWebRequestHelper.http(posturl, 1, poststr, ref cookieCon));
                md5 = "";
                md5_type = 0;
                errcode = (int)json["no"];
                if ((int)json["no"] == 0)
                {
                    errmsg = "成功";
                }
                else if ((int)json["no"] == 10101 || (int)json["no"] == 402)
                {
                    errmsg = "请输入验证码";
                    md5_type = (int)json["data"]["vcode_type"];
                    md5 = (string)json["data"]["vcode_md5"];
                }
                else
                {
                    errmsg = (string)json["error"];
                }
                return true;
            }
            catch
            {
                md5 = errmsg = "";
                md5_type = errcode = 0;
                return false;
            }
        }

        /// <summary>
        /// 模拟Wap方式楼中楼
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="pid">楼层回复的pid</param>
        /// <param name="lzlid">楼中楼回复的pid</param>
        /// <param name="floor">楼层</param>
        /// <param name="errcode">返回错误代码</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="content">评论内容</param>
        /// <param name="vcode">验证码值</param>
        /// <param name="vcodemd5">验证码md5</param>
        /// <param name="md5">返回验证码的md5值</param>
        /// <returns></returns>
        public static bool PostFloor(string BDUSS, string tbname, string tid, string pid, string lzlid, string floor, string content, string vcode, string vcodemd5, out int errcode, out string errmsg, out int md5_type, out string md5)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string posturl = "http://tieba.baidu.com/mo/q/apubpost?_t=" + timestamp;
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                CookieContainer cookieCon = new System.Net.CookieContainer();
                cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
                string wapcontent = WapContentCheck(content, timestamp);
                string poststr;
                // Same as the overload above with the captcha fields first after co.
                poststr = "co=" + wapcontent + "&bs=" + vcodemd5 + "&input_vcode=" + TiebaEncodingHelper.encodeutf8(vcode) + "&fid=" + fid + "&src=1&z=" + tid + "&pid=" + pid + "&lzl_id=" + lzlid + "&floor=" + floor + "&word=" + TiebaEncodingHelper.encodeutf8(tbname) + "&tbs=" + tbs;
                JObject json = JObject.Parse(TiebaWebRequestHelper.http(posturl, 1, poststr, ref cookieCon));
                md5 = "";
                md5_type = 0;
                errcode = (int)json["no"];
                if ((int)json["no"] == 0)
                {
                    errmsg = "成功";
                }
                else if ((int)json["no"] == 10101 || (int)json["no"] == 402)
                {
                    errmsg = "请输入验证码";
                    md5_type = (int)json["data"]["vcode_type"];
                    md5 = (string)json["data"]["vcode_md5"];
                }
                else
                {
                    errmsg = (string)json["error"];
                }
                return true;
            }
            catch
            {
                md5 = errmsg = "";
                md5_type = errcode = 0;
                return false;
            }
        }

        /// <summary>
        /// 模拟Client方式发帖
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="title">帖子标题</param>
        /// <param name="content">回复内容</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="vcodetype">存储验证码种类是数字还是图片</param>
        /// <param name="vcodeurl">存储验证码图片url</param>
        /// <param name="vcodemd5">返回验证码的md5值</param>
        /// <param name="errcode">失败或验证码时的错误代码</param>
        /// <returns></returns>
        public static bool ClientPostThread(string BDUSS, string tbname, string title, string content, out string vcodetype, out string vcodeurl, out string vcodemd5, out string errmsg, out string errcode)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                // Client-API new thread body: the session field first, then the device and
                // statistics fields, title and vcode_tag; the sign is appended next.
                string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.5.3&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + @"&from=1316a&kw=" + TiebaEncodingHelper.encodeutf8(tbname) + @"&model=GT-N7100&net_type=3&new_vcode=1&stErrorNums=0&stMethod=1&stMode=1&stSize=131&stTime=100&stTimesNum=0&tbs=" + tbs + "&timestamp=" + TiebaEncodingHelper.Timestamp() + "&title=" + TiebaEncodingHelper.encodeutf8(title) + @"&vcode_tag=11";
                posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
                // Passing the body to TiebaWebRequestHelper.http without a cookie container; the
                // session rides in the body.
                JObject json = JObject.Parse(TiebaWebRequestHelper.http("http://c.tieba.baidu.com/c/c/thread/add", 1, posturl));
                errcode = (string)json["error_code"];
                errmsg = (string)json["error_msg"];
                // Captcha codes 5 and 6 fill the three captcha outputs; any other code leaves them
                // "".
                if (errcode == "5" | errcode == "6")
                {
                    vcodeurl = (string)json["info"]["vcode_pic_url"];
                    vcodemd5 = (string)json["info"]["vcode_md5"];
                    vcodetype = (string)json["info"]["vcode_type"];
                }
                else
                {
                    vcodeurl = "";
                    vcodemd5 = "";
                    vcodetype = "";
                }
                // Always true, even on failure; callers must check errcode, where "0" is success
                // and "-1" a local exception.
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions return errcode "-1" with the exception message, and still true.
                errcode = "-1";
                errmsg = ex.Message;
                vcodeurl = "";
                vcodemd5 = "";
                vcodetype = "";
                return true;
            }
        }

        /// <summary>
        /// 模拟Client方式发帖
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="title">帖子标题</param>
        /// <param name="content">回复内容</param>
        /// <param name="vcode">验证码值</param>
        /// <param name="vmd5">验证码的md5值</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="vcodetype">存储验证码种类是数字还是图片</param>
        /// <param name="vcodeurl">存储验证码图片url</param>
        /// <param name="vcodemd5">返回验证码的md5值</param>
        /// <param name="errcode">失败或验证码时的错误代码</param>
        /// <returns></returns>
        public static bool ClientPostThread(string BDUSS, string tbname, string title, string content, string vcode, string vmd5, out string vcodetype, out string vcodeurl, out string vcodemd5, out string errmsg, out string errcode)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                // Same as the overload above, plus the captcha answer and an md5 whose "+" and "/"
                // are escaped to %2B and %2F so form decoding keeps them.
                string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.5.3&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + @"&from=1316a&kw=" + TiebaEncodingHelper.encodeutf8(tbname) + @"&model=GT-N7100&net_type=3&new_vcode=1&stErrorNums=0&stMethod=1&stMode=1&stSize=1375&stTime=350&stTimesNum=0&tbs=" + tbs + "&timestamp=" + TiebaEncodingHelper.Timestamp() + "&title=" + TiebaEncodingHelper.encodeutf8(title) + @"&vcode=" + vcode + "&vcode_md5=" + vmd5.Replace("+", "%2B").Replace("/", "%2F") + @"&vcode_tag=11";
                posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
                JObject json = JObject.Parse(TiebaWebRequestHelper.http("http://c.tieba.baidu.com/c/c/thread/add", 1, posturl));
                errcode = (string)json["error_code"];
                errmsg = (string)json["error_msg"];
                if (errcode == "5" | errcode == "6")
                {
                    vcodeurl = (string)json["info"]["vcode_pic_url"];
                    vcodemd5 = (string)json["info"]["vcode_md5"];
                    vcodetype = (string)json["info"]["vcode_type"];
                }
                else
                {
                    vcodeurl = "";
                    vcodemd5 = "";
                    vcodetype = "";
                }
                return true;
            }
            catch (Exception ex)
            {
                errcode = "-1";
                errmsg = ex.Message;
                vcodeurl = "";
                vcodemd5 = "";
                vcodetype = "";
                // True here as well; errcode "-1" marks the failure.
                return true;
            }
        }

        /// <summary>
        /// 模拟Client方式发楼
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="content">回复内容</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="vcodetype">存储验证码种类是数字还是图片</param>
        /// <param name="vcodeurl">存储验证码图片url</param>
        /// <param name="vcodemd5">返回验证码的md5值</param>
        /// <param name="errcode">失败或验证码时的错误代码</param>
        /// <returns></returns>
        public static bool ClientPostAdd(string BDUSS, string tbname, string tid, string content, out string vcodetype, out string vcodeurl, out string vcodemd5, out string errmsg, out string errcode)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                // Reply body: tid instead of a title, is_ad=0, to the post/add endpoint.
                string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.5.3&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + @"&from=1316a&is_ad=0&kw=" + TiebaEncodingHelper.encodeutf8(tbname) + @"&model=GT-N7100&net_type=3&new_vcode=1&stErrorNums=0&stMethod=1&stMode=1&stSize=131&stTime=100&stTimesNum=0&tbs=" + tbs + "&tid=" + tid + "&timestamp=" + TiebaEncodingHelper.Timestamp() + @"&vcode_tag=11";
                posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
                JObject json = JObject.Parse(TiebaWebRequestHelper.http("http://c.tieba.baidu.com/c/c/post/add", 1, posturl));
                errcode = (string)json["error_code"];
                errmsg = (string)json["error_msg"];
                if (errcode == "5" | errcode == "6")
                {
                    vcodeurl = (string)json["info"]["vcode_pic_url"];
                    vcodemd5 = (string)json["info"]["vcode_md5"];
                    vcodetype = (string)json["info"]["vcode_type"];
                }
                else
                {
                    vcodeurl = "";
                    vcodemd5 = "";
                    vcodetype = "";
                }
                // The return value does not show success; read errcode.
                return true;
            }
            catch (Exception ex)
            {
                errcode = "-1";
                errmsg = ex.Message;
                vcodeurl = "";
                vcodemd5 = "";
                vcodetype = "";
                return true;
            }
        }

        /// <summary>
        /// 模拟Client方式发楼
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="tid">帖子的tid</param>
        /// <param name="content">回复内容</param>
        /// <param name="vcode">验证码值</param>
        /// <param name="vmd5">验证码的md5值</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="vcodetype">存储验证码种类是数字还是图片</param>
        /// <param name="vcodeurl">存储验证码图片url</param>
        /// <param name="vcodemd5">返回验证码的md5值</param>
        /// <param name="errcode">失败或验证码时的错误代码</param>
        /// <returns></returns>
        public static bool ClientPostAdd(string BDUSS, string tbname, string tid, string content, string vcode, string vmd5, out string vcodetype, out string vcodeurl, out string vcodemd5, out string errmsg, out string errcode)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                // Reply with captcha: answer and escaped md5 added before vcode_tag.
                string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.5.3&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + @"&from=1316a&is_ad=0&kw=" + TiebaEncodingHelper.encodeutf8(tbname) + @"&model=GT-N7100&net_type=3&new_vcode=1&stErrorNums=0&stMethod=1&stMode=1&stSize=1375&stTime=350&stTimesNum=0&tbs=" + tbs + "&tid=" + tid + "&timestamp=" + TiebaEncodingHelper.Timestamp() + @"&vcode=" + vcode + "&vcode_md5=" + vmd5.Replace("+", "%2B").Replace("/", "%2F") + @"&vcode_tag=11";
                posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
                JObject json = JObject.Parse(TiebaWebRequestHelper.http("http://c.tieba.baidu.com/c/c/post/add", 1, posturl));
                errcode = (string)json["error_code"];
                errmsg = (string)json["error_msg"];
                if (errcode == "5" | errcode == "6")
                {
                    vcodeurl = (string)json["info"]["vcode_pic_url"];
                    vcodemd5 = (string)json["info"]["vcode_md5"];
                    vcodetype = (string)json["info"]["vcode_type"];
                }
                else
                {
                    vcodeurl = "";
                    vcodemd5 = "";
                    vcodetype = "";
                }
                return true;
            }
            catch (Exception ex)
            {
                errcode = "-1";
                errmsg = ex.Message;
                vcodeurl = "";
                vcodemd5 = "";
                vcodetype = "";
                return true;
            }
        }

        /// <summary>
        /// 模拟Client方式回贴
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="tid">帖子tid</param>
        /// <param name="pid">楼层pid</param>
        /// <param name="content">回复内容</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="vcodetype">存储验证码种类是数字还是图片</param>
        /// <param name="vcodeurl">存储验证码图片url</param>
        /// <param name="vcodemd5">返回验证码的md5值</param>
        /// <param name="errcode">失败或验证码时的错误代码</param>
        /// <returns></returns>
        public static bool ClientPostFloor(string BDUSS, string tbname, string tid, string pid, string content, out string vcodetype, out string vcodeurl, out string vcodemd5, out string errmsg, out string errcode)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                // quote_id names the floor being answered, which makes this a floor-in-floor
                // reply.
                string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.5.3&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + @"&from=1316a&is_ad=0&kw=" + TiebaEncodingHelper.encodeutf8(tbname) + @"&model=GT-N7100&net_type=3&new_vcode=1&quote_id=" + pid + @"&stErrorNums=0&stMethod=1&stMode=1&stSize=131&stTime=100&stTimesNum=0&tbs=" + tbs + "&tid=" + tid + "&timestamp=" + TiebaEncodingHelper.Timestamp() + @"&vcode_tag=11";
                posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
                JObject json = JObject.Parse(TiebaWebRequestHelper.http("http://c.tieba.baidu.com/c/c/post/add", 1, posturl));
                errcode = (string)json["error_code"];
                errmsg = (string)json["error_msg"];
                if (errcode == "5" | errcode == "6")
                {
                    vcodeurl = (string)json["info"]["vcode_pic_url"];
                    vcodemd5 = (string)json["info"]["vcode_md5"];
                    vcodetype = (string)json["info"]["vcode_type"];
                }
                else
                {
                    vcodeurl = "";
                    vcodemd5 = "";
                    vcodetype = "";
                }
                // Always true; errcode carries the outcome.
                return true;
            }
            catch (Exception ex)
            {
                errcode = "-1";
                errmsg = ex.Message;
                vcodeurl = "";
                vcodemd5 = "";
                vcodetype = "";
                return true;
            }
        }

        /// <summary>
        /// 模拟Client方式回贴
        /// </summary>
        /// <param name="BDUSS">BDUSS 格式BDUSS=XXXXXXXXX</param>
        /// <param name="tbname">贴吧名 不带"吧"</param>
        /// <param name="tid">帖子tid</param>
        /// <param name="pid">楼层pid</param>
        /// <param name="content">回复内容</param>
        /// <param name="vcode">验证码值</param>
        /// <param name="vmd5">验证码的md5值</param>
        /// <param name="errmsg">返回成功/错误</param>
        /// <param name="vcodetype">存储验证码种类是数字还是图片</param>
        /// <param name="vcodeurl">存储验证码图片url</param>
        /// <param name="vcodemd5">返回验证码的md5值</param>
        /// <param name="errcode">失败或验证码时的错误代码</param>
        /// <returns></returns>
        public static bool ClientPostFloor(string BDUSS, string tbname, string tid, string pid, string content, string vcode, string vmd5, out string vcodetype, out string vcodeurl, out string vcodemd5, out string errmsg, out string errcode)
        {
            try
            {
                string timestamp = Convert.ToString(TiebaEncodingHelper.Timestamp());
                string fid = getFid(tbname);
                string tbs = TiebaEncodingHelper.getTbs(BDUSS);
                // Floor-in-floor reply with the captcha answer and escaped md5.
                string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.5.3&anonymous=0&content=" + TiebaEncodingHelper.encodeutf8(content) + "&fid=" + fid + @"&from=1316a&is_ad=0&kw=" + TiebaEncodingHelper.encodeutf8(tbname) + @"&model=GT-N7100&net_type=3&new_vcode=1&quote_id=" + pid + @"&stErrorNums=0&stMethod=1&stMode=1&stSize=1375&stTime=350&stTimesNum=0&tbs=" + tbs + "&tid=" + tid + "&timestamp=" + TiebaEncodingHelper.Timestamp() + @"&vcode=" + vcode + "&vcode_md5=" + vmd5.Replace("+", "%2B").Replace("/", "%2F") + @"&vcode_tag=11";
                posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
                JObject json = JObject.Parse(TiebaWebRequestHelper.http("http://c.tieba.baidu.com/c/c/post/add", 1, posturl));
                errcode = (string)json["error_code"];
                errmsg = (string)json["error_msg"];
                if (errcode == "5" | errcode == "6")
                {
                    vcodeurl = (string)json["info"]["vcode_pic_url"];
                    vcodemd5 = (string)json["info"]["vcode_md5"];
                    vcodetype = (string)json["info"]["vcode_type"];
                }
                else
                {
                    vcodeurl = "";
                    vcodemd5 = "";
                    vcodetype = "";
                }
                return true;
            }
            catch (Exception ex)
            {
                errcode = "-1";
                errmsg = ex.Message;
                vcodeurl = "";
                vcodemd5 = "";
                vcodetype = "";
                return true;
            }
        }

        /// <summary>
        /// Reads page 1 of a thread only to get its forum name.
        /// </summary>
        public static bool threadinfo(string BDUSS, string tid, ref string tiebaname)
        {
            string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.2.2&back=0&from=1316a&kz=" + tid + "&model=GT-N7100&net_type=3&pn=1&rn=30&stErrorNums=0&stMethod=2&stMode=1&stSize=13594&stTime=190&stTimesNum=1&timestamp=" + TiebaEncodingHelper.Timestamp() + "&with_floor=1";
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
            try
            {
                HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create("http://c.tieba.baidu.com/c/f/pb/page");
                oRequest.Proxy = null;
                byte[] bs = Encoding.UTF8.GetBytes(posturl);
                oRequest.Method = "POST";
                oRequest.ContentType = "application/x-www-form-urlencoded";
                Stream reqStream = oRequest.GetRequestStream();
                reqStream.Write(bs, 0, bs.Length);
                reqStream.Close();
                StreamReader sr = new StreamReader(((HttpWebResponse)oRequest.GetResponse()).GetResponseStream());
                string html = sr.ReadToEnd();
                sr.Close();
                JObject json = JObject.Parse(html);
                // tiebaname is set only on code "0"; on failure it keeps its previous value.
                if ((string)json["error_code"] == "0")
                {
                    tiebaname = (string)json["forum"]["name"];
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // Any exception returns false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads page 1 of a floor's sub-posts only for the page count; exceptions are not caught
        /// here.
        /// </summary>
        public static bool getfloorpage(string BDUSS, string tid, string pid, out string maxpage)
        {
            string posturl = BDUSS.Replace(";", "") + "&_client_id=" + TiebaEncodingHelper.getCid() + "&_client_type=2&_client_version=4.2.2&back=0&from=1316a&kz=" + tid + "&model=GT-N7100&net_type=3&pid=" + pid + "&pn=1&rn=30&stErrorNums=0&stMethod=2&stMode=1&stSize=13594&stTime=190&stTimesNum=1&timestamp=" + TiebaEncodingHelper.Timestamp() + "&with_floor=1";
            posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create("http://c.tieba.baidu.com/c/f/pb/floor");
            oRequest.Proxy = null;
            byte[] bs = Encoding.UTF8.GetBytes(posturl);
            oRequest.Method = "POST";
            oRequest.ContentType = "application/x-www-form-urlencoded";
            Stream reqStream = oRequest.GetRequestStream();
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
            StreamReader sr = new StreamReader(((HttpWebResponse)oRequest.GetResponse()).GetResponseStream());
            JObject json = JObject.Parse(sr.ReadToEnd());
            sr.Close();
            if ((string)json["error_code"] == "0")
            {
                // total_page as the server's string.
                maxpage = (string)json["page"]["total_page"];
                return true;
            }
            else
            {
                // null on an API error, alongside false.
                maxpage = null;
                return false;
            }
        }

        public static bool gettbname(string BDUSS, string pn, ref string[] tbname)
        {

            ArrayList list = new ArrayList();
            try
            {
                CookieContainer cookieCon = new System.Net.CookieContainer();
                cookieCon.Add(new System.Net.Cookie("BDUSS", BDUSS.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
                // Fetches the given page of the followed-forum list as HTML.
                string html = TiebaWebRequestHelper.http("http://tieba.baidu.com/f/like/mylike?&pn=" + pn, 0, true, "", ref cookieCon);
                // Each forum link carries its name GBK-encoded in kw.
                Regex reg = new Regex(@"<a href=""/f\?kw=(.+?)"" title=""");
                MatchCollection match = reg.Matches(html);
                for (int i = 0; i < match.Count; i++)
                {
                    // The link markup is stripped and the name GBK-decoded.
                    list.Add(TiebaEncodingHelper.decodegbk(match[i].Value.Replace("<a href=\"/f?kw=", "").Replace("\" title=\"", "")));
                }
                tbname = (string[])list.ToArray(typeof(string));
                return true;
            }
            catch
            {
                // On failure tbname keeps its previous value.
                return false;
            }
        }

        public static BDMessages getNewBDMessages(string BDUSS, string user_p, ref string res)
        {
            // Message counters are fetched with the session through HTTP_GO.
            string html = TiebaWebRequestHelper.HTTP_GO("http://message.tieba.baidu.com/i/msg/get_data?user=" + user_p, 0, "", BDUSS, "");
            // A struct whose fields are all set in one branch or the other before it is returned.
            BDMessages back;
            // res gets the raw response before it is trimmed, so callers can inspect it.
            res = html;
            // Only the text between the first "[" and "]" is used, split on commas.
            html = TiebaEncodingHelper.GetBetween(html, "[", "]");
            string[] temp = html.Split(',');
            // Fewer than 22 fields, including an empty reply, sets every counter to 0.
            if (temp.Length < 22)
            {
                back.Atme = 0;
                back.NewFans = 0;
                back.NewFriends = 0;
                back.NewGood = 0;
                back.RaBiShi = 0;
                back.Replyme = 0;
            }
            else
            {
                // Fixed positions: 0 fans, 3 replies, 4 good, 8 mentions, 9 RaBiShi, 21 friends;
                // "[1,0,0,2,0,0,0,0,3,…]" gives NewFans 1, Replyme 2, Atme 3.
                back.Atme = Convert.ToInt32(temp[8]);
                back.NewFans = Convert.ToInt32(temp[0]);
                back.NewFriends = Convert.ToInt32(temp[21]);
                back.NewGood = Convert.ToInt32(temp[4]);
                back.RaBiShi = Convert.ToInt32(temp[9]);
                back.Replyme = Convert.ToInt32(temp[3]);
            }
            return back;
        }

        public static string[] gettbinfo(string tbname)
        {
            try
            {
                // Forum search body with its own fixed client id, then signed.
                string posturl = "_client_id=wappc_1465398465172_538&_client_type=2&_client_version=6.0.1&from=1316a&model=GT-N7100&query=" + TiebaEncodingHelper.encodeutf8(tbname) + @"&timestamp=" + TiebaEncodingHelper.Timestamp();
                posturl = posturl + "&sign=" + TiebaEncodingHelper.getSign(posturl);
                JObject json = JObject.Parse(TiebaWebRequestHelper.http("http://c.tieba.baidu.com/c/f/forum/search", 1, posturl));
                JArray forums = (JArray)json["forum_list"];
                // No results returns null.
                if (forums.Count == 0)
                {
                    return null;
                }
                else
                {
                    // Only an exact name match on the first result counts; otherwise null.
                    if ((string)json["forum_list"][0]["forum_name"] != tbname)
                    {
                        return null;
                    }
                    else
                    {
                        // Returns [avatar, slogan].
                        return new string[] { (string)json["forum_list"][0]["avatar"], (string)json["forum_list"][0]["slogan"] };
                    }
                }
            }
            catch
            {
                // Any exception also gives null, so null covers both "not found" and "failed".
                return null;
            }
        }

        public static string[] getuserinfo(string username)
        {
            try
            {
                // The public panel for the name; no session needed.
                JObject json = JObject.Parse(TiebaWebRequestHelper.http(@"http://tieba.baidu.com/home/get/panel?ie=utf-8&un=" + TiebaEncodingHelper.encodeutf8(username)));
                if ((int)json["no"] == 0)
                {
                    // Returns [portrait_h, one text with age and post count].
                    return new string[] { (string)json["data"]["portrait_h"], "吧龄：" + (string)json["data"]["tb_age"] + "年,发帖数：" + (string)json["data"]["post_num"] };
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        public static bool hasthread(string threadnum)
        {
            try
            {
                // True unless the page title is the forum's 404 title; a fetch error returns
                // false.
                return (TiebaWebRequestHelper.http(@"http://tieba.baidu.com/p/" + threadnum, true).IndexOf(@"<title>贴吧404</title>") == -1);
            }
            catch
            {
                return false;
            }
        }

        public static List<string[]> getDelThd(string bduss, string type)
        {
            List<string[]> threads = new List<string[]>();

            CookieContainer cookieCon = new CookieContainer();
            cookieCon.Add(new Cookie("BDUSS", bduss.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));
            // Posts to the thread-info page, which takes the session as a cookie.
            const string url = "http://tieba.baidu.com/pmc/userthreadinfo";
            // Only page 1, with 20 items.
            string poststr = string.Format("bywho={0}&curpage=1&pagenum=20", type);
            JObject json = JObject.Parse(TiebaWebRequestHelper.http(url, 1, poststr, ref cookieCon));
            // The JSON key is built from type, with "bawu" becoming "barService" and "louzhu"
            // "landlord": "louzhu" reads landlordPosts, and any other type is used as it is.
            for (int i = 0; i < ((JArray)json[string.Format("{0}Posts", type.Replace("bawu", "barService").Replace("louzhu", "landlord"))]["userthreadinfo"]["data"]).Count; i++)
            {
                // Each entry is [forum_name, title, content, sys_del_reason_no].
                threads.Add(new string[]{
                        (string)json[string.Format("{0}Posts",type.Replace("bawu","barService").Replace("louzhu","landlord"))]["userthreadinfo"]["data"][i]["forum_name"],
                        (string)json[string.Format("{0}Posts",type.Replace("bawu","barService").Replace("louzhu","landlord"))]["userthreadinfo"]["data"][i]["title"],
                        (string)json[string.Format("{0}Posts",type.Replace("bawu","barService").Replace("louzhu","landlord"))]["userthreadinfo"]["data"][i]["content"],
                        (string)json[string.Format("{0}Posts",type.Replace("bawu","barService").Replace("louzhu","landlord"))]["userthreadinfo"]["data"][i]["sys_del_reason_no"]
                    });
            }
            return threads;
        }

        public static List<string[]> getGThd(string bduss, string user_p)
        {
            List<string[]> threads = new List<string[]>();
            CookieContainer cookieCon = new CookieContainer();
            cookieCon.Add(new Cookie("BDUSS", bduss.Replace("BDUSS=", "").Replace(";", ""), "/", ".baidu.com"));

            string posturl = "http://tieba.baidu.com/i/" + user_p + "?fr=home";
            string itieba_id = TiebaWebRequestHelper.http(posturl, 0, true, "", ref cookieCon);
            // The space id is cut from the home page, as in the reply readers.
            itieba_id = TiebaEncodingHelper.getsubstr(itieba_id, "PageData.itieba_id = '", "';");

            // The feature page of that space lists the threads.
            string html = TiebaWebRequestHelper.http("http://tieba.baidu.com/i/" + itieba_id + "/feature", 0, "", ref cookieCon);
            string pattern =
                       @"<div class=""feature_title"">([\s\S]+?)</div></td>";
            foreach (Match m in Regex.Matches(html, pattern))
            {
                // Group 1 is the block inside each feature_title div.
                string data = m.Groups[1].Value;
                string title1 = (TiebaEncodingHelper.getsubstr(data, @"thread_title"" target=""_blank"" >", "</a></div>"));
                string title2 = (TiebaEncodingHelper.getsubstr(data, @"target=""_blank"">                    ", @"        </a> 加为精品"));
                // The forum name is cut before "吧</a>", so it comes without that suffix.
                string bdtb = (TiebaEncodingHelper.getsubstr(data, @"target=""_blank"">", @"吧</a>                </td>                    "));
                // The time text has every space removed.
                string time_1 = (TiebaEncodingHelper.getsubstr(data, @"<div class=""feature_title_ext"">", "被吧主").Replace(" ", ""));
                // Each entry is [title1, title2, forum, time].
                threads.Add(new string[] { title1, title2, bdtb, time_1 });
            }
            return threads;

        }

        private static string AttrJs(string value)
        {
            // Escapes for a JS string first, then HTML-encodes for the attribute: a'b becomes a\'b
            // and then a\&#39;b, and the browser turns &#39; back into ' before the script sees
            // a\'b.
            return HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(value));
        }

        /// <summary>
        /// One avatar slot per GetBDFeed item, written by the getuserimgstr threads and read after
        /// all of them report done.
        /// </summary>
        private static string[] postheadurl;
        /// <summary>
        /// Counts getuserimgstr workers that have filled their slot; it is changed under objlock
        /// and reset by each GetBDFeed call.
        /// </summary>
        private static int finishthread = 0;
        /// <summary>
        /// The lock shared by the avatar workers for each slot write together with its counter
        /// increment.
        /// </summary>
        private static object objlock = new object();
    }
}
