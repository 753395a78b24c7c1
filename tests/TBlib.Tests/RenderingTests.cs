/*
 * Tests the Tieba helpers that format text and times, with no login or network: emoticon names are
 * turned into image URLs by their prefix, time spans become phrases like "3天前", millisecond
 * timestamps become local times, and markup tags are stripped.
 */
using System;
using TBlib;
using Xunit;

namespace TBlib.Tests
{
    public class RenderingTests
    {
        [Fact]
        public void EmoticonNamesMapToTheirGroups()
        {
            // The number after image_emoticon picks the folder. 25 stays in the client set, while
            // 100 goes to the face set under a different file name, i_f01.
            Assert.Equal("http://static.tieba.baidu.com/tb/editor/images/client/image_emoticon25.png", Tieba.getemoturl("image_emoticon25"));
            Assert.Equal("http://tb2.bdstatic.com/tb/editor/images/face/i_f01.png", Tieba.getemoturl("image_emoticon100"));
            Assert.Equal("http://tb2.bdstatic.com/tb/editor/images/luoluobu/llb_001.gif", Tieba.getemoturl("llb_001"));
            Assert.Equal("http://tb2.bdstatic.com/tb/editor/images/baodong_d/bd_01.gif", Tieba.getemoturl("bd_01"));
            Assert.Equal("http://tb2.bdstatic.com/tb/editor/images/baodong/b_01.gif", Tieba.getemoturl("b_01"));
            Assert.Equal("http://tb2.bdstatic.com/tb/editor/images/qpx_n/b01.gif", Tieba.getemoturl("b01"));
            Assert.Equal("http://tb2.bdstatic.com/tb/editor/images/tsj/t01.gif", Tieba.getemoturl("t01"));
            // A name that matches none of the prefixes gives an empty string, not null.
            Assert.Equal("", Tieba.getemoturl("zz"));
        }

        [Fact]
        public void DatesFromNowFallIntoTheirRanges()
        {
            // Every case is offset from one captured instant. The half units show that counts are
            // truncated: 5.5 hours reads as 5小时前.
            DateTime now = DateTime.Now;
            // At 90 days the phrase gives way to the short date in the current culture, while 40
            // days still reads as one month.
            Assert.Equal(now.AddDays(-90).ToShortDateString(), Tieba.DateStringFromNow(now.AddDays(-90)));
            Assert.Equal("1个月前", Tieba.DateStringFromNow(now.AddDays(-40)));
            Assert.Equal("2周前", Tieba.DateStringFromNow(now.AddDays(-20)));
            Assert.Equal("1周前", Tieba.DateStringFromNow(now.AddDays(-10)));
            Assert.Equal("3天前", Tieba.DateStringFromNow(now.AddDays(-3.5)));
            Assert.Equal("5小时前", Tieba.DateStringFromNow(now.AddHours(-5.5)));
            Assert.Equal("30分钟前", Tieba.DateStringFromNow(now.AddMinutes(-30.5)));
            Assert.Equal("10秒前", Tieba.DateStringFromNow(now.AddSeconds(-10.5)));
            // A time five minutes ahead still reads as one second ago.
            Assert.Equal("1秒前", Tieba.DateStringFromNow(now.AddMinutes(5)));
        }

        [Fact]
        public void MillisecondTimestampsBecomeLocalTimes()
        {
            // The epoch is built in UTC and then converted, so these checks hold in any time zone.
            // 86400005 ms is one day plus 5 ms.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal(epoch, Tieba.ConvertIntDateTime(0));
            Assert.Equal(epoch.AddDays(1).AddMilliseconds(5), Tieba.ConvertIntDateTime(86400005));
        }

        [Fact]
        public void DeletetagKeepsTheTopicTagsText()
        {
            Assert.Equal("#话题#标题", Tieba.deletetag("<span class=\"topic-tag\" data-id=\"1\">#话题#</span>标题"));
        }
    }
}
