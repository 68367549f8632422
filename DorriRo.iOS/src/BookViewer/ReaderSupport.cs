using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using UIKit;
using Foundation;

using DorriRo.Database.Data;
using DorriRo.Localization;

namespace DorriRo.iOS.BookViewer
{
    #region - 消息 -

    /// <summary>
    /// MessagingCenter names of the reading view. The four open/close ones are sent as
    /// Send&lt;string&gt;(sender, name); for UpdateIsNightMode the sender is "True" or "False".
    /// </summary>
    public class BookOpenMessages
    {
        public const string BeginOpenFile = "BEGINOPENFILE";
        public const string EndOpenFile = "ENDOPENFILE";
        public const string CloseReadingView = "CLOSEREADINGVIEW";
        public const string UpdateIsNightMode = "UPDATEISNIGHTMODE";
        // Sent by the reading view with the argument Closed when a book has been closed.
        public const string UIDocumentStateChanged = "UIDOCUMENTSTATECHANGED";
        public const string Closed = "CLOSED";
    }

    public class HomeItemMessages
    {
        public const string CloseHomeMenu = "CLOSEHOMEMENU";
    }

    public class HandWriteViewMessages
    {
        // Sent with a UserNotefulItem and the argument Annotated (a note) or Drawed (a drawing).
        public const string AnnotationCreated = "ANNOTATIONCREATED";
        public const string Annotated = "ANNOTATED";
        public const string Drawed = "DRAWED";
        public const string AnnotationDeleted = "ANNOTATIONDELETED";
    }

    #endregion

    #region - 常量 -

    public static class Constants
    {
        // Length of the note title shown in lists.
        public const int NOTE_PLACE = 20;
    }

    public static class NavTypeViewController
    {
        // The tab the contents view opens on; the values are the tabs' tags.
        public const int NavTypeCatalog = 20001;
        public const int NavTypeBookmark = 20002;
    }

    #endregion

    public static class Utils
    {
        public static string GetBackgroundImage(bool night)
        {
            return night ? "reading_bg_night.png" : "reading_bg_day.png";
        }

        public static void InvokeOnMainThread(NSObject obj, Action action)
        {
            obj.InvokeOnMainThread(action);
        }

        public static void ChangeScreenArg(UIInterfaceOrientation orientation, out bool isLand)
        {
            isLand = orientation == UIInterfaceOrientation.LandscapeLeft || orientation == UIInterfaceOrientation.LandscapeRight;
        }

        /// <summary>
        /// Takes the view and all its subviews out of the hierarchy and disposes them.
        /// </summary>
        public static void DisposeView(UIView view)
        {
            if (view == null) return;
            foreach (UIView subview in view.Subviews)
                DisposeView(subview);
            view.RemoveFromSuperview();
            view.Dispose();
        }
    }

    public static class PromptView
    {
        /// <summary>
        /// Shows the message with two buttons: the first calls confirm, the second cancel.
        /// </summary>
        public static void ShowPromptInfo(UIView view, string message, Action confirm, Action cancel)
        {
            UIAlertView alert = new UIAlertView(LocaleManager.Instance["Reading_Prompt"], message, null,
                LocaleManager.Instance["Alert_OK"], LocaleManager.Instance["Alert_Cancel"]);
            alert.Clicked += delegate (object sender, UIButtonEventArgs e)
            {
                if (e.ButtonIndex == 0) confirm?.Invoke();
                else cancel?.Invoke();
            };
            alert.Show();
        }
    }

    /// <summary>
    /// Blocks registered under a key run once when the key is posted, unless the key is ignored.
    /// </summary>
    public class CFObserverManage
    {
        private static readonly CFObserverManage instance = new CFObserverManage();
        private readonly HashSet<string> ignores = new HashSet<string>();
        private readonly Dictionary<string, List<Action>> blocks = new Dictionary<string, List<Action>>();

        public static CFObserverManage GetInstance()
        {
            return instance;
        }

        public void AddIgnore(string key)
        {
            lock (blocks) ignores.Add(key);
        }

        public void IgnoreRemove(string key)
        {
            lock (blocks) ignores.Remove(key);
        }

