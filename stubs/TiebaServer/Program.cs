// Stand-in for Tieba's servers, not the real service. One ASP.NET Core program on 127.0.0.1:80 that serves the
// pages and client API that TBlib calls, for the hosts tieba.baidu.com, c.tieba.baidu.com, wappass.baidu.com,
// www.baidu.com, himg.baidu.com and message.tieba.baidu.com (their paths don't collide, so it routes by path; an
// absolute-form request, as a proxy gets, is served the same way). Its state is in memory, loaded from
// stubs/TiebaServer/data.json or the path given as its argument; every answer is worked out from that state and
// from what the caller sends. Shapes are read off the code in src/Tieba.cs that parses each answer. Sign-in is
// served over HTTPS on 127.0.0.1:443, with a certificate made at start and written to $SSL_CERT_FILE (stubs/run
// sets it, so the command trusts it); port 80 also tunnels a proxy's CONNECT to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
Encoding gbk = Encoding.GetEncoding("GBK");
var store = Store.Load(args.Length > 0 ? args[0] : "stubs/TiebaServer/data.json");
var builder = WebApplication.CreateBuilder();
var certRequest = new CertificateRequest("CN=Tieba stand-in", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddDnsName("wappass.baidu.com");
names.AddDnsName("c.tieba.baidu.com");
certRequest.CertificateExtensions.Add(names.Build());
// The certificate is self-signed and valid only from a day before start to a day after, so sign-in
// works only where SSL_CERT_FILE is trusted. The real hosts present certificates from a public
// authority.
var cert = certRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
File.WriteAllText(Environment.GetEnvironmentVariable("SSL_CERT_FILE"), cert.ExportCertificatePem());
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Loopback, 80, l => l.Use(next => async conn =>
    {
        var first = await conn.Transport.Input.ReadAsync();
        bool connect = Encoding.ASCII.GetString(first.Buffer.First.Span).StartsWith("CONNECT ");
        conn.Transport.Input.AdvanceTo(connect ? first.Buffer.End : first.Buffer.Start);
        if (!connect)
        {
            await next(conn);
            return;
        }
        await conn.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
        using var tunnel = new TcpClient();
        await tunnel.ConnectAsync(IPAddress.Loopback, 443);
        await Task.WhenAny(conn.Transport.Input.AsStream().CopyToAsync(tunnel.GetStream()), tunnel.GetStream().CopyToAsync(conn.Transport.Output.AsStream()));
    }));
    k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(cert));
});
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var gate = new SemaphoreSlim(1);

// One request at a time; every /c/ form must carry the client API's sign.
app.Use(async (c, next) =>
{
    await gate.WaitAsync();
    try
    {
        if (c.Request.Method == "POST" && c.Request.Path.StartsWithSegments("/c"))
        {
            c.Request.EnableBuffering();
            string raw = await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync();
            c.Request.Body.Position = 0;
            string sign = null;
            var sb = new StringBuilder();
            foreach (var pair in raw.Split('&'))
                if (pair.StartsWith("sign=")) sign = pair.Substring(5);
                else sb.Append(WebUtility.UrlDecode(pair));
            if (sign != Store.Md5(sb + "tiebaclient!!!"))
            {
                await Json(new JsonObject { ["error_code"] = "2", ["error_msg"] = "签名错误" }).ExecuteAsync(c);
                return;
            }
        }
        if (c.Request.HasFormContentType) await c.Request.ReadFormAsync();
        await next();
    }
    finally
    {
        gate.Release();
    }
});

string F(HttpContext c, string key) => c.Request.HasFormContentType ? c.Request.Form[key].ToString() : "";
string Q(HttpContext c, string key) => c.Request.Query[key].ToString();
string H(string s) => WebUtility.HtmlEncode(s);
User Web(HttpContext c) => store.Session(c.Request.Cookies["BDUSS"]);
User ById(string id) => store.Users.FirstOrDefault(u => u.Id.ToString() == id);
User ByPortrait(string p) => store.Users.FirstOrDefault(u => u.Portrait == p);
string Portrait(string name) => store.FindUser(name)?.Portrait ?? "";
string Gbk(string s) => HttpUtility.UrlEncode(s, gbk);
Forum ByFid(string fid) => store.Forums.FirstOrDefault(f => f.Id.ToString() == fid);
int Int(string s, int dflt) => int.TryParse(s, out var n) && n > 0 ? n : dflt;
int Pages(int count, int size) => Math.Max(1, (count + size - 1) / size);
string Link(Thread t, Post p) => "p/" + t.Id + "?pid=" + p.Id + "#" + p.Id;
IEnumerable<string> Pictures(Thread t) => t.Floors[0].Parts.Where(p => p.Type == 3).Select(p => p.Text);

JsonNode Author(string name, string forum) => new JsonObject { ["id"] = store.FindUser(name)?.Id.ToString(), ["name"] = name, ["level_id"] = store.Level(name, forum).ToString(), ["portrait"] = Portrait(name) };

