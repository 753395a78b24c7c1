/*
 * Runs the writing calls end to end: liking, signing, posting threads, replies and floor replies
 * through the client, old-client and wap APIs. Each test logs in with Stand.Login, writes, and
 * reads the result back through the listing helpers below. Forums, likes and sign states are
 * shared between tests, so Stand.cs turns off parallel test runs. Thread titles get a random
 * suffix so that this run's threads can be told apart.
 */
using System;
using System.Linq;
using System.Net;
using TBlib;
using Xunit;

namespace TBlib.Tests
{
    public class WritingTests
    {
        /// <summary>
        /// Appends the first 8 hex digits of a new Guid, e.g. 主题 becomes 主题3f9a0c1d, so an earlier
        /// run's title is not taken for this one.
        /// </summary>
        static string Unique(string s) => s + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Reads page 1 of a forum, asserting the call succeeds, and pairs each id with its title
        /// as "tid:title". Callers split on ':' to get either part back. Only the like count, sign
        /// flag and like flag are passed out.
        /// </summary>
        static string[] ThreadList(string bduss, string forum, out string likenum, out string is_sign, out string is_like)
        {
            string threadnum = "", info = "", maxpage = "", head = "";
            string[] title = null, tid = null, author = null, content = null, times = null;
            likenum = is_sign = is_like = "";
            Assert.True(Tieba.threadlist(bduss, forum, "1", ref likenum, ref threadnum, ref info, ref is_sign, ref is_like, ref title, ref tid, ref author, ref content, ref times, ref maxpage, ref head));
            return tid.Zip(title, (t, x) => t + ":" + x).ToArray();
        }

        /// <summary>
        /// Reads page 1 of a thread with an empty cookie and returns the floor contents, with their
        /// post ids in pid. Index 0 is the opening post.
        /// </summary>
        static string[] Floors(string tid, out string[] pid)
        {
            string tbs = "", maxpage = "", tn = "";
            string[] content = null, author = null, leave = null, time = null, head = null, floor = null;
            pid = null;
            Assert.True(Tieba.tidlist("", tid, "1", ref maxpage, ref tbs, ref tn, ref content, ref author, ref pid, ref leave, ref time, ref head, false, ref floor, "", false));
            return content;
        }

        /// <summary>
        /// Reads page 1 of the replies under one floor, found by thread id and post id, also
        /// without a cookie.
        /// </summary>
        static string[] FloorReplies(string tid, string pid)
        {
            string maxpage = "";
            string[] content = null, author = null, leave = null, time = null, head = null, ppid = null;
            Assert.True(Tieba.floorlist("", tid, pid, "1", ref maxpage, ref content, ref author, ref leave, ref time, ref head, ref ppid, true));
            return content;
        }

        /// <summary>
        /// The body fetched from the captcha URL is used directly as the answer.
        /// </summary>
        static string Answer(string vcodeurl) => new WebClient().DownloadString(vcodeurl);

        [Fact]
        public void LikeAndUnLikeChangeTheLikedForums()
        {
            string bduss = Stand.Login("poster", "post123");
            // The count read before liking is kept, so the check after Like is relative (7 before
            // must read 8 after) and UnLike must restore the same string.
            ThreadList(bduss, "编程", out string before, out _, out string is_like);
            Assert.Equal("0", is_like);
            Assert.True(Tieba.Like(bduss, "编程", "poster"));
            ThreadList(bduss, "编程", out string likenum, out _, out is_like);
            Assert.Equal(("1", int.Parse(before) + 1), (is_like, int.Parse(likenum)));
            string[] names = null;
            Assert.True(Tieba.gettbname(bduss, "1", ref names));
            Assert.Equal(new[] { "csharp", "编程" }, names);
            Assert.True(Tieba.UnLike(bduss, "编程", "poster"));
            ThreadList(bduss, "编程", out likenum, out _, out is_like);
            Assert.Equal(("0", before), (is_like, likenum));
            // An unknown cookie makes Like return false rather than throw.
            Assert.False(Tieba.Like("BDUSS=madeup;", "编程", "poster"));
        }

        [Fact]
        public void LikedForumPagesHoldTwentyEach()
        {
            string bduss = Stand.Login("tester", "pass123");
            // The tester account likes 22 forums: page 1 holds 20 and page 2 the other 2, giving 2
            // pages. Poster's two forums fit on one page.
            Assert.Equal(2, Tieba.GetPageNum(bduss));
            Assert.Equal(20, Tieba.GetTBNum(bduss, 1));
            Assert.Equal(2, Tieba.GetTBNum(bduss, 2));
            string[] names = null;
            Assert.True(Tieba.gettbname(bduss, "2", ref names));
            Assert.Equal(new[] { "forum19", "forum20" }, names);
            Assert.Equal(1, Tieba.GetPageNum(Stand.Login("poster", "post123")));
        }

