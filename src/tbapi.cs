using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Drawing.Imaging;
using System.Web;
namespace TBlib
{
    /// <summary>
    /// 探测命令返回信息
    /// </summary>
    public struct BDreplyme
    {
        public string TB;
        public string user;
        public string Time;
        public string Summary;
        public string PUrl;

    }
    public struct BDStoreThread
    {
        public string Title;
        public string author;
        public string time;
        public string PUrl;
    }
    public struct BDUMsg
    {
        public string Email;
        public string Phone;
        public string User_Portrait;
        public BDDetail User_Detail;

    }
    public struct BDDetail
    {
        public string Age;
        public string PostNum;
        public string TBNum;
        public string Genter;
        public string PlaceOfBirth;
        public string PlaceOfNow;
        public string Profile;
        public string Concern;
        public string Fans;
    }
    public struct BDFeed
    {
        public string PostUrl;
        public string TBName;
        public string Title;
        public string PostAuthor;
        public string PostTime;
        public string PostSign;
        public string Content;
        public string ImageUrl;
        public string authorhead;
    }
    public struct BDMessages
    {
        public int Atme;
        public int NewFans;
        public int NewFriends;
        public int NewGood;
        public int RaBiShi;
        public int Replyme;
    }
}