JsonArray Content(Post p) => new JsonArray(p.Parts.Select(x => (JsonNode)(x.Type switch
{
    1 or 5 => new JsonObject { ["type"] = x.Type.ToString(), ["text"] = x.Text, ["link"] = x.Text },
    3 => new JsonObject { ["type"] = "3", ["src"] = x.Text, ["big_cdn_src"] = x.Text },
    _ => new JsonObject { ["type"] = x.Type.ToString(), ["text"] = x.Text },
})).ToArray());

JsonNode Sub(Post s, Thread t) => new JsonObject { ["id"] = s.Id.ToString(), ["time"] = s.Time.ToString(), ["author"] = Author(s.Author, t.Forum), ["content"] = Content(s) };

string Notices(User u, string n, string kind)
{
    var sb = new StringBuilder("<html><body><div id=\"" + kind + "_list\">");
    if (u != null && u.Id.ToString() == n)
        foreach (var x in store.Notices.Where(x => x.To == u.Name && x.Kind == (kind == "replyme" ? "reply" : "at")).OrderByDescending(x => x.Time).ThenByDescending(x => x.Post.Id))
        {
            x.Read = true;
            sb.Append($"<div class=\"{kind}_text clearfix j_{kind}\"><div class=\"{kind}_user\"><a href=\"/i/{store.FindUser(x.From)?.Id}\" target=\"_blank\">{H(x.From)}：</a></div>");
            sb.Append($"<div class=\"{kind}_content\"><a href=\"{Link(x.Thread, x.Post)}\" target=\"_blank\">{H(x.Text)}</a></div><div class=\"feed_rich\"><div class=\"feed_from\">");
            sb.Append($"<a class=\"itb_thread\" href=\"/p/{x.Thread.Id}\" title=\"{H(x.Thread.Title)}\" target=\"_blank\">{H(x.Thread.Title)}</a> 贴吧：<a href=\"/f?kw={Gbk(x.Thread.Forum)}\"  target=\"_blank\">{H(x.Thread.Forum)}</a></div>");
            sb.Append($"<div class=\"feed_time\">{Store.Date(x.Time)}</div><a class=\"reply icon_reply\">回复</a></div></div>\n");
        }
    return sb + "</div></body></html>";
}

// Sign-in: WAP form (cookie) and client API (BDUSS in the answer), with the login captcha rule.
app.MapPost("/passport/login", (HttpContext c) =>
{
    if (!c.Request.IsHttps) return Results.Redirect("https://" + c.Request.Host + c.Request.Path);
    var u = store.FindUser(F(c, "username"));
    if (u != null && u.Password == F(c, "password"))
        c.Response.Cookies.Append("BDUSS", store.Login(u), new CookieOptions { Domain = ".baidu.com", Path = "/" });
    return Html("<html><body>" + (u != null && u.Password == F(c, "password") ? "登录成功" : "用户名或密码错误") + "</body></html>");
});

app.MapPost("/c/s/login", (HttpContext c) =>
{
    if (!c.Request.IsHttps) return Results.Redirect("https://" + c.Request.Host + c.Request.Path);
    var u = store.FindUser(F(c, "un"));
    string pw;
    try { pw = Encoding.UTF8.GetString(Convert.FromBase64String(F(c, "passwd"))); } catch (FormatException) { pw = null; }
    if (u != null && u.NeedCaptcha)
    {
        if (F(c, "vcode_md5") == "") return LoginError("5", "需要验证码", store.NewCaptcha());
        if (!store.CheckCaptcha(F(c, "vcode_md5"), F(c, "vcode"))) return LoginError("6", "验证码错误", store.NewCaptcha());
    }
    if (u == null || u.Password != pw)
    {
        if (u != null) u.NeedCaptcha = true;
        return LoginError("1", "用户名或密码错误", "");
    }
    u.NeedCaptcha = false;
    string bduss = store.Login(u);
    return Json(new JsonObject
    {
        ["error_code"] = "0",
        ["user"] = new JsonObject { ["id"] = u.Id.ToString(), ["name"] = u.Name, ["BDUSS"] = bduss + "|" + Store.Md5(bduss).Substring(0, 8), ["portrait"] = u.Portrait },
        ["anti"] = new JsonObject { ["tbs"] = Store.Tbs(bduss) },
    });
});

app.MapGet("/cgi-bin/genimg", (HttpContext c) =>
    store.Captchas.TryGetValue(c.Request.QueryString.Value.TrimStart('?'), out var answer) ? Results.Text(answer) : Results.NotFound());

app.MapGet("/dc/common/tbs", (HttpContext c) =>
{
    bool login = Web(c) != null;
    return Json(new JsonObject { ["tbs"] = Store.Tbs(login ? c.Request.Cookies["BDUSS"] : ""), ["is_login"] = login ? 1 : 0 });
});

// Account and user pages.
app.MapGet("/f/user/json_userinfo", (HttpContext c) =>
{
    var u = Web(c);
    if (u == null) return Results.Text("null", "application/json; charset=utf-8");
    return Json(new JsonObject
    {
        ["no"] = 0,
        ["error"] = "",
        ["data"] = new JsonObject
        {
            ["mobilephone"] = u.Phone,
            ["email"] = u.Email,
            ["open_uid"] = "",
            ["user_portrait"] = u.Portrait,
            ["user_name_url"] = Gbk(u.Name),
            ["user_name_weak"] = u.Name,
            ["is_login"] = 1,
        },
    });
});

