namespace TBlib
{
    #region 热帖消息
    public class HotMsg
    {
        /// <summary>
        /// 热帖名称
        /// </summary>
        public string mul_name { get; set; }
        /// <summary>
        /// 热帖帖子id
        /// </summary>
        public string mul_id { get; set; }
        /// <summary>
        /// 帖子类别（一个帖子可能有多个类别）
        /// </summary>
        public string topic_tag { get; set; }
        /// <summary>
        /// 帖子回复数量
        /// </summary>
        public string real_discuss_num { get; set; }
    }
    #endregion
}
