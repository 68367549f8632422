// Stand-in for Apple's UIKit (as bound by Xamarin.iOS) as the app calls it; plain, no rendering. Views keep their
// subviews, tags, frames and flags; controllers load their view lazily; controls, alerts and tables act through the
// members a user's touch would reach (SendActionForControlEvents, DismissWithClickedButtonIndex, RowSelected).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public enum UIActivityIndicatorViewStyle : long { WhiteLarge = 0, White = 1, Gray = 2, Medium = 100, Large = 101 }
	[Flags] public enum UIControlState : ulong { Normal = 0, Highlighted = 1, Disabled = 2, Selected = 4 }
	[Flags]
	public enum UIControlEvent : ulong
	{
		TouchDown = 1 << 0, TouchUpInside = 1 << 6, TouchUpOutside = 1 << 7, ValueChanged = 1 << 12, PrimaryActionTriggered = 1 << 13,
		EditingDidBegin = 1 << 16, EditingChanged = 1 << 17, EditingDidEnd = 1 << 18, AllEvents = 0xFFFFFFFF,
	}
	public enum UIAlertViewStyle : long { Default, SecureTextInput, PlainTextInput, LoginAndPasswordInput }
	public enum UIInterfaceOrientation : long { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 4, LandscapeRight = 3 }
	public enum UITableViewScrollPosition : long { None, Top, Middle, Bottom }
	public enum UIUserInterfaceIdiom : long { Unspecified = -1, Phone = 0, Pad = 1 }
	public enum UITableViewCellEditingStyle : long { None, Delete, Insert }
	public enum UITableViewCellStyle : long { Default, Value1, Value2, Subtitle }

	public class UIResponder : NSObject
	{
		public virtual bool CanBecomeFirstResponder => false;
	}

	public class UIEvent : NSObject { }

	/// <summary>An image by name; one that is not on disk loads as a blank placeholder (never null).</summary>
	public class UIImage : NSObject
	{
		public UIImage(string filename) { FileName = filename; }
		public static UIImage FromFile(string filename) => new UIImage(filename);
		/// <summary>Stand-in extra: the name the image was loaded by, so a test can tell images apart.</summary>
		public string FileName { get; }
	}

	public class UIColor : NSObject
	{
		UIColor(UIImage pattern) { PatternImage = pattern; }
		public static UIColor FromRGBA(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new UIColor(null);
		public static UIColor FromPatternImage(UIImage image) => new UIColor(image);
		public static UIColor Clear => FromRGBA(0, 0, 0, 0);
		/// <summary>The image of a pattern colour, else null.</summary>
		public UIImage PatternImage { get; }
	}

	public class UIView : UIResponder
	{
		readonly List<UIView> subviews = new List<UIView>();
		CALayer layer;
		public UIView() { }
		public UIView(CGRect frame) { Frame = frame; }

		public CGRect Frame { get; set; }
		public CGRect Bounds { get => new CGRect(0, 0, Frame.Width, Frame.Height); set => Frame = new CGRect(Frame.X, Frame.Y, value.Width, value.Height); }
		public bool Hidden { get; set; }
		public nfloat Alpha { get; set; } = 1;
		public UIColor BackgroundColor { get; set; }
		public nint Tag { get; set; }
		public bool MultipleTouchEnabled { get; set; }
		public bool UserInteractionEnabled { get; set; } = true;
		public CALayer Layer => layer ??= new CALayer();
		public UIView Superview { get; private set; }
		public UIView[] Subviews { get { lock (subviews) return subviews.ToArray(); } }

		public void AddSubview(UIView view) => InsertSubview(view, int.MaxValue);

		/// <summary>Inserts at the index (clamped to the list), moving the view from any earlier superview.</summary>
		public void InsertSubview(UIView view, nint atIndex)
		{
			if (view == null || view == this) return;
			view.RemoveFromSuperview();
			lock (subviews) subviews.Insert((int)Math.Clamp((long)atIndex, 0, subviews.Count), view);
			view.Superview = this;
		}

		public void RemoveFromSuperview()
		{
			var parent = Superview;
			if (parent == null) return;
			lock (parent.subviews) parent.subviews.Remove(this);
			Superview = null;
		}

		/// <summary>This view if its tag matches, else the first match among its descendants (depth first), else null.</summary>
		public UIView ViewWithTag(nint tag)
		{
			if (Tag == tag) return this;
			foreach (var v in Subviews) { var found = v.ViewWithTag(tag); if (found != null) return found; }
			return null;
		}

		/// <summary>Applies the changes at once; nothing is animated.</summary>
		public static void Animate(double duration, Action animation) => animation?.Invoke();
	}

	/// <summary>A control: handlers registered for events run when those events are sent.</summary>
	public class UIControl : UIView
	{
		readonly List<(EventHandler handler, UIControlEvent events)> targets = new List<(EventHandler, UIControlEvent)>();
		public UIControl() { }
		public UIControl(CGRect frame) : base(frame) { }

		public void AddTarget(EventHandler notification, UIControlEvent events) { lock (targets) targets.Add((notification, events)); }
		public void RemoveTarget(EventHandler notification, UIControlEvent events)
		{
			lock (targets) { int i = targets.FindIndex(t => t.handler == notification && t.events == events); if (i >= 0) targets.RemoveAt(i); }
		}
		public event EventHandler TouchUpInside { add => AddTarget(value, UIControlEvent.TouchUpInside); remove => RemoveTarget(value, UIControlEvent.TouchUpInside); }

		/// <summary>Calls, in order of registration, every handler registered for any of these events.</summary>
		public void SendActionForControlEvents(UIControlEvent events)
		{
			(EventHandler handler, UIControlEvent events)[] due;
			lock (targets) due = targets.Where(t => (t.events & events) != 0).ToArray();
			foreach (var t in due) t.handler(this, EventArgs.Empty);
		}
	}

	public class UIButton : UIControl
	{
		readonly Dictionary<UIControlState, UIImage> images = new Dictionary<UIControlState, UIImage>();
		public UIButton(CGRect frame) : base(frame) { }
		public void SetTitle(string title, UIControlState forState) { }
		public void SetImage(UIImage image, UIControlState forState) => images[forState] = image;
		public UIImage ImageForState(UIControlState state) => images.TryGetValue(state, out var i) ? i : null;
		public UIImage CurrentImage => ImageForState(UIControlState.Normal);
	}

	public class UISlider : UIControl
	{
		public UISlider() { }
		public UISlider(CGRect frame) : base(frame) { }
		public float MinValue { get; set; }
		public float MaxValue { get; set; } = 1;
		public float Value { get; set; }
		public void SetValue(float value, bool animated) => Value = Math.Clamp(value, MinValue, MaxValue);
	}

	public class UILabel : UIView
	{
		public UILabel() { }
		public UILabel(CGRect frame) : base(frame) { }
		public string Text { get; set; }
	}

	public class UIImageView : UIView { }

	public class UIActivityIndicatorView : UIView
	{
		public UIActivityIndicatorView(CGRect frame) : base(frame) { }
		public UIActivityIndicatorViewStyle ActivityIndicatorViewStyle { get; set; }
		public bool IsAnimating { get; private set; }
		public void StartAnimating() => IsAnimating = true;
		public void StopAnimating() => IsAnimating = false;
	}

	public class UITextFieldDelegate : NSObject { }

	public class UITextField : UIControl
	{
		public UITextField() { }
		public UITextField(CGRect frame) : base(frame) { }
		public string Text { get; set; } = "";
		public event EventHandler EditingDidBegin { add => AddTarget(value, UIControlEvent.EditingDidBegin); remove => RemoveTarget(value, UIControlEvent.EditingDidBegin); }
		public void SelectAll(NSObject sender) { }
	}

	public class UITableViewCell : UIView
	{
		UILabel textLabel;
		public UITableViewCell() { }
		public UITableViewCell(UITableViewCellStyle style, string reuseIdentifier) { ReuseIdentifier = reuseIdentifier; }
		public string ReuseIdentifier { get; }
		public UILabel TextLabel => textLabel ??= new UILabel();
	}

	public class UITableViewDataSource : NSObject
	{
		public virtual nint NumberOfSections(UITableView tableView) => 1;
		public virtual nint RowsInSection(UITableView tableView, nint section) => 0;
		public virtual UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath) => null;
		public virtual void CommitEditingStyle(UITableView tableView, UITableViewCellEditingStyle editingStyle, NSIndexPath indexPath) { }
	}

	public class UITableViewDelegate : NSObject
	{
		public virtual void RowSelected(UITableView tableView, NSIndexPath indexPath) { }
		public virtual void AccessoryButtonTapped(UITableView tableView, NSIndexPath indexPath) { }
	}

	/// <summary>What Xamarin.iOS throws when a UIKit member is called off the main thread.</summary>
	public class UIKitThreadAccessException : Exception
	{
		public UIKitThreadAccessException() : base("UIKit Consistency error: you are calling a UIKit method that can only be invoked from the UI thread.") { }
	}

	/// <summary>A table that asks its data source for sections and cells.</summary>
	public class UITableView : UIView
	{
		readonly Dictionary<NSIndexPath, UITableViewCell> cells = new Dictionary<NSIndexPath, UITableViewCell>();
		public UITableView() { }
		public UITableView(CGRect frame) : base(frame) { }
		public UITableViewDataSource DataSource { get; set; }
		public UITableViewDelegate Delegate { get; set; }
		public bool Editing { get; set; }
		public void SetEditing(bool editing, bool animated) => Editing = editing;
		public void ScrollToRow(NSIndexPath atIndexPath, UITableViewScrollPosition atScrollPosition, bool animated) { }

		public nint NumberOfSections() => DataSource != null ? DataSource.NumberOfSections(this) : 1;

		/// <summary>Forgets the cells; like UIKit under Xamarin.iOS, only on the main thread.</summary>
		public void ReloadData()
		{
			if (!MainThread.IsMain) throw new UIKitThreadAccessException();
			lock (cells) cells.Clear();
		}

		/// <summary>The cell at the index path, from the data source's GetCell (kept until the next ReloadData).</summary>
		public UITableViewCell CellAt(NSIndexPath ns)
		{
			lock (cells) if (cells.TryGetValue(ns, out var c)) return c;
			var cell = DataSource?.GetCell(this, ns);
			if (cell != null) lock (cells) cells[ns] = cell;
			return cell;
		}
	}

	public class UIAlertViewDelegate : NSObject
	{
		public virtual void Clicked(UIAlertView alertview, nint buttonIndex) { }
	}

	public class UIButtonEventArgs : EventArgs
	{
		public UIButtonEventArgs(nint buttonIndex) { ButtonIndex = buttonIndex; }
		public nint ButtonIndex { get; set; }
	}

	/// <summary>An alert: keeps its buttons and text fields; Show records it, DismissWithClickedButtonIndex acts as the tap.</summary>
	public class UIAlertView : UIView
	{
		static readonly List<UIAlertView> visible = new List<UIAlertView>();
		static readonly List<UIAlertView> shown = new List<UIAlertView>();
		readonly List<string> buttons = new List<string>();
		UITextField[] fields;
		UIAlertViewStyle style;

		public UIAlertView() { }
		public UIAlertView(string title, string message, UIAlertViewDelegate del, string cancelButtonTitle, params string[] otherButtons)
		{
			Title = title;
			Message = message;
			Delegate = del;
			if (cancelButtonTitle != null) AddButton(cancelButtonTitle);
			foreach (var b in otherButtons ?? new string[0]) if (b != null) AddButton(b);
		}

		/// <summary>The alert shown last and not yet dismissed, or null.</summary>
		public static UIAlertView Visible { get { lock (visible) return visible.LastOrDefault(); } }
		/// <summary>Stand-in extra: every alert shown so far, in order.</summary>
		public static IReadOnlyList<UIAlertView> Shown { get { lock (visible) return shown.ToArray(); } }

		public string Title { get; set; }
		public string Message { get; set; }
		public UIAlertViewDelegate Delegate { get; set; }
		public nint AddButton(string title) { buttons.Add(title); return buttons.Count - 1; }

		public UIAlertViewStyle AlertViewStyle
		{
			get => style;
			set
			{
				style = value;
				int n = value == UIAlertViewStyle.LoginAndPasswordInput ? 2 : value == UIAlertViewStyle.Default ? 0 : 1;
				fields = Enumerable.Range(0, n).Select(_ => new UITextField()).ToArray();
			}
		}

		/// <summary>The text field at the index for a text-input style, else null.</summary>
		public UITextField GetTextField(nint textFieldIndex) => fields != null && textFieldIndex >= 0 && textFieldIndex < fields.Length ? fields[textFieldIndex] : null;

		public event EventHandler<UIButtonEventArgs> Clicked;

		public void Show() { lock (visible) { visible.Remove(this); visible.Add(this); shown.Add(this); } }

		/// <summary>Acts as tapping the button: Clicked (event, then delegate), then it leaves the screen.</summary>
		public void DismissWithClickedButtonIndex(nint index, bool animated)
		{
			Clicked?.Invoke(this, new UIButtonEventArgs(index));
			Delegate?.Clicked(this, index);
			lock (visible) visible.Remove(this);
		}
	}

	public class UIBarButtonItem : NSObject { }

	public class UITabBarItem : NSObject
	{
		public UITabBarItem(string title, UIImage image, nint tag) { Title = title; Image = image; Tag = tag; }
		public string Title { get; set; }
		public UIImage Image { get; set; }
		public nint Tag { get; set; }
	}

	public class UINavigationItem : NSObject
	{
		public string Title { get; set; }
		public string Prompt { get; set; }
		public UIBarButtonItem RightBarButtonItem { get; set; }
	}

	public class UIViewController : UIResponder
	{
		UIView view;
		UINavigationItem navigationItem;
		readonly List<UIViewController> children = new List<UIViewController>();
		public UIViewController() { }

		/// <summary>Loaded on first access (LoadView, else a screen-sized view), then ViewDidLoad runs once.</summary>
		public UIView View
		{
			get
			{
				if (view == null)
				{
					LoadView();
					view ??= new UIView(UIScreen.MainScreen.Bounds);
					ViewDidLoad();
				}
				return view;
			}
			set => view = value;
		}
		public bool IsViewLoaded => view != null;
		public virtual void LoadView() { }
		public virtual void ViewDidLoad() { }
		public virtual void ViewWillAppear(bool animated) { }
		public virtual void ViewDidAppear(bool animated) { }
		public virtual void ViewWillDisappear(bool animated) { }
		public virtual void ViewDidUnload() { }
		public virtual void DidReceiveMemoryWarning() { }

		public string Title { get; set; }
		public UITabBarItem TabBarItem { get; set; }
		public UIInterfaceOrientation InterfaceOrientation => UIScreen.MainScreen.Bounds.Width > UIScreen.MainScreen.Bounds.Height ? UIInterfaceOrientation.LandscapeRight : UIInterfaceOrientation.Portrait;
		public UINavigationItem NavigationItem => navigationItem ??= new UINavigationItem();

		public UIViewController ParentViewController { get; internal set; }
		public UIViewController[] ChildViewControllers { get { lock (children) return children.ToArray(); } }
		public void AddChildViewController(UIViewController childController)
		{
			if (childController == null) return;
			childController.RemoveFromParentViewController();
			lock (children) children.Add(childController);
			childController.ParentViewController = this;
		}
		public void RemoveFromParentViewController()
		{
			var p = ParentViewController;
			if (p == null) return;
			lock (p.children) p.children.Remove(this);
			ParentViewController = null;
		}

		/// <summary>The nearest navigation controller among the parents.</summary>
		public UINavigationController NavigationController
		{
			get { for (var p = ParentViewController; p != null; p = p.ParentViewController) if (p is UINavigationController n) return n; return null; }
		}

		public UIViewController PresentedViewController { get; private set; }
		public UIViewController PresentingViewController { get; private set; }

		public void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action completionHandler)
		{
			PresentedViewController = viewControllerToPresent;
			viewControllerToPresent.PresentingViewController = this;
			completionHandler?.Invoke();
		}

		/// <summary>Dismisses what this controller presents, or, if it presents nothing, itself from its presenter.</summary>
		public void DismissViewController(bool animated, Action completionHandler)
		{
			var presenter = PresentedViewController != null ? this : PresentingViewController;
			if (presenter?.PresentedViewController != null)
			{
				presenter.PresentedViewController.PresentingViewController = null;
				presenter.PresentedViewController = null;
			}
			completionHandler?.Invoke();
		}
	}

	public class UINavigationController : UIViewController
	{
		readonly List<UIViewController> stack = new List<UIViewController>();
		public UINavigationController() { }
		public bool NavigationBarHidden { get; set; }
		public UIViewController TopViewController { get { lock (stack) return stack.LastOrDefault(); } }
		public UIViewController[] ViewControllers
		{
			get { lock (stack) return stack.ToArray(); }
			set
			{
				foreach (var vc in ViewControllers) vc.RemoveFromParentViewController();
				lock (stack) stack.Clear();
				foreach (var vc in value ?? new UIViewController[0]) if (vc != null) PushViewController(vc, false);
			}
		}
		public void PushViewController(UIViewController viewController, bool animated)
		{
			AddChildViewController(viewController);
			lock (stack) stack.Add(viewController);
		}
		/// <summary>Pops the top controller unless it is the root; returns it, or null.</summary>
		public UIViewController PopViewController(bool animated)
		{
			UIViewController top;
			lock (stack) { if (stack.Count < 2) return null; top = stack[stack.Count - 1]; stack.RemoveAt(stack.Count - 1); }
			top.RemoveFromParentViewController();
			return top;
		}
	}

	public class UITabBarController : UIViewController
	{
		public UITabBarController() { }
		/// <summary>The tab shown (its child controllers are the tabs); the user's tap on a tab sets it.</summary>
		public nint SelectedIndex { get; set; }
		public UIViewController SelectedViewController => SelectedIndex >= 0 && SelectedIndex < ChildViewControllers.Length ? ChildViewControllers[SelectedIndex] : null;
	}

	/// <summary>The app's window: the root controller, over which the app presents its screens.</summary>
	public class UIWindow : UIView
	{
		public UIWindow(CGRect frame) : base(frame) { }
		public UIViewController RootViewController { get; set; }
		public void MakeKeyAndVisible() => UIApplication.SharedApplication.KeyWindow = this;
	}

	public class UIScreen : NSObject
	{
		public static UIScreen MainScreen { get; } = new UIScreen();
		public CGRect Bounds => new CGRect(0, 0, 768, 1024);
	}

	public class UIDevice : NSObject
	{
		public static UIDevice CurrentDevice { get; } = new UIDevice();
		public UIUserInterfaceIdiom UserInterfaceIdiom => UIUserInterfaceIdiom.Phone;
	}

	public class UIPasteboard : NSObject
	{
		public static UIPasteboard General { get; } = new UIPasteboard();
		public string String { get; set; }
	}

	public interface IUIApplicationDelegate { }

	public class UIApplicationDelegate : UIResponder, IUIApplicationDelegate
	{
		public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions) => true;
	}

	public class UIApplication : UIResponder
	{
		UIApplication() { }
		public static UIApplication SharedApplication { get; } = new UIApplication();
		public IUIApplicationDelegate Delegate { get; set; }
		public UIWindow KeyWindow { get; internal set; }

		/// <summary>
		/// Starts the app as iOS does, then plays the web page: creates the delegate class named delegateClassName
		/// (type name or [Register] name), runs FinishedLaunching on the main thread, then hands each line of standard
		/// input to the app's WebView as a navigation; every script the app evaluates goes to standard output, one a
		/// line (the app's own console output goes to standard error). Returns once input ends, the main queue is idle
		/// and no script has come for 1.5 s.
		/// </summary>
		public static void Main(string[] args, string principalClassName, string delegateClassName)
		{
			Xamarin.Forms.Platform.iOS.PageHost.PrintScriptsToStandardOutput();
			Launch(delegateClassName);
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0) continue;
				try { Xamarin.Forms.Platform.iOS.PageHost.Navigate(line); }
				catch (Exception e) { Console.Error.WriteLine("Navigation failed: " + line + ": " + e); }
			}
			Xamarin.Forms.Platform.iOS.PageHost.WaitForQuiet(TimeSpan.FromSeconds(1.5), Timeout);
		}

		/// <summary>
		/// The launch alone (no standard input): creates the delegate class, sets it as Delegate and runs
		/// FinishedLaunching (and the Forms app's start) on the main thread. Returns the delegate.
		/// </summary>
		internal static UIApplicationDelegate Launch(string delegateClassName)
		{
			var type = TypeLookup.Find(delegateClassName, typeof(UIApplicationDelegate))
				?? throw new InvalidOperationException("No UIApplicationDelegate class named " + delegateClassName);
			// An app's sandbox always has its Documents folder (SpecialFolder.Personal); here it is made under $HOME.
			Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
			UIApplicationDelegate del = null;
			MainThread.Invoke(() =>
			{
				del = (UIApplicationDelegate)Activator.CreateInstance(type);
				SharedApplication.Delegate = del;
				del.FinishedLaunching(SharedApplication, null);
				(del as Xamarin.Forms.Platform.iOS.FormsApplicationDelegate)?.EnsureStarted();
			});
			return del;
		}

		/// <summary>Longest wait for quiet at the end of input.</summary>
		static readonly TimeSpan Timeout = TimeSpan.FromMinutes(10);
	}

	/// <summary>Finds a class by type name, full name or [Register] name among the loaded assemblies, then those beside the app.</summary>
	internal static class TypeLookup
	{
		public static Type Find(string name, Type baseType)
		{
			var loaded = new[] { Assembly.GetEntryAssembly() }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Where(a => a != null && !a.IsDynamic).Distinct().ToList();
			return loaded.Select(a => Find(a, name, baseType)).FirstOrDefault(t => t != null)
				?? Unloaded(loaded).Select(a => Find(a, name, baseType)).FirstOrDefault(t => t != null);
		}

		static IEnumerable<Assembly> Unloaded(List<Assembly> loaded)
		{
			var names = new HashSet<string>(loaded.Select(a => a.GetName().Name));
			foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				Assembly asm = null;
				try { var an = AssemblyName.GetAssemblyName(file); if (names.Add(an.Name)) asm = Assembly.Load(an); } catch (Exception) { }
				if (asm != null) yield return asm;
			}
		}

		static Type Find(Assembly asm, string name, Type baseType)
		{
			Type[] types;
			try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
			return types.FirstOrDefault(t => baseType.IsAssignableFrom(t) && !t.IsAbstract &&
				(t.Name == name || t.FullName == name || t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name));
		}
	}
}