app.MapGet("/home/get/panel", (HttpContext c) =>
{
    var u = store.FindUser(Q(c, "un"));
    if (u == null) return Json(new JsonObject { ["no"] = 1130023, ["error"] = "用户不存在", ["data"] = new JsonArray() });
    return Json(new JsonObject
    {
        ["no"] = 0,
        ["error"] = "",
        ["data"] = new JsonObject { ["id"] = u.Id, ["name"] = u.Name, ["portrait"] = u.Portrait, ["portrait_h"] = u.Portrait, ["tb_age"] = u.Age, ["post_num"] = store.PostNum(u.Name) },
    });
});

app.MapGet("/p/{name}/detail", (string name) =>
{
    var u = store.FindUser(name);
    if (u == null) return Html("<html><body><div class=\"error\">用户不存在</div></body></html>");
    string Row(string label, string value) => $"<dt>{label}</dt><dd><span class=profile-cnt>{H(value)}</span></dd>";
    return Html($"<html><body><dl class=\"profile\">{Row("性别", u.Sex)}{Row("生日", "-")}{Row("出生地", u.Birthplace)}{Row("居住地", u.Residence)}{Row("个人简介", u.Profile)}</dl></body></html>");
});

app.MapGet("/home/main", (HttpContext c) =>
{
    string un = c.Request.QueryString.Value.TrimStart('?').Split('&').Where(p => p.StartsWith("un=")).Select(p => HttpUtility.UrlDecode(p.Substring(3), gbk)).FirstOrDefault();
    var u = store.FindUser(un);
    if (u == null) return Html("<html><body><div class=\"error\">抱歉，您访问的用户已被屏蔽。</div></body></html>");
    return Html($"<html><body><div class=\"userinfo_userdata\"><span class=\"user_name\">{H(u.Name)}</span><span>吧龄:{H(u.Age)}年</span><span>发贴:{store.PostNum(u.Name)}</span></div>" +
        $"<div class=\"concern\"><span>我关注的人(<a href=\"/home/concern?id={u.Id}\" target=\"_blank\">{u.Follows.Count}</a>)</span><span>关注我的人(<a href=\"/home/fans?id={u.Id}\" target=\"_blank\">{u.Fans.Count}</a>)</span></div></body></html>");
});

// Forums: id, info, thread list.
app.MapGet("/f", (HttpContext c) =>
{
    var f = store.FindForum(Q(c, "kw"));
    if (f == null) return Html("<html><head><title>百度贴吧</title></head><body>抱歉，没有找到这个吧</body></html>");
    return Html($"<html><head><title>{H(f.Name)}吧_百度贴吧</title></head><body><script>var PageData = {{\"forum\":{{\"forum_id\":{f.Id},\"forum_name\":\"{H(f.Name)}\"}}}};</script></body></html>");
});

app.MapPost("/c/f/forum/search", (HttpContext c) =>
{
    string q = F(c, "query");
    var list = store.Forums.Where(f => q != "" && (f.Name.Contains(q) || q.Contains(f.Name))).OrderBy(f => f.Name == q ? 0 : 1);
    return Json(new JsonObject
    {
        ["error_code"] = "0",
        ["forum_list"] = new JsonArray(list.Select(f => (JsonNode)new JsonObject { ["forum_id"] = f.Id.ToString(), ["forum_name"] = f.Name, ["avatar"] = f.Avatar, ["slogan"] = f.Slogan, ["member_num"] = store.Members(f).ToString() }).ToArray()),
    });
});

app.MapPost("/c/f/frs/page", (HttpContext c) =>
{
    var f = store.FindForum(F(c, "kw"));
    if (f == null) return Json(new JsonObject { ["error_code"] = "340001", ["error_msg"] = "贴吧不存在" });
    var u = store.Session(F(c, "BDUSS"));
    var threads = store.Live.Where(t => t.Forum == f.Name).OrderByDescending(t => t.LastTime).ThenByDescending(t => t.Id).ToList();
    int rn = Int(F(c, "rn"), 35), pn = Int(F(c, "pn"), 1);
    return Json(new JsonObject
    {
        ["error_code"] = "0",
        ["forum"] = new JsonObject
        {
            ["id"] = f.Id.ToString(),
            ["name"] = f.Name,
            ["member_num"] = store.Members(f).ToString(),
            ["thread_num"] = threads.Count.ToString(),
            ["slogan"] = f.Slogan,
            ["avatar"] = f.Avatar,
            ["is_like"] = u != null && u.Likes.Contains(f.Name) ? "1" : "0",
            ["sign_in_info"] = new JsonObject { ["user_info"] = new JsonObject { ["is_sign_in"] = u != null && u.Signed.Contains(DateTime.Today.ToString("yyyyMMdd") + f.Name) ? "1" : "0" } },
        },
        ["page"] = new JsonObject { ["current_page"] = pn.ToString(), ["total_page"] = Pages(threads.Count, rn).ToString() },
        ["thread_list"] = new JsonArray(threads.Skip((pn - 1) * rn).Take(rn).Select(t => (JsonNode)new JsonObject
        {
            ["tid"] = t.Id.ToString(),
            ["title"] = t.Title,
            ["reply_num"] = (t.Count - 1).ToString(),
            ["is_good"] = t.Good ? "1" : "0",
            ["is_top"] = t.Top ? "1" : "0",
            ["author"] = new JsonObject { ["name"] = t.Author, ["portrait"] = Portrait(t.Author) },
            ["last_time_int"] = t.LastTime.ToString(),
            ["abstract"] = new JsonArray(new JsonObject { ["type"] = "0", ["text"] = t.Floors[0].Plain }),
            ["media"] = new JsonArray(Pictures(t).Select(p => (JsonNode)new JsonObject { ["type"] = "3", ["big_pic"] = p, ["small_pic"] = p }).ToArray()),
        }).ToArray()),
    });
});

