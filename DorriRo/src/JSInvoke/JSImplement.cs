using Xamarin.Forms;
using System.Diagnostics;
using DorriRo.Database.Models;
using DorriRo.Download;
using DorriRo.DeviceInfo;
using DorriRo.FileIO;
using DorriRo.LocalBook;
using System;
using System.Runtime.CompilerServices;
using Plugin.Connectivity;

namespace DorriRo.JSInvoke
{
	public class JSImplement
	{
	    LocalBookMgr localBookManager = LocalBookMgr.GetInstance;
	    
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void RegisterJSCallback (Action<string> callback)
		{
			JSHelper.CallBackFunc = callback;	
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void ClearJSCallback ()
		{
			JSHelper.CallBackFunc = null;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void DownloadBook (string dataValue)
		{
		    Debug.WriteLine ("[JS]DownloadBook");
		    string strCallBackfunctionName = JSDefines.strJSCallbackDownloadingProgressFuncName;
		    short sourceType = 0, compressedViewSupport = 0;
            string strIdentifier = "", strFileType = "", strDescription = "", strFullPath = "", strPurchaseUrl = "", strBorrowUrl = "",
                strDownloadURL = "", strImageURL = "", strMetaId = "";
		    try
		    {
                DownloadHelper.ParserDownloadingCallbackParams(dataValue, out sourceType, out compressedViewSupport, out strIdentifier, out strFileType, out strDescription, out strFullPath, out strPurchaseUrl, out strBorrowUrl, out strDownloadURL, out strImageURL, out strMetaId);
                if (!CrossConnectivity.Current.IsConnected)
                {
                    JSHelper.ObjectToJSCallbackWithDefaultParameters(strCallBackfunctionName, strIdentifier,
                        SourceType.Local, FileType.UnKnown, "", 0, 0, 0, 0, 0);
                    return;
                }
                DownloadMgr downloadManager = DownloadMgr.GetInstance;
                downloadManager.StartDownload(strIdentifier, strFileType, sourceType, compressedViewSupport,
                    strDescription, strFullPath, strPurchaseUrl, strBorrowUrl, strDownloadURL, strImageURL, strMetaId);
		    }
		    catch (Exception exception)
		    {
		        JSHelper.ObjectToJSCallbackWithDefaultParameters(strCallBackfunctionName, strIdentifier,
		            SourceType.Local, FileType.UnKnown, "", 0, 0, 0, 0, 0);
                #if DEBUG
                Debug.WriteLine(JSDefines.strErrorMessageDownloadBook + @":\r\n" + exception.StackTrace);
                #endif
		    }
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetBookStatus(string dataValue)
        {
            Debug.WriteLine("[JS]GetBookStatue");
            string strCallBackfuncName = JSDefines.strJSCallbackGetBookStatusFuncName;
            JSRequestGetReadingProgressOrBookStatusParams param = null;
            try
            {
                param = JsonHelper.ParseJson<JSRequestGetReadingProgressOrBookStatusParams>(dataValue);
                JSResultGetBookStatusFuncParams result = new JSResultGetBookStatusFuncParams()
                {
                    iDentifier = param.identifier,
                    status = (int)localBookManager.BookStatue(param.identifier)
                };
                JSHelper.ObjectToJSCallback(strCallBackfuncName, result);
            }
            catch (Exception exception)
            {
                #if DEBUG
                System.Diagnostics.Debug.WriteLine(JSDefines.strErrorMessageGetBookStatus + @":\r\n" + exception.StackTrace);
                #endif
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetReadingProgress(string dataValue)
        {
            Debug.WriteLine("[JS]GetReadingProgress");
            string strCallBackfuncName = JSDefines.strJSCallbackGetReadingProgressFuncName;
            JSRequestGetReadingProgressOrBookStatusParams param = null;
            try
            {
                param = JsonHelper.ParseJson<JSRequestGetReadingProgressOrBookStatusParams>(dataValue);

                localBookManager.JSGetBookReadingProgress(param.identifier);
            }
            catch (Exception exception)
            {
                #if DEBUG
                System.Diagnostics.Debug.WriteLine(JSDefines.strErrorMessageGetReadingProgress + @":\r\n" + exception.StackTrace);
                #endif
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenBook(string dataValue)
        {
            Debug.WriteLine("[JS]OpenBook");
            string iDentifier = "";
            try
            {
                JSRequestOpenBookParams param = JsonHelper.ParseJson<JSRequestOpenBookParams>(dataValue);
                if (param == null)
                {
                    return;
                }
                iDentifier = param.iDentifier;
                if (string.IsNullOrWhiteSpace(param.iDentifier))
                {
                    return;
                }

                LocalBookInfo bookInfo = localBookManager.QueryBookInfo(param.iDentifier);
                if (bookInfo == null)
                {
                    return;
                }
                if (bookInfo.SourceType == SourceType.Local)
                {
                    if (!DependencyService.Get<IFileIO>().IsFileExisted(bookInfo.CebxFullPath) &&
                        !DependencyService.Get<IFileIO>().IsFileExisted(bookInfo.CvxFullPath))
                    {
                        JSHelper.ObjectToJSCallbackWithDefaultParameters(JSDefines.strJSCallbackCloseBookFuncName,
                            param.iDentifier, SourceType.Local, FileType.UnKnown, "", 0, 0, 0, 0, 0);
                        return;
                    }
                }

                string directory = JSHelper.GetFormattedCvxTempDirectory(param.iDentifier);
                if (XftTransfer.GetFormattedCvxFile(bookInfo.CebxFullPath, bookInfo.CvxFullPath, bookInfo.CfxFullPath, param.iDentifier))
                {
                    JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackOpenFileFuncName, new DisplayContent(bookInfo.FileType, 0, directory));
                }
                else
                {
                    JSHelper.ObjectToJSCallbackWithDefaultParameters(JSDefines.strJSCallbackCloseBookFuncName,
                        param.iDentifier, SourceType.Local, FileType.UnKnown, "", 0, 0, 0, 0, 0);
                    return;
                }
                localBookManager.UpdateBookOpenDate(param.iDentifier);
                localBookManager.OpenBook(param.iDentifier);
            }
            catch (Exception exception)
            {
                JSHelper.ObjectToJSCallbackWithDefaultParameters(JSDefines.strJSCallbackCloseBookFuncName,
                    iDentifier, SourceType.Local, FileType.UnKnown, "", 0, 0, 0, 0, 0);
                #if DEBUG
                Debug.WriteLine(JSDefines.strErrorMessageOpenBook + @":\r\n" + exception.StackTrace);
                #endif
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void DeleteBook (string dataValue)
        {
            Debug.WriteLine ("[JS]DeleteBook");
            try
            {
                JSRequestDeleteBookParams param = JsonHelper.ParseJson<JSRequestDeleteBookParams>(dataValue);
                localBookManager.DeleteBook(param.identifier);
            }
            catch (Exception exception)
            {
                #if DEBUG
                System.Diagnostics.Debug.WriteLine(JSDefines.strErrorMessageDeleteBook + @":\r\n" + exception.StackTrace);
                #endif
            }
            return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetAllLocalBookInformation(string dataValue)
        {
            Debug.WriteLine("[JS]GetAllLocalBookInformation");
            try
            {
                JSCallbackGetAllLocalBookInformation result = new JSCallbackGetAllLocalBookInformation();
                result.totalBooks = localBookManager.QueryBooks(null, out result.bookInformationArray);
                if (result.totalBooks > 0)
                {
                    JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackGetAllBookInformationFuncName, result);
                }
            }
            catch (Exception exception)
            {
                #if DEBUG
                System.Diagnostics.Debug.WriteLine(JSDefines.strErrorMessageGetAllLocalBookInformation + @":\r\n" + exception.StackTrace);
                #endif
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetBookInformation(string dataValue)
        {
            Debug.WriteLine("[JS]GetBookInformation");
            string strCallBackFuncName = JSDefines.strJSCallbackGetBookInformationFuncName;
            JSRequestGetBookInformationParams param = null;
            try
            {
                param = JsonHelper.ParseJson<JSRequestGetBookInformationParams>(dataValue);
                LocalBookInfo bookInfo = localBookManager.QueryBookInfo(param.identifier);
                if (bookInfo == null)
                {
                    return;
                }
                int status = (int)localBookManager.BookStatue(param.identifier);
                JSResultGetBookInformationParams result = new JSResultGetBookInformationParams()
                {
                    iDentifier = bookInfo.Identifier,
                    bookTitle = bookInfo.BookTitle,
                    status = status
                };
                JSHelper.ObjectToJSCallback(strCallBackFuncName, result);
            }
            catch (Exception ex)
            {
                #if DEBUG
                System.Diagnostics.Debug.WriteLine(JSDefines.strErrorMessageGetBookInformation + @":\r\n" + ex.StackTrace);
                #endif
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenWifiTransmitter(string dataValue)
        {
            Debug.WriteLine("[JS]OpenWifiTransmitter");
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackOpenWifiTransmitterFuncName, new { _bool = false });
                    return;
                }
                App.Restart();
                App.Current.MainPage.Navigation.PushAsync(new Xaml.WifiTransmitterPage(), true);
                JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackOpenWifiTransmitterFuncName, new { _bool = true });
            }
            catch (Exception exception)
            {
                #if DEBUG
                Debug.WriteLine(JSDefines.strErrorMessageOpenWifiTransmitter + @":\r\n" + exception.StackTrace);
                #endif
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void OpenFileManager (string dataValue)
		{
            Debug.WriteLine ("[JS]OpenFileManager");
		    try
		    {
                if (DrmHelper.OpenFileManager ())
                {
                    JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackOpenFileManagerFuncName, new { _bool = true });
                }
                else
                {
                    JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackOpenFileManagerFuncName, new { _bool = false });
                }
		    }
		    catch (Exception exception)
		    {
		        #if DEBUG
		        Debug.WriteLine(JSDefines.strErrorMessageOpenFileManager + @":\r\n" + exception.StackTrace);
		        #endif
		    }
		}

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void OpenImagePicker(string dataValue)
        {
            Debug.WriteLine ("[JS]OpenImagePicker");
            ImagePicker.GetInstance.PickImage();
        }

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void SetUserId (string dataValue)
		{
		    Debug.WriteLine ("[JS]SetUserId");
		    try
		    {
		        JSRequestSetUserIdParams param = JsonHelper.ParseJson<JSRequestSetUserIdParams>(dataValue);
		        Login.InformationMgr.UserId = param.userId;
		        Login.InformationMgr.Update();
		    }
		    catch (Exception exception)
		    {
		        Debug.WriteLine("set user id error!" + @":\r\n" + exception.StackTrace);
		    }
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void GetWifiState (string dataValue)
		{
		    Debug.WriteLine ("[JS]GetWifiState");
            string strCallBackfuncName = JSDefines.strJSCallbackGetWifiStateFuncName;
		    JSResultGetWifiStateFuncParams result = new JSResultGetWifiStateFuncParams()
		    {
		        _bool = CrossConnectivity.Current.IsConnected
		    };
            JSHelper.ObjectToJSCallback(strCallBackfuncName, result);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void RenewBook (string dataValue)
		{
		    Debug.WriteLine("[JS]RenewBook");
		    try
		    {
		        JSRequestRenewBookParams param = JsonHelper.ParseJson<JSRequestRenewBookParams>(dataValue);
                DownloadMgr.GetInstance.RenewBook(param.identifier);
		    }
		    catch (Exception exception)
		    {
                JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackRenewBookFuncName, new { _bool = false });
                #if DEBUG
                Debug.WriteLine(JSDefines.strErrorMessageRenewBook + @":\r\n" + exception.StackTrace);
                #endif
		    }
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public void ReturnBook (string dataValue)
		{
		    Debug.WriteLine("[JS]ReturnBook");
		    try
		    {
		        JSRequestReturnBookParams param = JsonHelper.ParseJson<JSRequestReturnBookParams>(dataValue);
                DownloadMgr.GetInstance.ReturnBook(param.identifier);
		    }
		    catch (Exception exception)
		    {
                JSHelper.ObjectToJSCallbackWithDefaultParameters(JSDefines.strJSCallbackReturnBookFuncName, "", 0, false);
                #if DEBUG
                Debug.WriteLine(JSDefines.strErrorMessageReturnBook + @":\r\n" + exception.StackTrace);
                #endif
		    }
            return;
		}

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void SetBaseUrl(string keyValue, string dataValue)
        {
            Debug.WriteLine("[JS]SetBaseUrl");
            try
            {
                if (dataValue == "")
                {
                    return;
                }
                JSRequestSetBaseUrlParams param = JsonHelper.ParseJson<JSRequestSetBaseUrlParams>(dataValue);
                if (param.url != "")
                {
                    JSImplementDefines.BaseUrl = param.url;
                }
            }
            catch (Exception exception)
            {
                #if DEBUG
                Debug.WriteLine(JSDefines.strErrorMessageDownloadBook + @":\r\n" + exception.StackTrace);
                #endif
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async void CleanAllCache(string dataValue)
        {
            Debug.WriteLine("[JS]CleanAllCache");
            string strCallBackFuncName = JSDefines.strJSCallbackCleanAllCacheFuncName;
            try
            {
                if (!DrmHelper.IsFolderExisted(JSDefines.FullPathCacheDirectory))
                {
                    JSHelper.ObjectToJSCallback(strCallBackFuncName, new
                    {
                        status = 1
                    });
                }
                else 
                {
                    if (DrmHelper.IsFolderExisted(JSDefines.FullPathCacheDirectory))
                    {
                        await DrmHelper.DeleteFolder(JSDefines.FullPathCacheDirectory);
                        JSHelper.ObjectToJSCallback(strCallBackFuncName, new
                        {
                            status = 1
                        });
                    }
                    else
                    {
                        JSHelper.ObjectToJSCallback(strCallBackFuncName, new
                        {
                            status = 0
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackCleanAllCacheFuncName, new
                {
                    status = 0
                });
                #if DEBUG
                Debug.WriteLine(JSDefines.strErrorMessageCleanAllCache + @":\r\n" + exception.StackTrace);
                #endif
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async void GetCacheSize(string dataValue)
        {
            Debug.WriteLine("[JS]GetCacheSize");
            string strCallBackfuncName = JSDefines.strJSCallbackGetCacheSizeFuncName;
            try
            {
                double size = 0;
                if (DrmHelper.IsFolderExisted(JSDefines.FullPathCacheDirectory))
                {
                    size = await DrmHelper.GetFolderSize(JSDefines.FullPathCacheDirectory);
                    JSHelper.ObjectToJSCallback(strCallBackfuncName, new 
                    {
                        status = 1,
                        cacheSize = DrmHelper.FormatDataValue(size)
                    });
                }
                else
                {
                    JSHelper.ObjectToJSCallback(strCallBackfuncName, new
                    {
                        status = 1,
                        cacheSize = "0KB"
                    });
                }
            }
            catch (Exception exception)
            {
                JSHelper.ObjectToJSCallback(JSDefines.strJSCallbackGetCacheSizeFuncName, new
                {
                    status = 0,
                    cacheSize = "0KB"
                });
                #if DEBUG
                Debug.WriteLine(JSDefines.strErrorMessageGetCacheSize + @":\r\n" + exception.StackTrace);
                #endif
            }
        }
    }
}
