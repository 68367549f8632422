/*
 * Book status codes stored as ints, running from absent through downloading and downloaded to
 * expired.
 */
namespace DorriRo.Database.Models
{
    public enum StatusType : int
    {
        UnExisted = 0  ,    // 不存在
        Downloading = 1,    // 下载中
        Downloaded  = 2,    // 已经下载
        Expired     = 3     // 已经过期
    }   
}