// A thread's floors, a floor's replies, the web page of a thread.
app.MapPost("/c/f/pb/page", (HttpContext c) =>
{
    var t = store.FindThread(F(c, "kz"));
    if (t == null) return Json(new JsonObject { ["error_code"] = "4", ["error_msg"] = "贴子可能已被删除" });
    IEnumerable<Post> floors = t.Floors.Where(p => F(c, "lz") != "1" || p.Author == t.Author);
    if (F(c, "r") == "1") floors = floors.Reverse();
    int rn = Int(F(c, "rn"), 30), pn = Int(F(c, "pn"), 1);
    return Json(new JsonObject
    {
        ["error_code"] = "0",
        ["forum"] = new JsonObject { ["id"] = store.FindForum(t.Forum).Id.ToString(), ["name"] = t.Forum },
        ["thread"] = new JsonObject { ["id"] = t.Id.ToString(), ["title"] = t.Title, ["reply_num"] = (t.Count - 1).ToString() },
        ["anti"] = new JsonObject { ["tbs"] = Store.Tbs(store.Session(F(c, "BDUSS")) != null ? F(c, "BDUSS") : "") },
        ["page"] = new JsonObject { ["current_page"] = pn.ToString(), ["total_page"] = Pages(floors.Count(), rn).ToString() },
        ["post_list"] = new JsonArray(floors.Skip((pn - 1) * rn).Take(rn).Select(p => (JsonNode)new JsonObject
        {
            ["id"] = p.Id.ToString(),
            ["floor"] = p.Floor.ToString(),
            ["title"] = p.Floor == 1 ? t.Title : "回复：" + t.Title,
            ["time"] = p.Time.ToString(),
            ["author"] = Author(p.Author, t.Forum),
            ["content"] = Content(p),
            ["sub_post_number"] = p.Subs.Count.ToString(),
            ["sub_post_list"] = new JsonObject { ["sub_post_list"] = new JsonArray(p.Subs.Take(2).Select(s => Sub(s, t)).ToArray()) },
        }).ToArray()),
    });
});

app.MapPost("/c/f/pb/floor", (HttpContext c) =>
{
    var t = store.FindThread(F(c, "kz"));
    var floor = Floor(t, F(c, "pid"));
    if (floor == null) return Json(new JsonObject { ["error_code"] = "4", ["error_msg"] = "贴子可能已被删除" });
    int rn = Int(F(c, "rn"), 30), pn = Int(F(c, "pn"), 1);
    return Json(new JsonObject
    {
        ["error_code"] = "0",
        ["page"] = new JsonObject { ["current_page"] = pn.ToString(), ["total_page"] = Pages(floor.Subs.Count, rn).ToString(), ["total_count"] = floor.Subs.Count.ToString() },
        ["subpost_list"] = new JsonArray(floor.Subs.Skip((pn - 1) * rn).Take(rn).Select(s => Sub(s, t)).ToArray()),
    });
});

app.MapGet("/p/{tid:long}", (string tid) =>
{
    var t = store.FindThread(tid);
    return Html(t == null ? "<html><head><title>贴吧404</title></head><body>很抱歉，该贴已被删除。</body></html>"
        : $"<html><head><title>{H(t.Title)}_{H(t.Forum)}吧_百度贴吧</title></head><body>{H(t.Floors[0].Plain)}</body></html>");
});