        public void AddBlock(Action block, string key)
        {
            lock (blocks)
            {
                if (!blocks.ContainsKey(key)) blocks[key] = new List<Action>();
                blocks[key].Add(block);
            }
        }

        /// <summary>
        /// Runs and drops the key's blocks; an ignored key keeps them for a later post.
        /// </summary>
        public void Notify(string key)
        {
            List<Action> due;
            lock (blocks)
            {
                if (ignores.Contains(key) || !blocks.TryGetValue(key, out due)) return;
                blocks.Remove(key);
            }
            due.ForEach((block) => block());
        }
    }

    public static class BookInfo
    {
        /// <summary>
        /// The path as the catalogue stores it (no file:// prefix).
        /// </summary>
        public static string BookPathOrganized(string bookPath)
        {
            return DatabaseOperate.GetInstance.GetUnProtocalPath(bookPath).Result;
        }

        /// <summary>
        /// The book's identifier in the catalogue, else its file name.
        /// </summary>
        public static string RetailerID(string bookPath)
        {
            string path = BookPathOrganized(bookPath);
            var file = Task.Run(() => DatabaseOperate.GetInstance.SelectFileByFilePath(path)).Result;
            return file != null && !string.IsNullOrEmpty(file.IDentifier) ? file.IDentifier : Path.GetFileNameWithoutExtension(path);
        }
    }

    public static class DictionaryExtensions
    {
        public static object GetValue(this NSDictionary dict, string key)
        {
            return dict.ObjectForKey(new NSString(key));
        }

        public static string GetString(this NSDictionary dict, string key)
        {
            return dict.ObjectForKey(new NSString(key))?.ToString();
        }

        public static float GetFloat(this NSDictionary dict, string key)
        {
            NSObject value = dict.ObjectForKey(new NSString(key));
            if (value is NSNumber number) return number.FloatValue;
            float result;
            return value != null && float.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static int GetInt(this NSDictionary dict, string key)
        {
            NSObject value = dict.ObjectForKey(new NSString(key));
            return value is NSNumber number ? number.Int32Value : (value?.ToString()).ToInt32();
        }

        /// <summary>
        /// The string as a whole number; 0 when it is empty or not a number.
        /// </summary>
        public static int ToInt32(this string value)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? (int)result : 0;
        }
    }

    public static class UserProfileManager
    {
        /// <summary>
        /// Keeps the search words in a file, the latest first, each once.
        /// </summary>
        public static void SetSearchKeyInFile(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SearchKeys.txt");
            List<string> keys = new List<string>(File.Exists(file) ? File.ReadAllLines(file) : new string[0]);
            keys.Remove(key);
            keys.Insert(0, key);
            File.WriteAllLines(file, keys);
        }

        public static void SetDegreeLight(nfloat degree)
        {
            NSUserDefaults.StandardUserDefaults.SetString(((double)degree).ToString(CultureInfo.InvariantCulture), "DegreeLight");
            NSUserDefaults.StandardUserDefaults.Synchronize();
        }
    }

    public class MusicManager
    {
        /// <summary>
        /// The folder (with a trailing separator) where listened books keep their audio.
        /// </summary>
        public string GetStorage()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library", "Music");
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }
    }
}

namespace DorriRo.Global
{
    public static class BookInfo
    {
        // The title shown on the reading view: the file name without its extension.
        public static string FileName(string bookPath)
        {
            return System.IO.Path.GetFileNameWithoutExtension(bookPath ?? "");
        }
    }
}

namespace DorriRo.Common
{
    /// <summary>
    /// An alert delegate that calls the action with its target whichever button is tapped.
    /// </summary>
    public class AlertViewDelegate<T> : UIAlertViewDelegate
    {
        private readonly T target;
        private readonly Action<T> action;

        public AlertViewDelegate(T target, Action<T> action)
        {
            this.target = target;
            this.action = action;
        }

        public override void Clicked(UIAlertView alertview, nint buttonIndex)
        {
            action?.Invoke(target);
        }
    }
}

namespace DorriRo.UIHelper
{
    public class ImageFactory
    {
        public static ImageFactory Instance { get; } = new ImageFactory();

        // A name without an extension is a .png image.
        public UIImage GetImage(string name)
        {
            return UIImage.FromFile(System.IO.Path.HasExtension(name) ? name : name + ".png");
        }
    }
}
