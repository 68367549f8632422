using System;

using Foundation;
using CoreFoundation;
using ObjCRuntime;
using UIKit;
using Security;
using CoreImage;
using CoreGraphics;
using CoreText;
using CoreAnimation;
using CoreLocation;
using CoreMedia;
using AVFoundation;

namespace PrivoVan.iOS
{
	// @interface PrivoVanScene :  NSObject <PrivoVanSceneDelegate>
	[BaseType(typeof(NSObject))]
	interface PrivoVanScene : IPrivoVanSceneDelegate {
		
		// -(void)setResponder:(UIViewController *)responder;
		[Export ("setResponder:")]
		void SetResponder(UIViewController responder);
		
		// -(void)setDelegate:(id)value;
		[Export ("setDelegate:", ArgumentSemantic.Assign)]
		NSObject WeakDelegate { set; }

		// Strongly typed wrapper around WeakDelegate.
		// This allows the user to easily set this to a subclass of the actual Delegate protocol
		[Wrap ("WeakDelegate")]
		PrivoVanSceneDelegate Delegate { set; }
		
		// -(void)setPrivoVanViewFrame:(CGRect)frame;
		[Export ("setPrivoVanViewFrame:")]
		void SetPrivoVanViewFrame (CGRect frame);
		
		// -(void)close;
		[Export ("close")]
		void Close ();

		// -(void)updateView;
		[Export ("updateView")]
		void UpdateView ();
		
		// -(void)updateViewWithoutDrawing;
		[Export ("updateViewWithoutDrawing")]
		void UpdateViewWithoutDrawing ();

		// -(IBAction)drawMenuItem:(id)sender;
		[Export ("drawMenuItem:")]
		void DrawMenuItem (NSObject sender);
		
		// -(IBAction)noteMenuItem:(id)sender;
		[Export ("noteMenuItem:")]
		void NoteMenuItem (NSObject sender);
		
		// - (IBAction)crosslineMenuItem:(id)sender;
		[Export ("crosslineMenuItem:")]
		void CrosslineMenuItem (NSObject sender);
		
		// -(IBAction)underlineMenuItem:(id)sender;
		[Export ("underlineMenuItem:")]
		void UnderlineMenuItem (NSObject sender);
		
		// -(IBAction)copyTextMenuItem:(id)sender;
		[Export ("copyTextMenuItem:")]
		void CopyTextMenuItem (NSObject sender);
		
		// -(IBAction)selectAllTextItem:(id)sender;
		[Export ("selectAllTextItem:")]
		void SelectAllTextItem (NSObject sender);
		
		// -(IBAction)annMenuItem:(id)sender;
		[Export ("annMenuItem:")]
		void AnnMenuItem (NSObject sender);
		
		// -(IBAction)backMainMenuItem:(id)sender;
		[Export ("backMainMenuItem:")]
		void BackMainMenuItem (NSObject sender);
		// -(IBAction)highlightMenuItem:(id)sender;
		[Export ("highlightMenuItem:")]
		void HighlightMenuItem (NSObject sender);
		
		// -(void)didTurnPage;
		[Export ("didTurnPage")]
		void DidTurnPage ();
		
		// -(void)processingCatalog:(double)percent;
		[Export ("processingCatalog:")]
		void ProcessingCatalog (nfloat percent);
		// - (void)completedCatalog;
		[Export ("completedCatalog")]
		void CompletedCatalog ();
		
		// -(void)cancelGenerateCatalog;
		[Export ("cancelGenerateCatalog")]
		void CancelGenerateCatalog ();
		
		// -(void)deleteCatalog;
		[Export ("deleteCatalog")]
		void DeleteCatalog ();
		
		// -(void)singleTap:(CGPoint)pt;
		[Export ("singleTap:")]
		void SingleTap (CGPoint pt);
		
		// -(void)doubleTap:(CGPoint)pt;
		[Export ("doubleTap:")]
		void DoubleTap (CGPoint pt);
		
		// -(void)didSelectedAnnotationViewController;
		[Export ("didSelectedAnnotationViewController")]
		void DidSelectedAnnotationViewController ();
		
		// -(void)popAnnotationViewController;
		[Export ("popAnnotationViewController")]
		void PopAnnotationViewController ();
		
		// -(void)didAnnotated:(PrivoVanAnnType)type;
		[Export ("didAnnotated:")]
		void DidAnnotated (nint type);
		
		// -(void)touchMovingHorizontal:(int)count withPoints:(NSMutableArray *)array;
		[Export ("touchMovingHorizontal:withPoints:")]
		void TouchMovingHorizontal (nint count, NSMutableArray array);
		
		// -(void)touchMovingVertical:(int)count withPoints:(NSMutableArray *)array;
		[Export ("touchMovingVertical:withPoints:")]
		void TouchMovingVertical (nint count, NSMutableArray array);
		
