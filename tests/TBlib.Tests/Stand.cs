using TBlib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TBlib.Tests
{
    /// <summary>
    /// Logs in to the stand-in (stubs/TiebaServer) the way a client does; the users are those of its data file.
    /// </summary>
    public static class Stand
    {
        public static string Login(string un, string pw)
        {
            string[] ret = Tieba.Androidlogin(un, pw).Split("||");
            Assert.Equal("0", ret[0]);
            return ret[1];
        }
    }
}
