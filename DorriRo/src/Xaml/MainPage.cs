using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using DorriRo.FileIO;
using DorriRo.JSInvoke;

namespace DorriRo.Xaml
{
    /// <summary>
    /// The web page's host. The page calls native code by navigating to
    /// JSDefines.JavaScriptFunction_iOS + "Method data"; the navigation is cancelled and the data
    /// handed to that JSImplement method. Results come back as scripts the WebView evaluates.
    /// </summary>
    public class MainPage : ContentPage
    {
        readonly JSImplement jsImplement = new JSImplement();

        public WebView WebView { get; } = new WebView();

        public MainPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Content = WebView;
            WebView.Navigating += OnNavigating;
            jsImplement.RegisterJSCallback(WebView.Eval);
        }

        void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url == null || !e.Url.StartsWith(JSDefines.JavaScriptFunction_iOS))
            {
                return;
            }
            e.Cancel = true;
            string call = Uri.UnescapeDataString(e.Url.Substring(JSDefines.JavaScriptFunction_iOS.Length));
            int split = call.IndexOfAny(new[] { ' ', '?' });
            string method = split < 0 ? call : call.Substring(0, split);
            string data = split < 0 ? "" : call.Substring(split + 1);
            MethodInfo target = typeof(JSImplement).GetMethod(method);
            if (target == null || target.GetParameters().Any(p => p.ParameterType != typeof(string)))
            {
                return;
            }
            // SetBaseUrl(keyValue, dataValue) gets the method name as its key.
            target.Invoke(jsImplement, target.GetParameters().Length == 2 ? new object[] { method, data } : new object[] { data });
        }
    }

    /// <summary>
    /// Receives books over Wi-Fi while it is shown.
    /// </summary>
    public class WifiTransmitterPage : ContentPage
    {
        public WifiTransmitterPage()
        {
            Title = "Wi-Fi";
            Content = new Label { Text = "Wi-Fi transfer" };
            DependencyService.Get<IFileWifiTransmitter>().StartFileWifiTransmitter();
        }
    }
}