		// -(void)highlightPosition:(NSMutableDictionary*)pos;
		[Export ("highlightPosition:")]
		void HighlightPosition (NSMutableDictionary pos);
		
		// -(void)getPosfromPercent:(double)percent toPos:(NSMutableDictionary*)pos;
		[Export ("getPosfromPercent:toPos:")]
		void GetPosfromPercent (nfloat percent, NSMutableDictionary pos);
		
		// -(void)getPosfromPagesInfo:(NSArray *)pages toPos:(NSMutableDictionary *)pos;
		[Export ("getPosfromPagesInfo:toPos:")]
		void GetPosfromPagesInfo (NSObject[] pages, NSMutableDictionary pos);
		
		// -(void)getCurrentPosition:(NSMutableDictionary *)pos;
		[Export ("getCurrentPosition:")]
		void GetCurrentPosition (NSMutableDictionary pos);
		
		// -(void)gotoPosition:(NSMutableDictionary *)pos;
		[Export ("gotoPosition:")]
		void GotoPosition (NSMutableDictionary pos);
		
		// -(void)setDocStrategy:(PrivovanDocStrategy)strategy;
		[Export ("setDocStrategy:")]
		void SetDocStrategy (PrivovanDocStrategy strategy);
		
		// -(void)switchStrategy;
		[Export ("switchStrategy")]
		void SwitchStrategy ();
		
		// -(void)changedStrategy;
		[Export ("changedStrategy")]
		void ChangedStrategy ();
		
		// -(void)setCopyEnabled:(BOOL)enabled;
		[Export ("setCopyEnabled:")]
		void SetCopyEnabled (bool enabled);
		
		// -(void)setSelectionEnabled:(BOOL)enabled;
		[Export ("setSelectionEnabled:")]
		void SetSelectionEnabled (bool enabled);
		
		// -(void)setSearchingEnabled:(BOOL)enabled;
		[Export ("setSearchingEnabled:")]
		void SetSearchingEnabled (bool enabled);
		
		// -(void)searchingFor:(NSMutableDictionary*)pos;
		[Export ("searchingFor:")]
		void SearchingFor (NSMutableDictionary pos);
		
		// -(void)stopSearching;
		[Export ("stopSearching")]
		void StopSearching ();
		
		// -(void)setDictionaryEnabled:(BOOL)enabled;
		[Export ("setDictionaryEnabled:")]
		void SetDictionaryEnabled (bool enabled);
		
		// -(void)setAnnotationEnabled:(BOOL)Enabled;
		[Export ("setAnnotationEnabled:")]
		void SetAnnotationEnabled (bool Enabled);
		
		// -(void)setSharedEnabled:(BOOL)enabled;
		[Export ("setSharedEnabled:")]
		void SetSharedEnabled (bool enabled);
		
		// -(void)setDoubleTapZoomInEnabled:(BOOL)enabled;
		[Export ("setDoubleTapZoomInEnabled:")]
		void SetDoubleTapZoomInEnabled (bool enabled);
		
		// -(void)getAnnotationfromPage:(int)pageNumber toArray:(NSMutableArray*)array;
		[Export ("getAnnotationfromPage:toArray:")]
		void GetAnnotationfromPage (nint pageNumber, NSMutableArray array);
		
		// -(void)deleteBookMark:(int)index;
		[Export ("deleteBookMark:")]
		void DeleteBookMark (nint index);
		
		// -(void)editingBookMarkOldTitle:(NSString*)oldTitle withIndex:(int)nIndex;
		[Export ("editingBookMarkOldTitle:withIndex:")]
		void EditingBookMarkOldTitle (string oldTitle, nint nIndex);
		
		// -(void)writeBookMarks:(NSMutableArray*)array;
		[Export ("writeBookMarks:")]
		void WriteBookMarks (NSMutableArray array);
		
		// -(void)setCropsInfo:(PrivoVanCropsInfo*)info;
		[Export ("setCropsInfo:")]
		void SetCropsInfo (PrivoVanCropsInfo info);
		
		// -(void)startGenerateCatalog;
		[Export ("startGenerateCatalog")]
		void StartGenerateCatalog ();
		
		// -(void)startProcessPagesBreak;
		[Export ("startProcessPagesBreak")]
		void StartProcessPagesBreak ();
		
		// -(void)cancelProcessPagesBreak;
		[Export ("cancelProcessPagesBreak")]
		void CancelProcessPagesBreak ();
		
		// -(void)cleanCacheData;
		[Export ("cleanCacheData")]
		void CleanCacheData ();
		
		// +(void)destroy:(PrivoVanScene *)doc;
		[Static]
		[Export ("destroy:")]
		void Destroy (PrivoVanScene doc);

		// -(void)didClosedDoc;
		[Export ("didClosedDoc")]
		void DidClosedDoc ();
	}
}
