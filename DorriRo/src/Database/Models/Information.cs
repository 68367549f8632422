/*
 * Holds the logged-in user's ID and base URLs in a single row that is replaced by ID when saved.
 */
namespace DorriRo.Database.Models
{
    public class Information
    {
        /// <summary>
        /// 存储登录用户的UserID及其BaseUrl
        /// </summary>
        [SQLite.PrimaryKeyAttribute]
        public int ID { set; get; }
        public string UserId { set; get; }
        public string BaseUrl_ReadingProgress { set; get; }
        public string BaseUrl_BehaviorStatistics { set; get; }
        [SQLite.Ignore]
        public string CurrentUserId { get { return UserId; } set { UserId = value; } }
    }
}