// Feed of liked forums, search, hot topics.
app.MapGet("/f/index/feedlist", (HttpContext c) =>
{
    var u = Web(c);
    var sb = new StringBuilder("<ul class=\"new_list clearfix\">");
    foreach (var t in store.Live.Where(t => u != null && u.Likes.Contains(t.Forum)).OrderByDescending(t => t.Created).Take(Int(Q(c, "limit"), 25)))
    {
        string pic = Pictures(t).Select(p => $"<div class=\"n_img\"><img class=\"feed_img\" original=\"{H(p)}\" oriWidth=\"560\"/></div>").FirstOrDefault() ?? "";
        sb.Append($"<li class=\"clearfix j_feed_li \" data-thread-id=\"{t.Id}\"><div class=\"n_right\"><div class=\"n_head\"><a class=\"n_name feed-forum-link\" title=\"{H(t.Forum)}\" data-id=\"{store.FindForum(t.Forum).Id}\" href=\"/f?kw={Gbk(t.Forum)}\">{H(t.Forum)}吧</a>");
        sb.Append($"<a class=\"title feed-item-link\" title=\"{H(t.Title)}\" data-id=\"{t.Id}\" href=\"/p/{t.Id}\">{H(t.Title)}</a></div><div class=\"n_txt\">{H(t.Floors[0].Plain)}</div>{pic}");
        sb.Append($"<div class=\"n_foot\"><a class=\"post_author\">{H(t.Author)}</a><span class=\"n_reply\"><em data-num=\"{t.Count - 1}\">{t.Count - 1}</em></span><span class=\"time\">{Store.Date(t.Created)}</span></div></div></li>");
    }
    return Json(new JsonObject { ["no"] = u == null ? 1 : 0, ["error"] = u == null ? "未登录" : "", ["data"] = new JsonObject { ["html"] = sb + "</ul>" } });
});

app.MapGet("/f/search/res", (HttpContext c) =>
{
    string qw = Q(c, "qw");
    string Em(string s) => H(s).Replace(H(qw), "<em>" + H(qw) + "</em>");
    var hits = store.Live.SelectMany(t => t.Floors.Select(p => (t, p))).Where(x => qw != "" && x.p.Plain.Contains(qw)).OrderByDescending(x => x.p.Time).ToList();
    int pn = Int(Q(c, "pn"), 1);
    var sb = new StringBuilder("<html><body><div class=\"s_post_list\">");
    if (hits.Count == 0) sb.Append("<div class=\"s_main\">抱歉，没有找到与“" + H(qw) + "”相关的结果。</div>");
    foreach (var (t, p) in hits.Skip((pn - 1) * 10).Take(10))
        sb.Append($"<div class=\"s_post\"><span class=\"p_title\"><a class=\"bluelink\" href=\"/p/{t.Id}?pid={p.Id}&cid=0#{p.Id}\" class=\"bluelink\" target=\"_blank\" >{Em(p.Floor == 1 ? t.Title : "回复：" + t.Title)}</a></span>" +
            $"<div class=\"p_content\">{Em(p.Plain.Replace("\n", " "))}</div> 贴吧：<a data-fid=\"{store.FindForum(t.Forum).Id}\" class=\"p_forum\" href=\"/f?kw={Gbk(t.Forum)}\" target=\"_blank\"><font class=\"p_violet\">{H(t.Forum)}</font></a>" +
            $"作者：<a href=\"/i/{store.FindUser(p.Author)?.Id}\" target=_blank><font class=\"p_violet\">{H(p.Author)}</font></a>            <font class=\"p_green p_date\">{Store.Date(p.Time)}</font></div>\n");
    if (hits.Count > 10) sb.Append($"<div class=\"pager\"><a href=\"/f/search/res?ie=utf-8&qw={WebUtility.UrlEncode(qw)}&rn=10&un=&sm=1&pn={Pages(hits.Count, 10)}\" class=\"last\">尾页</a></div>");
    return Html(sb + "</div></body></html>");
});

List<Thread> TopicThreads(Topic x) => store.Live.Where(t => t.Topic == x.Name).OrderByDescending(t => t.LastTime).ToList();
int Discuss(Topic x) => TopicThreads(x).Sum(t => t.Count);
Topic FindTopic(HttpContext c) => store.Topics.FirstOrDefault(x => x.Id.ToString() == Q(c, "topic_id")) ?? store.Topics.FirstOrDefault(x => x.Name == Q(c, "topic_name"));

app.MapGet("/mo/q/hotMessage/list", () => Json(new JsonObject
{
    ["no"] = 0,
    ["error"] = "",
    ["data"] = new JsonObject
    {
        ["ret"] = new JsonArray(store.Topics.OrderByDescending(Discuss).Select(x => (JsonNode)new JsonObject
        {
            ["mul_id"] = x.Id.ToString(),
            ["mul_name"] = x.Name,
            ["topic_info"] = new JsonObject { ["topic_tag"] = x.Tag, ["real_discuss_num"] = Discuss(x).ToString() },
        }).ToArray()),
        ["ie"] = "utf-8",
    },
    ["ctime"] = 0,
}));

app.MapGet("/mo/q/hotMessage/thread", (HttpContext c) =>
{
    var x = FindTopic(c);
    var page = (x == null ? new List<Thread>() : TopicThreads(x)).Skip((Int(Q(c, "page"), 1) - 1) * 10).Take(10);
    return Json(new JsonObject
    {
        ["no"] = 0,
        ["error"] = "",
        ["data"] = new JsonObject
        {
            ["thread_list"] = new JsonArray(page.Select(t => (JsonNode)new JsonObject
            {
                ["thread_id"] = t.Id.ToString(),
                ["title"] = t.Title,
                ["abstract"] = t.Floors[0].Plain,
                ["media"] = new JsonArray(Pictures(t).Select(p => (JsonNode)new JsonObject { ["type"] = "pic", ["big_pic"] = p, ["small_pic"] = p }).ToArray()),
                ["forum_name"] = t.Forum,
                ["user_name"] = t.Author,
                ["avatar"] = "http://tb.himg.baidu.com/sys/portrait/item/" + Portrait(t.Author),
                ["post_num"] = (t.Count - 1).ToString(),
                ["last_modified_time"] = t.LastTime.ToString(),
            }).ToArray()),
        },
    });
});

