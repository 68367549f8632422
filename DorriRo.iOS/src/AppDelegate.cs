/*
 * Boots Xamarin.Forms on iOS, loads App and routes book-opened messages to the reading view.
 */
using Foundation;
using UIKit;

namespace DorriRo.iOS
{
    [Register("AppDelegate")]
    public partial class AppDelegate : global::Xamarin.Forms.Platform.iOS.FormsApplicationDelegate
    {
        public override bool FinishedLaunching(UIApplication app, NSDictionary options)
        {
            global::Xamarin.Forms.Forms.Init();
            LoadApplication(new App());
            // The sender is the book path and the argument is the identifier, matching
            // BookOpened(bookFullPath, identifier).
            global::Xamarin.Forms.MessagingCenter.Subscribe<string, string>(this, JSInvoke.JSCallback.BookOpenedMessage, BookViewer.ReadingViewController.BookOpened);

            return base.FinishedLaunching(app, options);
        }
    }
}
