using System;
using Foundation;
using CoreGraphics;
using UIKit;

namespace PrivoVan.iOS
{
	// @interface PrivoVanSceneDelegate :  NSObject <PrivoVanSceneDelegate>
	[BaseType(typeof(NSObject))]
	[Model]
	[Protocol]
	interface PrivoVanSceneDelegate : IPrivoVanSceneDelegate {

		// -(void)didTurnPage;
		[Export ("didTurnPage")]
		[Override]
		void DidTurnPage ();

		// -(void)singleTap:(CGPoint)pt;
		[Export ("singleTap:")]
		[Override]
		void SingleTap (CGPoint pt);
		
		// -(void)doubleTap:(CGPoint)pt;
		[Export ("doubleTap:")]
		void DoubleTap (CGPoint pt);
		
		// -(void)didSelectedAnnotationViewController;
		[Export ("didSelectedAnnotationViewController")]
		void DidSelectedAnnotationViewController ();
		
		// -(void)popAnnotationViewController;
		[Export ("popAnnotationViewController")]
		[Override]
		void PopAnnotationViewController ();
		
		// -(void)didAnnotated:(PrivoVanAnnType)type;
		[Export ("didAnnotated:")]
		[Override]
		void DidAnnotated (nint type);
		
		// -(void)touchMovingHorizontal:(int)count withPoints:(NSMutableArray *)array;
		[Export ("touchMovingHorizontal:withPoints:")]
		void TouchMovingHorizontal (nint count, NSMutableArray array);
		
		// -(void)touchMovingVertical:(int)count withPoints:(NSMutableArray *)array;
		[Export ("touchMovingVertical:withPoints:")]
		void TouchMovingVertical (nint count, NSMutableArray array);
		
		// -(void)changedStrategy;
		[Export ("changedStrategy")]
		[Override]
		void ChangedStrategy ();
		
		// -(void)processingCatalog:(double)percent;
		[Export ("processingCatalog:")]
		void ProcessingCatalog (nfloat percent);
		
		// -(void)completedCatalog;
		[Export ("completedCatalog")]
		void CompletedCatalog ();
		
		// -(void)didClosedDoc;
		[Export ("didClosedDoc")]
		void DidClosedDoc ();
	}
}
