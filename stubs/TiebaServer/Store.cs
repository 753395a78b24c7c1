// Stand-in for Tieba's servers, not the real service: the state the stand-in keeps in memory (users, forums,
// threads, floors, replies, topics, sessions, captchas, notices), loaded from its JSON data file, and the rules
// that every page and write works out from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

public class User
{
    public string Name, Password, Email, Phone, Sex, Birthplace, Residence, Profile, Age;
    public bool Banned;
    public List<string> Follows = new(), Fans = new(), Likes = new();
    public List<long> Stored = new();
    public long Id;
    public string Portrait;
    public bool NeedCaptcha;
    public HashSet<string> Signed = new();
    public int UnseenFans, UnseenGood;
    public string Last = "";
}

public class Forum
{
    public string Name, Slogan, Avatar;
    public bool Captcha;
    public long Id;
}

public class Seed
{
    public string Author, Text;
    public List<string> Images = new();
    public List<Seed> Replies = new();
}

public class Topic
{
    public string Name, Tag;
    public long Id;
}

public class Thread
{
    public string Forum, Title, Author, Deleted = "", Topic = "";
    public bool Good, Top;
    public int Reason, HoursAgo;
    public List<Seed> Posts = new();
    public long Id, Created, LastTime;
    public List<Post> Floors = new();
    public int Count => Floors.Count + Floors.Sum(f => f.Subs.Count);
}

public record Part(int Type, string Text);

public class Post
{
    public long Id, Time;
    public int Floor;
    public string Author;
    public List<Part> Parts;
    public List<Post> Subs = new();
    public string Plain => string.Concat(Parts.Where(p => p.Type != 2 && p.Type != 3).Select(p => p.Text));
}

public class Notice
{
    public string Kind, To, From, Text;
    public Thread Thread;
    public Post Post;
    public long Time;
    public bool Read;
}

public class Store
{
    public List<User> Users = new();
    public List<Forum> Forums = new();
    public List<Thread> Threads = new();
    public List<Topic> Topics = new();
    public Dictionary<string, User> Sessions = new();
    public Dictionary<string, string> Captchas = new();
    public List<Notice> Notices = new();
    long nextPid = 80000000001;
    static readonly Random random = new();
    static readonly Regex token = new(@"(https?://[^\s()]+)|#\(([^()\s]+)\)|\(#([^()\s]+)\)|@([^\s@()#:：,，]+)");

