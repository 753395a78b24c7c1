/*
 * Checks the reading calls against the server's fixed threads. It covers a forum's thread list, a
 * thread's floors by page, only the starter's floors or in reverse order, how each kind of content
 * renders to HTML, a floor's reply list, the feed, search and hot topics. Thread 7000000003 is
 * expected to stay hidden from every list and lookup. Floors wraps tidlist so a fact gets
 * floor:author pairs and the page's content, max page and title from one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TBlib;
using Xunit;

namespace TBlib.Tests
{
    public class ReadingTests
    {
        [Fact]
        public void ThreadListShowsCountsMarksAndTheCallersState()
        {
            string bduss = Stand.Login("tester", "pass123");
            // threadlist returns everything through ref strings and arrays, so each must be set
            // before the call.
            string likenum = "", threadnum = "", info = "", is_sign = "", is_like = "", maxpage = "", head = "";
            string[] title = null, tid = null, author = null, content = null, times = null;
            // tester likes csharp, so is_like is "1", and every thread fits on one page.
            Assert.True(Tieba.threadlist(bduss, "csharp", "1", ref likenum, ref threadnum, ref info, ref is_sign, ref is_like, ref title, ref tid, ref author, ref content, ref times, ref maxpage, ref head));
            Assert.Equal(new[] { "C#程序员的家", "1", "1", "http://imgsrc.baidu.com/forum/pic/item/csharp.jpg" }, new[] { info, is_like, maxpage, head });
            Assert.Equal(int.Parse(threadnum), tid.Length);
            // Times must be newest first. Sorting by long.Parse compares them as numbers, not as
            // text.
            Assert.Equal(times.OrderByDescending(long.Parse), times);
            int welcome = Array.IndexOf(tid, "7000000001");
            // Good and top threads get their marks put in front of the title in this order.
            Assert.Equal("[is_good][is_top]欢迎来到csharp吧", title[welcome]);
            Assert.Contains("src='http://imgsrc.baidu.com/forum/pic/item/welcome.jpg'", content[welcome]);
            Assert.DoesNotContain("7000000003", tid);

            // On failure the code and the message come back in title, 340001 being the same code
            // Store.Write gives for a missing forum.
            Assert.False(Tieba.threadlist("", "nosuchforum", "1", ref likenum, ref threadnum, ref info, ref is_sign, ref is_like, ref title, ref tid, ref author, ref content, ref times, ref maxpage, ref head));
            Assert.Equal(new[] { "340001", "贴吧不存在" }, title);
        }

        /// <summary>
        /// Wraps tidlist with the caller's page, starter-only and reversed flags, and returns each
        /// floor as "floor:author".
        /// </summary>
        static string[] Floors(string tid, string page, bool is_lz, bool is_reserved, out string[] content, out string maxpage, out string titlename)
        {
            string tbs = "", mp = "", tn = "";
            string[] c = null, author = null, pid = null, leave = null, time = null, head = null, floor = null;
            Assert.True(Tieba.tidlist("", tid, page, ref mp, ref tbs, ref tn, ref c, ref author, ref pid, ref leave, ref time, ref head, is_lz, ref floor, "", is_reserved));
            content = c;
            maxpage = mp;
            titlename = tn;
            return floor.Zip(author, (f, a) => f + ":" + a).ToArray();
        }

        [Fact]
        public void TidListPagesFloorsAndTheirVariants()
        {
            string[] page1 = Floors("7000000002", "1", false, false, out _, out string maxpage, out string titlename);
            // The thread has 35 floors and a page holds 30, so there are 2 pages: page 1 holds
            // floors 1 to 30, and page 2 the last five.
            Assert.Equal(("2", "三十五层楼的长帖", 30, "1:小明"), (maxpage, titlename, page1.Length, page1[0]));
            Assert.Equal(new[] { "31:小明", "32:tester", "33:小明", "34:tester", "35:小明" }, Floors("7000000002", "2", false, false, out _, out _, out _));
            string[] lz = Floors("7000000002", "1", true, false, out _, out _, out _);
            // 小明 wrote the odd floors 1, 3, …, 35, which makes 18, all of them fitting on one
            // page.
            Assert.Equal(18, lz.Length);
            Assert.All(lz, f => Assert.EndsWith(":小明", f));
            // The reversed order starts from the last floor, 35.
            Assert.Equal("35:小明", Floors("7000000002", "1", false, true, out _, out _, out _)[0]);

            string tiebaname = "";
            // threadinfo fills in the thread's forum name and fails for the hidden thread.
            Assert.True(Tieba.threadinfo("", "7000000002", ref tiebaname));
            Assert.Equal("csharp", tiebaname);
            Assert.False(Tieba.threadinfo("", "7000000003", ref tiebaname));
        }

        [Fact]
        public void TidListRendersEachContentType()
        {
            Floors("7000000001", "1", false, false, out string[] content, out _, out _);
            // content[0] is floor 1. An emoticon part renders as an img tag with the client
            // emoticon picture.
            Assert.Contains("大家好 <img src='http://static.tieba.baidu.com/tb/editor/images/client/image_emoticon2.png'/>", content[0]);
            // A link to another thread becomes a web_thread_enter2 call on its id. The quotes
            // around the id are escaped in the content.
            Assert.Contains(@"web_thread_enter2(\\""7000000002\\"")", content[0]);
            Assert.Contains("title='http://example.com/doc'", content[0]);
            // A link ending in .mp4 or .swf is a video in Store.Parse and renders with an "open
            // video" text.
            Assert.Contains("打开视频", content[0]);
            // @小明 becomes a link only because 小明 is a known user. An unknown name stays plain
            // text.
            Assert.Contains(">@小明</a>", content[0]);
            Assert.Contains("class='img_t' src='http://imgsrc.baidu.com/forum/pic/item/welcome.jpg'", content[0]);
            Assert.Contains("image_emoticon3.png", content[1]);
            // Floor 2 has four replies: the first two are shown, and the last two are only counted
            // in the prompt to load more.
            Assert.Contains("-还有[2]楼没有加载，点击加载-", content[1]);
            Assert.Contains("谢谢", content[1]);
            Assert.DoesNotContain("第四条回复", content[1]);
        }

        [Fact]
        public void FloorListSkipsTheTwoRepliesAlreadyShown()
        {
            string tbs = "", maxpage = "", tn = "";
            string[] content = null, author = null, pid = null, leave = null, time = null, head = null, floor = null, ppid = null;
            Tieba.tidlist("", "7000000001", "1", ref maxpage, ref tbs, ref tn, ref content, ref author, ref pid, ref leave, ref time, ref head, false, ref floor, "", false);
            // pid[1] is floor 2's id. With false, floorlist skips the two replies tidlist already
            // showed, leaving 小明 and fan2, while true gives all four.
            Assert.True(Tieba.floorlist("", "7000000001", pid[1], "1", ref maxpage, ref content, ref author, ref leave, ref time, ref head, ref ppid, false));
            Assert.Equal(new[] { "小明", "fan2" }, author);
            // The third reply renders as an answer to fan1.
            Assert.Contains("回复 ：fan1</span>", content[0]);
            Assert.True(Tieba.floorlist("", "7000000001", pid[1], "1", ref maxpage, ref content, ref author, ref leave, ref time, ref head, ref ppid, true));
            Assert.Equal(new[] { "tester", "fan1", "小明", "fan2" }, author);
            Assert.True(Tieba.getfloorpage("", "7000000001", pid[1], out maxpage));
            Assert.Equal("1", maxpage);
            // A value that is not a floor's pid gives false.
            Assert.False(Tieba.getfloorpage("", "7000000001", "1", out _));
        }

        [Fact]
        public void HasThreadIsFalseForMissingAndDeletedThreads()
        {
            Assert.True(Tieba.hasthread("7000000001"));
            Assert.False(Tieba.hasthread("7000000003"));
            Assert.False(Tieba.hasthread("7999999999"));
        }

        [Fact]
        public void FeedListsTheLikedForumsThreadsWithAuthorPortraits()
        {
            List<BDFeed> feed = Tieba.GetBDFeed(Stand.Login("tester", "pass123"));
            Assert.DoesNotContain(feed, f => f.TBName == "验证码测试");
            BDFeed guide = feed.Single(f => f.PostUrl == "7000000006");
            Assert.Equal(new[] { "编程", "编程入门指南", "tester", "1", "从零开始学编程", "http://imgsrc.baidu.com/forum/pic/item/guide.jpg" },
                new[] { guide.TBName, guide.Title, guide.PostAuthor, guide.PostSign, guide.Content, guide.ImageUrl });
            // authorhead is the portrait URL prefix followed by the author's portrait.
            Assert.Equal("http://tb.himg.baidu.com/sys/portrait/item/" + Tieba.getuserinfo("tester")[0], guide.authorhead);
        }

        [Fact]
        public void SearchPagesTheHitsAndReportsNone()
        {
            string[] result = null;
            string maxpage = "";
            Assert.True(Tieba.getSearchResult("楼层内容", "1", ref result, ref maxpage));
            // Each hit takes six fields, so 60 entries make 10 hits a page. Four pages with 30
            // entries on the last one give 35 hits, one for each floor of the long thread.
            Assert.Equal(("4", 60), (maxpage, result.Length));
            Assert.Equal(new[] { "回复：三十五层楼的长帖", "第35楼 楼层内容", "csharp", "小明" }, result.Take(4));
            // Fields run title, text, forum, author, one more, then the thread id.
            Assert.Equal("7000000002", result[5]);
            Assert.True(Tieba.getSearchResult("楼层内容", "4", ref result, ref maxpage));
            Assert.Equal(30, result.Length);
            Assert.True(Tieba.getSearchResult("没有这个词", "1", ref result, ref maxpage));
            // No hit still gives true: one six-field record with "err" in the second slot and a
            // max page of 1.
            Assert.Equal(new[] { null, "err", null, null, null, null }, result);
            Assert.Equal("1", maxpage);
        }

        [Fact]
        public void HotTopicsCountDiscussionsAndListTheirThreads()
        {
            List<HotMsg> hot = Tieba.GetHotMsg();
            Assert.Equal(20, hot.Count);
            // Topic ids run from 10001 in data-file order, so the first hot entry is the first
            // topic.
            Assert.Equal(new[] { "10001", "程序员的日常", "科技", "11" }, new[] { hot[0].mul_id, hot[0].mul_name, hot[0].topic_tag, hot[0].real_discuss_num });
            Assert.Equal("1", hot[1].real_discuss_num);

            Assert.True(Tieba.getHotTopic("程序员的日常", "10001", "1", out string[] tid, out _, out string[] content, out string[] replynum, out string[] tbname, out string[] author, out _, out _, out int errcode));
            Assert.Equal(new[] { "7000000007", "7000000006", "7000000001" }, tid);
            Assert.Equal(new[] { "编程", "编程", "csharp" }, tbname);
            // Each thread's reply count is checked separately from the topic's discussion count.
            Assert.Equal(new[] { "1", "1", "6" }, replynum);
            Assert.Contains("guide.jpg", content[1]);
            // Page 2 is past the last page, so the call fails with errcode 1.
            Assert.False(Tieba.getHotTopic("程序员的日常", "10001", "2", out tid, out _, out _, out _, out _, out _, out _, out _, out errcode));
            Assert.Equal(1, errcode);

            // The good list of a topic drops its threads that are not good, here 7000000007, and
            // repeats the topic's discussion number.
            Assert.True(Tieba.getHotTopicGood("程序员的日常", "10001", out string num, out tid, out string[] title, out content, out _, out _, out author, out _, out errcode));
            Assert.Equal("11", num);
            Assert.Equal(new[] { "7000000006", "7000000001" }, tid);
            Assert.Equal(new[] { "编程入门指南", "欢迎来到csharp吧" }, title);
            Assert.Equal(new[] { "tester", "tester" }, author);
            Assert.StartsWith("从零开始学编程<br/><img onclick=", content[0]);
            // Pictures here use the abpic path instead of the pic path that the feed shows.
            Assert.Contains("src='http://imgsrc.baidu.com/forum/abpic/item/guide.jpg'", content[0]);
        }
    }
}
