/*
 * Holds the string name of a view-dismissal notification as a constant.
 */
using Foundation;

namespace DorriRo.iOS.BookViewer
{
	public class ContentNotificationMessage
	{
		#region 向QuickLook发出的通知
		public const string DismissViewNotification = "DISMISSVIEWNOTIFICATION";

		#endregion
	}
}