        [Fact]
        public void SignSucceedsOnceADayAndFailsWithoutAUser()
        {
            string bduss = Stand.Login("reader", "read123");
            // Sign returns 0 for both the first sign and a repeat, so the two cases differ only in
            // the message. Afterwards the thread list reports is_sign as "1".
            Assert.Equal(0, Tieba.Sign(bduss, "csharp", out string msg));
            Assert.Equal("签到成功", msg);
            Assert.Equal(0, Tieba.Sign(bduss, "csharp", out msg));
            Assert.Equal("亲，你之前已经签过了", msg);
            ThreadList(bduss, "csharp", out _, out string is_sign, out _);
            Assert.Equal("1", is_sign);
            // An unknown forum and an unknown cookie both give 1.
            Assert.Equal(1, Tieba.Sign(bduss, "nosuchforum", out msg));
            Assert.Equal(1, Tieba.Sign("BDUSS=madeup;", "csharp", out msg));
            Assert.Equal("用户未登录", msg);
        }

        [Fact]
        public void ThreadsPostedThroughEachApiAreReadBack()
        {
            string bduss = Stand.Login("poster", "post123");
            // One base title with three suffixes lets the test check that the three APIs' threads
            // come back newest first: 丙, 乙, 甲.
            string word = Unique("主题");
            Assert.True(Tieba.ClientPostOld(bduss, "csharp", word + "甲", "正文甲 @小明", "2", out string msg, out _, out _, out string errcode));
            Assert.Equal(("0", "发帖成功"), (errcode, msg));
            Assert.True(Tieba.ClientPostThread(bduss, "csharp", word + "乙", "正文乙 #(image_emoticon5)", out _, out _, out _, out _, out errcode));
            Assert.Equal("0", errcode);
            // The wap API's #(image_emoticon6) code and its tbboxpic block both come back as img
            // tags in floor 0, which is checked below.
            Assert.True(Tieba.PostThread(bduss, "csharp", word + "丙", "正文丙 #(image_emoticon6)【tbboxpic:http://imgsrc.baidu.com/forum/pic/item/wap.jpg,560,420】", out int no, out string errmsg, out _, out _));
            Assert.Equal((0, "成功"), (no, errmsg));

            string[] list = ThreadList(bduss, "csharp", out _, out _, out _);
            Assert.Equal(new[] { word + "丙", word + "乙", word + "甲" }, list.Take(3).Select(t => t.Split(':')[1]));
            string[] wap = Floors(list[0].Split(':')[0], out _);
            Assert.Contains("正文丙 <img src='http://static.tieba.baidu.com/tb/editor/images/client/image_emoticon6.png'/>", wap[0]);
            Assert.Contains("src='http://imgsrc.baidu.com/forum/pic/item/wap.jpg'", wap[0]);
            Assert.Contains("image_emoticon5.png", Floors(list[1].Split(':')[0], out _)[0]);
            // The first thread is found in the feed by title and content. A search for the second
            // thread's body returns its title first.
            Assert.Contains(Tieba.GetBDFeed(bduss), f => f.Title == word + "甲" && f.Content == "正文甲 @小明");
            string[] result = null;
            string maxpage = "";
            Assert.True(Tieba.getSearchResult("正文乙", "1", ref result, ref maxpage));
            Assert.Equal(word + "乙", result[0]);
        }

        [Fact]
        public void RepliesAndFloorRepliesThroughEachApiAreReadBack()
        {
            string bduss = Stand.Login("poster", "post123");
            Assert.True(Tieba.ClientPostThread(bduss, "csharp", Unique("回复用"), "楼主", out _, out _, out _, out _, out _));
            // The first entry of the list is taken as the thread just created, which relies on
            // newest-first order.
            string tid = ThreadList(bduss, "csharp", out _, out _, out _)[0].Split(':')[0];

            Assert.True(Tieba.ClientAddOld(bduss, "csharp", "老接口回复", tid, "2", out string msg, out _, true, "", out _, out string errcode));
            Assert.Equal(("0", "回复成功"), (errcode, msg));
            Assert.True(Tieba.ClientPostAdd(bduss, "csharp", tid, "新接口回复", out _, out _, out _, out _, out errcode));
            Assert.Equal("0", errcode);
            Assert.True(Tieba.PostAdd(bduss, "csharp", tid, "wap回复", out int no, out _, out _, out _));
            Assert.Equal(0, no);
            // Floor 0 is the opening post, so the three replies land at indexes 1 to 3 in posting
            // order.
            string[] floors = Floors(tid, out string[] pid);
            Assert.Equal(4, floors.Length);
            Assert.StartsWith("老接口回复", floors[1]);
            Assert.StartsWith("新接口回复", floors[2]);
            Assert.StartsWith("wap回复", floors[3]);

            // Passing pid[1] where the earlier call passed "" makes the old API reply inside floor
            // 1 instead of the thread.
            Assert.True(Tieba.ClientAddOld(bduss, "csharp", "老接口楼中楼", tid, "2", out _, out _, true, pid[1], out _, out errcode));
            Assert.Equal("0", errcode);
            Assert.True(Tieba.ClientPostFloor(bduss, "csharp", tid, pid[1], "新接口楼中楼", out _, out _, out _, out _, out errcode));
            Assert.Equal("0", errcode);
            Assert.True(Tieba.PostFloor(bduss, "csharp", tid, pid[1], "", "2", "wap楼中楼", out no, out _, out _, out _));
            Assert.Equal(0, no);
            Assert.Equal(new[] { "老接口楼中楼", "新接口楼中楼", "wap楼中楼" }, FloorReplies(tid, pid[1]));
        }

