/*
 * Checks the personal pages of logged-in users: reply and @ notices with their unread counts, the
 * fan list and banning a fan, stored, good and deleted threads, and replacing the portrait.
 * Several facts read a count, then the list, then the count again, because reading a list is what
 * clears its own count. Each user logs in through Stand.Login, and its BDUSS and portrait go
 * together into every personal call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TBlib;
using Xunit;

namespace TBlib.Tests
{
    public class PersonalTests
    {
        [Fact]
        public void RepliesAndAtsAreListedCountedAndMarkedRead()
        {
            string reader = Stand.Login("reader", "read123");
            string p = Tieba.getBDUMSg(reader).User_Portrait;
            string xm = Stand.Login("小明", "xm2026");
            // In Store.Write, the floor's notice goes to the thread author (reader), and "@reader
            // " adds an at notice. The name stops at the space, and it becomes a mention only
            // because reader exists, which gives the counts (1, 1) below.
            Assert.True(Tieba.ClientPostAdd(xm, "csharp", "7000000008", "回复你了 @reader ", out _, out _, out _, out _, out string errcode));
            Assert.Equal("0", errcode);
            string res = "";
            BDMessages m = Tieba.getNewBDMessages(reader, p, ref res);
            Assert.Equal((1, 1), (m.Replyme, m.Atme));
            // A made-up BDUSS yields the default struct, so every count is zero rather than an
            // error.
            Assert.Equal(default(BDMessages), Tieba.getNewBDMessages("BDUSS=madeup;", p, ref res));

            BDreplyme r = Assert.Single(Tieba.getReplyme(reader, p));
            // The summary is the thread title, " >> " and the post's text. The default call leaves
            // user empty, while the form with 0 fills in the sender.
            Assert.Equal(("csharp", "reader的帖子 >> 回复你了 @reader ", ""), (r.TB, r.Summary, r.user));
            Assert.StartsWith("http://tieba.baidu.com/p/7000000008?pid=", r.PUrl);
            Assert.Equal("小明", Assert.Single(Tieba.getReplyme(reader, p, 0)).user);
            // Listing replies clears only the reply count, and the at count stays 1 until the at
            // list is read.
            m = Tieba.getNewBDMessages(reader, p, ref res);
            Assert.Equal((0, 1), (m.Replyme, m.Atme));

            // The form with 1 joins title and text with "||" instead of " >> ". Both forms are
            // read before the count is checked, which is then 0.
            Assert.Equal("reader的帖子||回复你了 @reader ", Assert.Single(Tieba.getAtme(reader, p, 1)).Summary);
            Assert.Equal("reader的帖子 >> 回复你了 @reader ", Assert.Single(Tieba.getAtme(reader, p)).Summary);
            Assert.Equal(0, Tieba.getNewBDMessages(reader, p, ref res).Atme);
            // 小明 wrote the reply himself. Store.Write sends no notice to the writer, so his reply
            // list stays empty.
            Assert.Empty(Tieba.getReplyme(xm, p));
        }

        [Fact]
        public void BannedFansLeaveTheList()
        {
            string reader = Stand.Login("reader", "read123");
            string p = Tieba.getBDUMSg(reader).User_Portrait;
            string res = "";
            Assert.Equal(2, Tieba.getNewBDMessages(reader, p, ref res).NewFans);
            List<string> fans = Tieba.getFans(reader, p);
            // Each entry is "name ||portrait||uid", here poster (100000006) first, then fan2
            // (100000005).
            Assert.Equal(new[] { "poster ||" + Tieba.getuserinfo("poster")[0] + "||100000006", "fan2 ||" + Tieba.getuserinfo("fan2")[0] + "||100000005" }, fans);
            Assert.Equal(0, Tieba.getNewBDMessages(reader, p, ref res).NewFans);
            // BanFans takes the fan's uid, not the name. Afterwards only the first entry, poster,
            // remains.
            Tieba.BanFans(reader, "100000005");
            Assert.Equal(new[] { fans[0] }, Tieba.getFans(reader, p));
        }

        [Fact]
        public void StoredGoodAndDeletedThreadsOfTheUser()
        {
            string tester = Stand.Login("tester", "pass123");
            string p = Tieba.getBDUMSg(tester).User_Portrait;
            // Each stored thread's title comes as "thread title >> forum", and its URL ends in the
            // thread id.
            Assert.Equal(new[] { "三十五层楼的长帖 >> csharp|小明|http://tieba.baidu.com/p/7000000002", "编程入门指南 >> 编程|tester|http://tieba.baidu.com/p/7000000006" },
                Tieba.getStoreThread(tester, p).Select(s => s.Title + "|" + s.author + "|" + s.PUrl));
            string res = "";
            // Loading adds one unseen good thread to the author of each good thread, so tester,
            // who wrote two, starts at 2.
            Assert.Equal(2, Tieba.getNewBDMessages(tester, p, ref res).NewGood);
            List<string[]> good = Tieba.getGThd(tester, p);
            Assert.Equal(new[] { "欢迎来到csharp吧", "编程入门指南" }, good.Select(g => g[0]));
            // Each good-thread entry begins with the title, the first floor's text and the forum.
            Assert.Equal(new[] { "编程入门指南", "从零开始学编程", "编程" }, good[1].Take(3));
            Assert.Equal(0, Tieba.getNewBDMessages(tester, p, ref res).NewGood);
            // Deleted threads are read by kind: bawu, louzhu or system. Each entry gives the
            // forum, the title, the reason text and a number.
            Assert.Equal(new[] { "csharp", "被吧务删除的帖子", "违规内容一", "1" }, Assert.Single(Tieba.getDelThd(tester, "bawu")));
            Assert.Equal("被楼主删除的帖子", Assert.Single(Tieba.getDelThd(tester, "louzhu"))[1]);
            Assert.Equal(new[] { "编程", "被系统删除的帖子", "广告内容", "13" }, Assert.Single(Tieba.getDelThd(tester, "system")));
            Assert.Equal(20, Tieba.getDelThd(Stand.Login("banned", "ban123"), "bawu").Count);
        }

        [Fact]
        public void UploadedPortraitReplacesTheOldOne()
        {
            string bduss = Stand.Login("fan2", "fan223");
            string old = Tieba.getBDUMSg(bduss).User_Portrait;
            string path = Path.GetTempFileName();
            // These bytes start with the JPEG start marker FF D8 and end with the end marker FF
            // D9, enough to pass as a tiny JPEG file.
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
            // The upload takes the file path, the BDUSS and the current portrait. The public user
            // info must show the new portrait afterwards.
            Tieba.UpdataImg(path, bduss, old);
            string now = Tieba.getBDUMSg(bduss).User_Portrait;
            Assert.NotEqual(old, now);
            Assert.Equal(now, Tieba.getuserinfo("fan2")[0]);
            File.Delete(path);
        }
    }
}