app.MapGet("/hottopic/browse/hottopic", (HttpContext c) =>
{
    var x = FindTopic(c);
    if (x == null) return Html("<html><body>话题不存在</body></html>");
    var sb = new StringBuilder($"<html><body><div class=\"topic-info\"><span class=\"topic-talk-number\">{Discuss(x)}</span></div><ul class=\"thread-list track-good-list\">");
    foreach (var t in TopicThreads(x).Where(t => t.Good))
    {
        string user = $" data-field={{\"un\":\"{H(t.Author)}\"}}>                {H(t.Author)}</a>";
        string photos = string.Concat(Pictures(t).Select(p => $"<img src=\"{H(p.Replace("/pic/", "/abpic/"))}\" data-original=\"{H(p)}\">"));
        sb.Append($"<li class=\"thread-item\"><div class=\"thread-user\"><a class=\"user-avatar\"{user}</div><div class=\"thread-main\"><a class=\"user-name\"{user}");
        sb.Append($"<a href=\"/p/{t.Id}\" target=\"_blank\" class=\"title track-thread-title\">{H(t.Title)}</a>                <p class=\"content\">{H(t.Floors[0].Plain)}</p>{(photos == "" ? "" : "<div class=\"photo-wrapper\">" + photos)}</div>");
        sb.Append($"<div class=\"thread-footer\"><a class=\"forum-name\">{H(t.Forum)}</a><span class=\"reply-num\">{t.Count - 1}</span><span class=\"last-time\">{Store.Date(t.LastTime)}</span></div></li>");
    }
    return Html(sb + "</ul></body></html>");
});

// Liked forums and signing in.
app.MapPost("/f/like/commit/{op}", (HttpContext c, string op) =>
{
    var u = Web(c);
    var f = ByFid(F(c, "fid"));
    if (u == null || F(c, "tbs") != Store.Tbs(c.Request.Cookies["BDUSS"]) || f == null || F(c, "fname") != f.Name || op != "add" && op != "delete")
        return Json(new JsonObject { ["no"] = u == null ? 1 : 3110004, ["data"] = new JsonObject(), ["error"] = u == null ? "未登录" : "参数错误" });
    u.Likes.Remove(f.Name);
    if (op == "add") u.Likes.Add(f.Name);
    return Json(new JsonObject { ["no"] = 0, ["data"] = new JsonObject { ["ret"] = new JsonObject { ["is_like"] = op == "add" ? 1 : 0, ["member_num"] = store.Members(f) } }, ["error"] = "" });
});

app.MapGet("/f/like/mylike", (HttpContext c) =>
{
    var u = Web(c);
    var likes = u?.Likes ?? new List<string>();
    int pn = Int(Q(c, "pn"), 1), last = Pages(likes.Count, 20);
    var sb = new StringBuilder("<html><body><table><tr><th>贴吧名称</th><th>经验值<span class=\"cur_exp\">说明</span></th></tr>");
    foreach (var name in likes.Skip((pn - 1) * 20).Take(20))
        sb.Append($"<tr><td><a href=\"/f?kw={Gbk(name)}\" title=\"{H(name)}\">{H(name)}</a></td><td><span class=\"cur_exp\">{store.Level(u.Name, name) * 5}</span></td></tr>");
    sb.Append("</table><div class=\"pagination\">");
    if (pn < last) sb.Append($"<a href=\"/f/like/mylike?&pn={pn + 1}\">下一页</a><a href=\"/f/like/mylike?&pn={last}\">尾页</a>");
    return Html(sb + "</div></body></html>");
});

app.MapPost("/c/c/forum/sign", (HttpContext c) =>
{
    var u = store.Session(F(c, "BDUSS"));
    var f = store.FindForum(F(c, "kw"));
    string day = DateTime.Today.ToString("yyyyMMdd");
    (string code, string msg) = u == null ? ("1", "用户未登录") : F(c, "tbs") != Store.Tbs(F(c, "BDUSS")) ? ("230007", "tbs校验失败")
        : f == null ? ("340006", "贴吧不存在") : !u.Signed.Add(day + f.Name) ? ("160002", "亲，你之前已经签过了") : ("0", "签到成功");
    return Json(new JsonObject { ["error_code"] = code, ["error_msg"] = msg });
});

// Posting: client API and WAP. A reply names its thread, and a reply in a floor that floor's pid too.
Post Floor(Thread t, string pid) => t?.Floors.FirstOrDefault(p => p.Id.ToString() == pid);
(Thread, Post) Target(Thread t, string pid) => pid == "" ? (t, null) : Floor(t, pid) is Post floor ? (t, floor) : (null, null);

