namespace TBlib.Properties
{
    using System.Resources;

    /// <summary>
    /// 强类型资源类：Resources.resx
    /// </summary>
    internal class Resources
    {
        private static readonly ResourceManager resourceMan = new ResourceManager("TBlib.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// 上传头像的multipart正文头
        /// </summary>
        internal static string String1
        {
            get { return resourceMan.GetString("String1"); }
        }

        /// <summary>
        /// 上传头像的multipart正文尾
        /// </summary>
        internal static string String2
        {
            get { return resourceMan.GetString("String2"); }
        }
    }
}
