// Stands in for the Search.iOS kit: the in-book search screen (SearchViewController with its result table and
// overlay), the SearchTextDelegate it reports to, and the small holders 002's reader uses (SearchText, SearchResult,
// ReadingSearchHelper, SearchResultArray, SearchHelper). Plain: the hits come from the PrivoVan scene's search.
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using PrivoVan.iOS;
#pragma warning disable CS8981 // the platform's lower-case nfloat
using nfloat = System.Runtime.InteropServices.NFloat;
#pragma warning restore CS8981

namespace Search.iOS
{
	/// <summary>What the search screen tells the reader; every member does nothing until overridden.</summary>
	public class SearchTextDelegate : NSObject
	{
		public virtual void WillSearch() { }
		public virtual void BeginSearch() { }
		public virtual void SearchDoneWithHeight(nfloat height) { }
		public virtual void SearchloopDone() { }
		public virtual void DidSelectResult(NSMutableDictionary resultDic) { }
		public virtual void SearchingFor(NSMutableDictionary pos) { }
		public virtual void BackToRead() { }
		public virtual void StopSearch() { }
		public virtual void ClickCancelSearhingbutton() { }
		public virtual void RotateSearching(UIInterfaceOrientation toInterfaceOrientation) { }
	}

	/// <summary>Holds who receives the results.</summary>
	public class SearchResult : NSObject
	{
		public NSObject DelegateObj { get; set; }
	}

	/// <summary>One search session: the scene searched, its delegates and the reader's controllers.</summary>
	public class SearchText : NSObject
	{
		public SearchText(PrivoVanScene scene, PrivoVanSceneDelegate sceneDelegate, SearchTextDelegate searchDelegate, SearchResult result)
		{
			Scene = scene; SceneDelegate = sceneDelegate; Delegate = searchDelegate; Result = result;
		}
		public PrivoVanScene Scene { get; }
		public PrivoVanSceneDelegate SceneDelegate { get; }
		public SearchTextDelegate Delegate { get; }
		public SearchResult Result { get; }
		public UIViewController ReadingContentsViewController { get; set; }
		public UIViewController ReadingMainViewController { get; set; }
		public SearchViewController searchViewController { get; set; }
	}

	/// <summary>The session of the reader's current search.</summary>
	public static class ReadingSearchHelper
	{
		public static SearchText SearchText { get; set; }
	}

	/// <summary>The hits shown in the result table (the scene's ResultArray converts to it).</summary>
	public class SearchResultArray : NSObject
	{
		readonly NSMutableArray items;
		public SearchResultArray() : this(new NSMutableArray()) { }
		public SearchResultArray(NSMutableArray items) { this.items = items ?? new NSMutableArray(); }
		public static implicit operator SearchResultArray(NSMutableArray items) => new SearchResultArray(items);
		public nuint Count => items.Count;
		public NSMutableDictionary this[int index] => items.GetItem<NSMutableDictionary>((nuint)index);
		public NSMutableArray Items => items;
	}

	/// <summary>The keyword searched and where it matched.</summary>
	public class SearchHelper
	{
		public static SearchHelper Instance { get; } = new SearchHelper();
		public string KeyWord { get; set; } = "";
		public List<NSMutableDictionary> KeyWordMatchedPositions { get; } = new List<NSMutableDictionary>();
	}

	/// <summary>The bar over the page while a hit is shown; SetSelectedIndex selects the hit (-1: none).</summary>
	public class SearchOverlayViewController : UIViewController
	{
		public void SetSelectedIndex(int index) { }
	}

	/// <summary>The search screen. The user's acts: Search(keyword), SelectResult(i) in the list, BackToRead(), Close().
	/// Each runs on the main thread and tells the session's delegate as the kit does.</summary>
	public class SearchViewController : UIViewController
	{
		sealed class Rows : UITableViewDataSource
		{
			readonly SearchViewController owner;
			public Rows(SearchViewController owner) { this.owner = owner; }
			public override nint RowsInSection(UITableView tableView, nint section) => (nint)(owner.SearchResultArray?.Count ?? 0);
			public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
			{
				var cell = new UITableViewCell(UITableViewCellStyle.Subtitle, "SearchResult");
				cell.TextLabel.Text = owner.SearchResultArray[(int)indexPath.Row]["text"]?.ToString();
				return cell;
			}
		}

		public SearchViewController()
		{
			Table = new UITableView(UIScreen.MainScreen.Bounds) { DataSource = new Rows(this) };
		}
		public const float RowHeight = 44;
		public SearchText SearchText { get; set; }
		public SearchResultArray SearchResultArray { get; set; } = new SearchResultArray();
		public UITableView Table { get; }
		public SearchOverlayViewController SearchOverlayViewcontroller { get; } = new SearchOverlayViewController();
		/// <summary>The "no results" notice, shown when a search finds nothing.</summary>
		public UILabel NotificationView { get; } = new UILabel { Text = "No results", Hidden = true };
		public void HiddenNotificationView() => NotificationView.Hidden = true;

		SearchText Session => SearchText;
		SearchTextDelegate Listener => Session?.Delegate;

		public override void LoadView()
		{
			View = new UIView(UIScreen.MainScreen.Bounds);
			View.AddSubview(Table);
			View.AddSubview(NotificationView);
		}

		/// <summary>Searches the session's scene for the keyword: WillSearch, BeginSearch (the reader fills
		/// SearchResultArray from the scene), SearchDoneWithHeight, SearchloopDone.</summary>
		public void Search(string keyword)
		{
			InvokeOnMainThread(() =>
			{
				var scene = Session?.Scene;
				SearchHelper.Instance.KeyWord = keyword ?? "";
				SearchHelper.Instance.KeyWordMatchedPositions.Clear();
				if (scene != null) scene.SearchKeyword = keyword ?? "";
				var listener = Listener;
				if (listener != null) { listener.WillSearch(); listener.BeginSearch(); }
				Table.ReloadData();
				var hits = SearchResultArray ?? new SearchResultArray();
				foreach (var o in hits.Items) if (o is NSMutableDictionary d) SearchHelper.Instance.KeyWordMatchedPositions.Add(d);
				NotificationView.Hidden = hits.Count != 0;
				listener?.SearchDoneWithHeight((nfloat)(hits.Count * RowHeight));
				listener?.SearchloopDone();
			});
		}

		/// <summary>The user taps result i in the list (an index past the list does nothing).</summary>
		public void SelectResult(int index) => InvokeOnMainThread(() =>
		{
			if (index < 0 || index >= (int)SearchResultArray.Count) return;
			SearchOverlayViewcontroller.SetSelectedIndex(index);
			Listener?.DidSelectResult(SearchResultArray[index]);
		});
		public void BackToRead() => InvokeOnMainThread(() => Listener?.BackToRead());
		/// <summary>The user closes the search screen.</summary>
		public void Close() => InvokeOnMainThread(() => Listener?.StopSearch());
	}
}