    public static Store Load(string path)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true });
        long now = Now();
        for (int i = 0; i < store.Users.Count; i++)
        {
            var u = store.Users[i];
            u.Id = 100000001 + i;
            u.Portrait = Md5(u.Name).Substring(0, 16).ToLower();
            u.UnseenFans = u.Fans.Count;
        }
        for (int i = 0; i < store.Forums.Count; i++) store.Forums[i].Id = 1001 + i;
        for (int i = 0; i < store.Topics.Count; i++) store.Topics[i].Id = 10001 + i;
        for (int i = 0; i < store.Threads.Count; i++)
        {
            var t = store.Threads[i];
            t.Id = 7000000001 + i;
            t.Created = t.LastTime = now - t.HoursAgo * 3600L - 600 + i;
            foreach (var s in t.Posts)
            {
                var floor = store.NewPost(s.Author, s.Text, s.Images, t.LastTime += 10);
                floor.Floor = t.Floors.Count + 1;
                t.Floors.Add(floor);
                foreach (var r in s.Replies) floor.Subs.Add(store.NewPost(r.Author, r.Text, r.Images, t.LastTime += 10));
            }
            if (t.Good) store.FindUser(t.Author).UnseenGood++;
        }
        return store;
    }

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s)));

    public static string Date(long time) => DateTimeOffset.FromUnixTimeSeconds(time).ToLocalTime().ToString("yyyy-MM-dd HH:mm");

    public User FindUser(string name) => Users.FirstOrDefault(u => u.Name == name);

    public Forum FindForum(string name) => Forums.FirstOrDefault(f => f.Name == name);

    public Thread FindThread(string tid) => Threads.FirstOrDefault(t => t.Id.ToString() == tid && t.Deleted == "");

    public IEnumerable<Thread> Live => Threads.Where(t => t.Deleted == "");

    public int Members(Forum f) => Users.Count(u => u.Likes.Contains(f.Name));

    public int PostNum(string name) => Threads.Sum(t => t.Floors.Count(f => f.Author == name) + t.Floors.Sum(f => f.Subs.Count(s => s.Author == name)));

    public int Level(string name, string forum) => 1 + Math.Min(17, Threads.Where(t => t.Forum == forum).Sum(t => t.Floors.Count(f => f.Author == name)) / 2);

    /// <summary>The tbs of a session: 16 hex characters from its BDUSS, then 10 digits.</summary>
    public static string Tbs(string bduss) => Md5(bduss ?? "").Substring(0, 16).ToLower() + (Md5("t" + bduss).Aggregate(0L, (a, c) => (a * 7 + c) % 10000000000)).ToString("D10");

    public string Login(User u)
    {
        string bduss = Md5(Guid.NewGuid().ToString()) + Md5(u.Name).Substring(0, 8);
        Sessions[bduss] = u;
        return bduss;
    }

    public User Session(string bduss) => bduss != null && Sessions.TryGetValue(bduss, out var u) ? u : null;

    /// <summary>A new captcha; its answer is served as text at its picture's URL.</summary>
    public string NewCaptcha()
    {
        string md5 = Md5(Guid.NewGuid().ToString());
        Captchas[md5] = new string(Enumerable.Range(0, 4).Select(_ => "abcdefghjkmnpqrstuvwxyz23456789"[random.Next(31)]).ToArray());
        return md5;
    }

    public static string CaptchaUrl(string md5) => "http://c.tieba.baidu.com/cgi-bin/genimg?" + md5;

    /// <summary>True when the answer is right; a captcha is good for one try.</summary>
    public bool CheckCaptcha(string md5, string answer)
    {
        if (md5 == null || !Captchas.TryGetValue(md5, out var right)) return false;
        Captchas.Remove(md5);
        return string.Equals(right, answer, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Splits text into typed parts: 0 text, 1 link, 2 emoticon, 3 image, 4 @name, 5 video.</summary>
    public List<Part> Parse(string text, IEnumerable<string> images)
    {
        var parts = new List<Part>();
        int at = 0;
        foreach (Match m in token.Matches(text))
        {
            Part p = null;
            if (m.Groups[1].Success) p = new Part(Regex.IsMatch(m.Value, @"\.(mp4|swf)$", RegexOptions.IgnoreCase) ? 5 : 1, m.Value);
            else if (!m.Groups[4].Success) p = new Part(2, m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
            else if (FindUser(m.Groups[4].Value) != null) p = new Part(4, m.Value);
            if (p == null) continue;
            if (m.Index > at) parts.Add(new Part(0, text.Substring(at, m.Index - at)));
            parts.Add(p);
            at = m.Index + m.Length;
        }
        if (at < text.Length) parts.Add(new Part(0, text.Substring(at)));
        parts.AddRange(images.Select(i => new Part(3, i)));
        return parts;
    }

    Post NewPost(string author, string text, IEnumerable<string> images, long time) =>
        new Post { Id = nextPid++, Author = author, Parts = Parse(text, images), Time = time };

    /// <summary>
    /// Checks and stores a new thread (thread null), floor (floor null) or reply in a floor, as shared/JOBS.md's rules
    /// say. Returns 0 and the new post, or an error code, its message and, for 5 and 6, a new captcha's md5.
    /// </summary>
    public (int code, string msg, string captcha, Thread thread, Post post) Write(User u, string tbs, string bduss, Forum forum, Thread thread, Post floor, string title, string content, IEnumerable<string> images, string vcodeMd5, string vcode)
    {
        if (u == null) return (1, "用户未登录", null, null, null);
        if (u.Banned) return (340016, "账号被封禁", null, null, null);
        if (tbs != Tbs(bduss)) return (230007, "tbs校验失败", null, null, null);
        if (forum == null) return (340001, "贴吧不存在", null, null, null);
        if (thread != null && thread.Forum != forum.Name || thread == null && title == null) return (4, "贴子不存在或已被删除", null, null, null);
        if (forum.Captcha)
        {
            if (string.IsNullOrEmpty(vcodeMd5) || !Captchas.ContainsKey(vcodeMd5)) return (5, "需要验证码", NewCaptcha(), null, null);
            if (!CheckCaptcha(vcodeMd5, vcode)) return (6, "验证码错误", NewCaptcha(), null, null);
        }
        if (thread != null && u.Last == thread.Id + "\n" + content) return (220034, "你的操作过于频繁", null, null, null);
        long now = Math.Max(Now(), Threads.Max(t => t.LastTime) + 1);
        var post = NewPost(u.Name, content, images, now);
        if (thread == null)
        {
            thread = new Thread { Id = Threads.Max(t => t.Id) + 1, Forum = forum.Name, Title = title, Author = u.Name, Created = now };
            Threads.Add(thread);
        }
        string to = floor?.Author ?? thread.Author;
        if (floor != null) floor.Subs.Add(post);
        else
        {
            post.Floor = thread.Floors.Count + 1;
            thread.Floors.Add(post);
        }
        thread.LastTime = now;
        u.Last = thread.Id + "\n" + content;
        if (post.Floor != 1 && to != u.Name) Notices.Add(new Notice { Kind = "reply", To = to, From = u.Name, Thread = thread, Post = post, Text = post.Plain, Time = now });
        foreach (var at in post.Parts.Where(p => p.Type == 4).Select(p => p.Text.Substring(1)).Distinct().Where(n => n != u.Name))
            Notices.Add(new Notice { Kind = "at", To = at, From = u.Name, Thread = thread, Post = post, Text = post.Plain, Time = now });
        return (0, "", null, thread, post);
    }
}
