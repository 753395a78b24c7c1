using System;
using System.IO;
using System.Net;
using TBlib;
using Xunit;

namespace TBlib.Tests
{
    public class AccountTests
    {
        [Fact]
        public void WapLoginSetsBdussOnlyForTheRightPassword()
        {
            string bduss = Tieba.WAPlogin("tester", "pass123");
            Assert.StartsWith("BDUSS=", bduss);
            Assert.True(Tieba.TesBDUSS(bduss));
            // A wrong password gives an empty string rather than throwing, so callers test for ""
            // to detect failure.
            Assert.Equal("", Tieba.WAPlogin("tester", "wrong"));
            // The three-argument form must still give a BDUSS that GetName resolves back to the
            // same user.
            Assert.Equal("tester", Tieba.GetName(Tieba.WAPlogin("tester", "pass123", "localhost:80")));
        }

        [Fact]
        public void ClientLoginAsksForTheCaptchaAfterAWrongPassword()
        {
            // Client login answers with one string of "||"-separated fields: the code, a second
            // field (empty here) and the message.
            Assert.Equal("1||||用户名或密码错误", Tieba.Androidlogin("fan1", "wrong"));
            // The failed attempt just above makes the right password alone fail. The answer looks
            // like "5||md5||需要验证码": need[1] carries the captcha id, which is passed to the next
            // call.
            string[] need = Tieba.Androidlogin("fan1", "fan123").Split("||");
            Assert.Equal(new[] { "5", "需要验证码" }, new[] { need[0], need[2] });
            // A wrong answer gives code 6 and a new id in wrong[1]. The old one is spent, as in
            // Store.CheckCaptcha, which removes a captcha on its first check whether or not the
            // answer matches.
            string[] wrong = Tieba.Androidlogin("fan1", "fan123", "0000", need[1]).Split("||");
            Assert.Equal("6", wrong[0]);
            // Downloading the picture URL of the new captcha gives its answer, so the test can log
            // in without reading an image.
            string answer = new WebClient().DownloadString("http://c.tieba.baidu.com/cgi-bin/genimg?" + wrong[1]);
            string[] ok = Tieba.Androidlogin("fan1", "fan123", answer, wrong[1]).Split("||");
            Assert.Equal("0", ok[0]);
            Assert.Equal("登录成功!", ok[2]);
            Assert.Equal("fan1", Tieba.GetName(ok[1]));
        }

        [Fact]
        public void SessionAndAccountComeFromTheBduss()
        {
            string bduss = Stand.Login("小明", "xm2026");
            // A made-up BDUSS is in no session, so it must fail, just as Store.Session gives null
            // for an unknown key.
            Assert.False(Tieba.TesBDUSS("BDUSS=madeup;"));
            Assert.Equal("小明", Tieba.GetName(bduss));
            BDUMsg msg = Tieba.getBDUMSg(bduss);
            Assert.Equal("xiaoming@example.com", msg.Email);
            // The phone is expected masked in its middle four digits, not in full.
            Assert.Equal("139****0002", msg.Phone);
            // The portrait from the session's account details must equal the first entry of the
            // public user info.
            Assert.Equal(Tieba.getuserinfo("小明")[0], msg.User_Portrait);
        }

        [Fact]
        public void UserLookupCountsPostsAndRefusesUnknownNames()
        {
            Assert.Equal("100000002", Tieba.getUid("小明"));
            string[] info = Tieba.getuserinfo("fan2");
            Assert.Equal("吧龄：1.0年,发帖数：2", info[1]);
            // An unknown name gives null from getuserinfo, but getUid throws for the same name.
            Assert.Null(Tieba.getuserinfo("nobody"));
            Assert.ThrowsAny<Exception>(() => Tieba.getUid("nobody"));
        }

        [Fact]
        public void DetailReadsProfileAndFallsBackForUnknownNames()
        {
            BDDetail d = Tieba.GetBDDetail("", "tester");
            Assert.Equal(new[] { "男", "北京", "上海", "爱写代码的测试员", "3.5年", "23", "1", "3" }, new[] { d.Genter, d.PlaceOfBirth, d.PlaceOfNow, d.Profile, d.Age, d.PostNum, d.Concern, d.Fans });
            // The fallback values form a fixed set of placeholders. PostNum and Concern are left
            // out of this check.
            BDDetail none = Tieba.GetBDDetail("", "nobody");
            Assert.Equal(new[] { "无", "未知", "未知", "你什么都没有留下", "未知", "未知" }, new[] { none.Genter, none.PlaceOfBirth, none.PlaceOfNow, none.Profile, none.Age, none.Fans });
        }

        [Fact]
        public void ForumIdAndInfoNeedTheExactName()
        {
            // Forums are numbered 1001 plus their place in the data file, so 编程 is the second
            // forum.
            Assert.Equal("1002", Tieba.getFid("编程"));
            Assert.Equal(new[] { "http://imgsrc.baidu.com/forum/pic/item/csharp.jpg", "C#程序员的家" }, Tieba.gettbinfo("csharp"));
            // A name that only starts with a real forum's name gives null, so the lookup is exact,
            // not by prefix.
            Assert.Null(Tieba.gettbinfo("csharpx"));
            Assert.ThrowsAny<Exception>(() => Tieba.getFid("nosuchforum"));
        }
    }
}