IResult ClientWrite(HttpContext c, bool isThread)
{
    var (t, floor) = Target(isThread ? null : store.FindThread(F(c, "tid")), F(c, "quote_id"));
    var r = store.Write(store.Session(F(c, "BDUSS")), F(c, "tbs"), F(c, "BDUSS"), ByFid(F(c, "fid")) ?? store.FindForum(F(c, "kw")), t, floor,
        isThread ? F(c, "title") : null, F(c, "content"), new string[0], F(c, "vcode_md5"), F(c, "vcode"));
    if (r.code == 0) return Json(new JsonObject { ["error_code"] = "0", ["error_msg"] = "", ["msg"] = "发送成功", ["tid"] = r.thread.Id.ToString(), ["pid"] = r.post.Id.ToString() });
    var o = new JsonObject { ["error_code"] = r.code.ToString(), ["error_msg"] = r.msg };
    if (r.captcha != null) o["info"] = new JsonObject { ["vcode_md5"] = r.captcha, ["vcode_pic_url"] = Store.CaptchaUrl(r.captcha), ["vcode_type"] = "1" };
    return Json(o);
}

app.MapPost("/c/c/thread/add", (HttpContext c) => ClientWrite(c, true));
app.MapPost("/c/c/post/add", (HttpContext c) => ClientWrite(c, false));

app.MapPost("/mo/q/apubpost", (HttpContext c) =>
{
    bool isThread = F(c, "src") == "2";
    var (t, floor) = Target(isThread ? null : store.FindThread(F(c, "z")), F(c, "pid"));
    var images = F(c, "upload_img_info").Split('|', StringSplitOptions.RemoveEmptyEntries).Select(i => i.Split(',')[0]);
    var r = store.Write(Web(c), F(c, "tbs"), c.Request.Cookies["BDUSS"], ByFid(F(c, "fid")), t, floor, isThread ? F(c, "ti") : null, F(c, "co"), images, F(c, "bs"), F(c, "input_vcode"));
    if (r.code == 0) return Json(new JsonObject { ["no"] = 0, ["error"] = "", ["data"] = new JsonObject { ["tid"] = r.thread.Id.ToString(), ["pid"] = r.post.Id.ToString() } });
    if (r.captcha != null) return Json(new JsonObject { ["no"] = r.code == 5 ? 10101 : 402, ["error"] = r.msg, ["data"] = new JsonObject { ["vcode_type"] = 1, ["vcode_md5"] = r.captcha, ["vcode_pic_url"] = Store.CaptchaUrl(r.captcha) } });
    return Json(new JsonObject { ["no"] = r.code, ["error"] = r.msg, ["data"] = new JsonObject() });
});

// A user's own pages.
app.MapGet("/i/{portrait}", (string portrait) =>
{
    var u = ByPortrait(portrait);
    return Html(u == null ? "<html><body>用户不存在</body></html>" : $"<html><body><script>PageData.itieba_id = '{u.Id}';PageData.user_name = '{HttpUtility.JavaScriptStringEncode(u.Name)}';</script></body></html>");
});

app.MapGet("/i/{n}/replyme", (HttpContext c, string n) => Html(Notices(Web(c), n, "replyme")));
app.MapGet("/i/{n}/atme", (HttpContext c, string n) => Html(Notices(Web(c), n, "atme")));

app.MapGet("/i/{n}/fans", (HttpContext c, string n) =>
{
    var u = ById(n);
    if (u != null && Web(c) == u) u.UnseenFans = 0;
    var sb = new StringBuilder("<html><body><div class=\"fans_list\">");
    foreach (var fan in (u?.Fans ?? new List<string>()).Select(store.FindUser).Where(x => x != null))
        sb.Append($"<div class=\"user\"><div class=\"user_inner\"><div class=\"user_info\"><img class=\"child_{fan.Portrait}\" style=\"width:80px\" src=\"http://tb.himg.baidu.com/sys/portrait/item/{fan.Portrait}\"/><div class=\"user_op\"><a href=\"#\" n=\"{H(fan.Name)}\" inid=\"{fan.Id}\">拉黑</a></div></div></div></div>\n");
    return Html(sb + "</div></body></html>");
});

app.MapPost("/i/commit", (HttpContext c) =>
{
    var u = Web(c);
    var fan = ById(F(c, "itieba_id"));
    if (u == null || F(c, "cmd") != "add_black_list" || F(c, "tbs") != Store.Tbs(c.Request.Cookies["BDUSS"]).Substring(0, 16) || fan == null)
        return Json(new JsonObject { ["no"] = 1, ["error"] = "操作失败" });
    u.Fans.Remove(fan.Name);
    return Json(new JsonObject { ["no"] = 0, ["error"] = "" });
});

