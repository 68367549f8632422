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
	// @interface PrivoVanSetting :  NSObject
	[BaseType(typeof(NSObject))]
	interface PrivoVanSetting {
		
		// +(void)setDataBase:(void*)database lock:(NSLock *)lock;
		[Static]
		[Export ("setDataBase:lock:")]
		void SetDataBase (nint database, NSLock @lock);

		
		// +(void)setCatalogFilePath:(NSString *)directory;
		[Static]
		[Export ("setCatalogFilePath:")]
		void SetCatalogFilePath (string directory);
		
		// + (void)setAnsiFont:(NSString *)fontName withPath:(NSString *)fontPath;
		[Static]
		[Export ("setAnsiFont:withPath:")]
		void SetAnsiFont (string fontName, string fontPath);
		
		// +(void)setGBKFont:(NSString *)fontName withPath:(NSString *)fontPath;
		[Static]
		[Export ("setGBKFont:withPath:")]
		void SetGBKFont (string fontName, string fontPath);
		
		// +(void)setMagicGlassImagePath:(NSString*)path;
		[Static]
		[Export ("setMagicGlassImagePath:")]
		void SetMagicGlassImagePath (string path);
		
		// +(void)setSelectTextImagePath:(NSString *)path;
		[Static]
		[Export ("setSelectTextImagePath:")]
		void SetSelectTextImagePath (string path);
		
		// +(void)setSharedEnabled:(BOOL)enable;
		[Static]
		[Export ("setSharedEnabled:")]
		void SetSharedEnabled (bool enable);
		
		// +(void)setHyphenationLanguage:(PrivovanHyphenationLang)type;
		[Static]
		[Export ("setHyphenationLanguage:")]
		void SetHyphenationLanguage (PrivovanHyphenationLang type);
		
		// +(void)setBlankLineStrategyType:(PrivovanBlanklineStrategy)type;
		[Static]
		[Export ("setBlankLineStrategyType:")]
		void SetBlankLineStrategyType (PrivovanBlanklineStrategy type);
		
		// +(void)setHighlightStyle:(PrivoVanAnnObjectStyle)style;
		[Static]
		[Export ("setHighlightStyle:")]
		void SetHighlightStyle (PrivoVanAnnObjectStyle style);
		
		// +(void)setUnderlineStyle:(PrivoVanAnnObjectStyle)style;
		[Static]
		[Export ("setUnderlineStyle:")]
		void SetUnderlineStyle (PrivoVanAnnObjectStyle style);
		
		// +(void)setDeletelineStyle:(PrivoVanAnnObjectStyle)style;
		[Static]
		[Export ("setDeletelineStyle:")]
		void SetDeletelineStyle (PrivoVanAnnObjectStyle style);
		
		// +(void)setFreehandStyle:(PrivoVanAnnObjectStyle)style;
		[Static]
		[Export ("setFreehandStyle:")]
		void SetFreehandStyle (PrivoVanAnnObjectStyle style);
		
		// +(void)setAnimationType:(PrivovanPageAnimation)type;
		[Static]
		[Export ("setAnimationType:")]
		void SetAnimationType (PrivovanPageAnimation type);

		// +(void)setTextAlginType:(PrivovanTextAlign)type;
		[Static]
		[Export ("setTextAlginType:")]
		void SetTextAlginType (PrivovanTextAlign type);
		
		// +(void)setViewLayout:(PrivovanViewLayout)type;
		[Static]
		[Export ("setViewLayout:")]
		void SetViewLayout (PrivovanViewLayout type);
		
		// +(void)setViewBoundryRect:(CGRect)rect;
		[Static]
		[Export ("setViewBoundryRect:")]
		void SetViewBoundryRect (CGRect rect);

		// +(void)setBackground:(PrivoVanViewBackground *)viewBackground;
		[Static]
		[Export ("setBackground:")]
		void SetBackground (PrivoVanViewBackground viewBackground);

		// +(void)setViewDirectionReverse:(BOOL)isReverse;
		[Static]
		[Export ("setViewDirectionReverse:")]
		void SetViewDirectionReverse (bool isReverse);
		
		// +(void)setViewPressPageLeftEnabled:(BOOL)enable;
		[Static]
		[Export ("setViewPressPageLeftEnabled:")]
		void SetViewPressPageLeftEnabled (bool enable);
		
		// +(void)setViewHorizontalEnabled:(BOOL)enable;
		[Static]
		[Export ("setViewHorizontalEnabled:")]
		void SetViewHorizontalEnabled (bool enable);
		
		// +(void)setViewVerticalEnabled:(BOOL)enable;
		[Static]
		[Export ("setViewVerticalEnabled:")]
		void SetViewVerticalEnabled (bool enable);
		
		// +(void)setViewDegree:(double)degree;
		[Static]
		[Export ("setViewDegree:")]
		void SetViewDegree (nfloat degree);
		
		// +(void)setViewScale:(double)dScale;
		[Static]
		[Export ("setViewScale:")]
		void SetViewScale (nfloat dScale);
		
		// +(void)setViewDegreeByGesture:(BOOL)enable;
		[Static]
		[Export ("setViewDegreeByGesture:")]
		void SetViewDegreeByGesture (bool enable);

		// +(void)setParaSpacing:(double)value;
		[Static]
		[Export ("setParaSpacing:")]
		void SetParaSpacing (nfloat value);
		
		// +(void)setFirstLineIndent:(double)value;
		[Static]
		[Export ("setFirstLineIndent:")]
		void SetFirstLineIndent (nfloat value);
		
		// +(void)setLineSpacing:(double)value;
		[Static]
		[Export ("setLineSpacing:")]
		void SetLineSpacing (nfloat value);
		
		// +(void)setPagesBreakEnable:(BOOL)enable;
		[Static]
		[Export ("setPagesBreakEnable:")]
		void SetPagesBreakEnable (bool enable);

		// +(void)setPagesBreakInfo:(NSArray *)info;
		[Static]
		[Export ("setPagesBreakInfo:")]
		void SetPagesBreakInfo (NSObject[] info);
	}

	// @interface PrivoVanViewBackground : NSObject
	[BaseType(typeof(NSObject))]
	interface PrivoVanViewBackground {
		// -(void)setBacgroundImage:(UIImage *)image;
		[Export ("setBacgroundImage:", ArgumentSemantic.Retain)]
		UIImage BacgroundImage { set; }
		
		// -(void)setTextColor:(UIColor *)textColor;
		[Export ("setTextColor:", ArgumentSemantic.Retain)]
		UIColor TextColor { set; }
		
		// -(void)setBacgroundColor:(UIColor *)backgroundColor;
		[Export ("setBacgroundColor:", ArgumentSemantic.Retain)]
		UIColor BacgroundColor { set; }
		
		// -(void)setIsNightMode:(BOOL)isNight;
		[Export ("setIsNightMode:")]
		bool IsNightMode { set; }
		
		// -(void)setIsStretch:(BOOL)isStretch;
		[Export ("setIsStretch:")]
		bool IsStretch { set; }
	}
}