        [Fact]
        public void PostingRefusesUnknownUsersBannedUsersAndRepeats()
        {
            // ClientPostAdd and PostAdd return true even when refused. The refusal shows only in
            // errcode, errmsg or no.
            Assert.True(Tieba.ClientPostAdd("BDUSS=madeup;", "csharp", "7000000008", "你好", out _, out _, out _, out string errmsg, out string errcode));
            Assert.Equal(("1", "用户未登录"), (errcode, errmsg));
            Assert.True(Tieba.PostAdd("BDUSS=madeup;", "csharp", "7000000008", "你好", out int no, out _, out _, out _));
            Assert.Equal(1, no);

            string banned = Stand.Login("banned", "ban123");
            Assert.True(Tieba.ClientPostAdd(banned, "csharp", "7000000008", "你好", out _, out _, out _, out _, out errcode));
            Assert.Equal("340016", errcode);
            // This overload takes two more string arguments. Its return value is ignored and only
            // the message is checked.
            Tieba.ClientAddOld(banned, "csharp", "你好", "7000000008", "2", out string msg, out _, true, "", "", "", out _, out _);
            Assert.Equal("账号被封禁", msg);

            string bduss = Stand.Login("poster", "post123");
            Assert.True(Tieba.ClientPostThread(bduss, "csharp", Unique("重复"), "楼主", out _, out _, out _, out _, out _));
            string tid = ThreadList(bduss, "csharp", out _, out _, out _)[0].Split(':')[0];
            Assert.True(Tieba.ClientAddOld(bduss, "csharp", "同样的话", tid, "2", out _, out _, true, "", "", "", out _, out errcode));
            // The same text sent twice in a row is refused: the second call returns false with
            // errcode 220034.
            Assert.False(Tieba.ClientAddOld(bduss, "csharp", "同样的话", tid, "2", out msg, out _, true, "", "", "", out _, out errcode));
            Assert.Equal(("220034", "你的操作过于频繁"), (errcode, msg));
        }

        [Fact]
        public void CaptchaForumsNeedTheAnswerReadAtItsUrl()
        {
            string bduss = Stand.Login("poster", "post123");
            // The first try returns errcode 5 with a captcha url and md5. The wrong answer 0000
            // gives errcode 6 and a fresh url and md5, which must be carried into the next try.
            Assert.True(Tieba.ClientPostThread(bduss, "验证码测试", "客户端", "内容", out _, out string url, out string md5, out string errmsg, out string errcode));
            Assert.Equal(("5", "需要验证码"), (errcode, errmsg));
            Assert.True(Tieba.ClientPostThread(bduss, "验证码测试", "客户端", "内容", "0000", md5, out _, out url, out md5, out _, out errcode));
            Assert.Equal("6", errcode);
            Assert.True(Tieba.ClientPostThread(bduss, "验证码测试", "客户端", "内容", Answer(url), md5, out _, out _, out _, out _, out errcode));
            Assert.Equal("0", errcode);

            // The old API returns false when a captcha is needed, and its out parameters put md5
            // before url.
            Assert.False(Tieba.ClientPostOld(bduss, "验证码测试", "老接口", "内容", "2", out string msg, out md5, out url, out errcode));
            Assert.Equal("需要验证码", msg);
            Assert.True(Tieba.ClientPostOld(bduss, "验证码测试", "老接口", "内容", "2", out msg, Answer(url), md5, out _, out _, out errcode));
            Assert.Equal("0", errcode);

            // The wap API signals a captcha with no 10101 and type 1 and returns only an md5, so
            // the image URL is built from it. A wrong answer gives 402.
            Assert.True(Tieba.PostThread(bduss, "验证码测试", "wap", "内容", out int no, out _, out int type, out md5));
            Assert.Equal((10101, 1), (no, type));
            Assert.True(Tieba.PostThread(bduss, "验证码测试", "wap", "内容", "0000", md5, out no, out _, out _, out md5));
            Assert.Equal(402, no);
            Assert.True(Tieba.PostThread(bduss, "验证码测试", "wap", "内容", Answer("http://c.tieba.baidu.com/cgi-bin/genimg?" + md5), md5, out no, out _, out _, out _));
            Assert.Equal(0, no);
        }
    }
}