app.MapGet("/i/{n}/storethread", (string n) =>
{
    var sb = new StringBuilder("<html><body><div class=\"feed_list\">");
    foreach (var t in (ById(n)?.Stored ?? new List<long>()).Select(i => store.FindThread(i.ToString())).Where(t => t != null))
        sb.Append($"<div class=\"feed_item clearfix feed_favts j_feed_favts\"><div class=\"favth_title\"><a class=\"itb_thread\" href=\"p/{t.Id}\" title=\"{H(t.Title)}\" target=\"_blank\">{H(t.Title)}</a></div>" +
            $"<div class=\"favth_info\"><span class=\"itb_user\"><a href=\"/i/{store.FindUser(t.Author)?.Id}\" target=\"_blank\">{H(t.Author)}</a></span></div><div class=\"favth_kw\"><a class=\"itb_kw\" href=\"/f?kw={Gbk(t.Forum)}\" title=\"{H(t.Forum)}\" target=\"_blank\">{H(t.Forum)}</a></div>" +
            $"<div class=\"favth_time\"><span class=\"favth_item_time\">{Store.Date(t.LastTime)}</span></div><div class=\"p_favth_menu\"></div></div>\n");
    return Html(sb + "</div></body></html>");
});

app.MapGet("/i/{n}/feature", (HttpContext c, string n) =>
{
    var u = ById(n);
    if (u != null && Web(c) == u) u.UnseenGood = 0;
    var sb = new StringBuilder("<html><body><table class=\"feature_list\"><tr><td>");
    foreach (var t in store.Live.Where(t => u != null && t.Author == u.Name && t.Good))
        sb.Append($"<div class=\"feature_title\"><a href=\"/p/{t.Id}\" class=\"thread_title\" target=\"_blank\" >{H(t.Title)}</a></div><table><tr><td><a href=\"/f?kw={Gbk(t.Forum)}\" target=\"_blank\">{H(t.Forum)}吧</a>                </td>                    " +
            $"<td><a href=\"/p/{t.Id}\" target=\"_blank\">                    {H(t.Floors[0].Plain)}        </a> 加为精品</td></tr></table><div class=\"feature_title_ext\">{Store.Date(t.Created)} 被吧主加为精品</div></td>\n");
    return Html(sb + "</tr></table></body></html>");
});

app.MapPost("/pmc/userthreadinfo", (HttpContext c) =>
{
    var u = Web(c);
    string bywho = F(c, "bywho");
    int page = Int(F(c, "curpage"), 1), size = Int(F(c, "pagenum"), 20);
    var list = store.Threads.Where(t => u != null && t.Author == u.Name && t.Deleted != "" && t.Deleted == bywho).ToList();
    return Json(new JsonObject
    {
        ["no"] = u == null ? 1 : 0,
        [bywho.Replace("bawu", "barService").Replace("louzhu", "landlord") + "Posts"] = new JsonObject
        {
            ["userthreadinfo"] = new JsonObject
            {
                ["totalnum"] = list.Count,
                ["data"] = new JsonArray(list.Skip((page - 1) * size).Take(size).Select(t => (JsonNode)new JsonObject { ["forum_name"] = t.Forum, ["title"] = t.Title, ["content"] = t.Floors[0].Plain, ["sys_del_reason_no"] = t.Reason.ToString() }).ToArray()),
            },
        },
    });
});

app.MapGet("/i/msg/get_data", (HttpContext c) =>
{
    if (Web(c) == null) return Results.Text("initItiebaMessage([]);", "text/javascript; charset=utf-8");
    var u = ByPortrait(Q(c, "user"));
    var counts = new int[24];
    if (u != null)
    {
        counts[0] = u.UnseenFans;
        counts[3] = store.Notices.Count(x => x.To == u.Name && x.Kind == "reply" && !x.Read);
        counts[4] = u.UnseenGood;
        counts[8] = store.Notices.Count(x => x.To == u.Name && x.Kind == "at" && !x.Read);
    }
    return Results.Text("initItiebaMessage([" + string.Join(",", counts) + "]);", "text/javascript; charset=utf-8");
});

app.MapPost("/sys/upload/{portrait}", (HttpContext c, string portrait) =>
{
    var u = ByPortrait(portrait);
    var file = c.Request.HasFormContentType ? c.Request.Form.Files["file"] : null;
    if (u == null || Web(c) != u || file == null || file.Length == 0) return Json(new JsonObject { ["no"] = 1, ["error"] = "上传失败" });
    var bytes = new MemoryStream();
    file.CopyTo(bytes);
    u.Portrait = Store.Md5(u.Name + Convert.ToHexString(bytes.ToArray())).Substring(0, 16).ToLower();
    return Json(new JsonObject { ["no"] = 0, ["error"] = "", ["portrait"] = u.Portrait });
});

app.Run();

static IResult Json(JsonNode n) => Results.Text(n.ToJsonString(), "application/json; charset=utf-8");
static IResult Html(string s) => Results.Text(s, "text/html; charset=utf-8");
static IResult LoginError(string code, string msg, string vcodeMd5) =>
    Json(new JsonObject { ["error_code"] = code, ["error_msg"] = msg, ["anti"] = new JsonObject { ["need_vcode"] = vcodeMd5 == "" ? "0" : "1", ["vcode_md5"] = vcodeMd5, ["vcode_pic_url"] = vcodeMd5 == "" ? "" : Store.CaptchaUrl(vcodeMd5) } });
