// Stand-in for the phone's web view engine behind Xamarin.Forms WebView (as the Android renderer drives it): loads
// the source over HTTP, raising Navigating for the page and each redirect (a handler may cancel) and Navigated when
// done, and runs the page's scripts (Jint) so EvaluateJavaScriptAsync answers as the page would.
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jint;
using Xamarin.Forms;

namespace PhoneHost
{
    /// <summary>
    /// Unlike a real browser, the page gets no DOM. Only inline script blocks are run, and external
    /// scripts, styles and images are never fetched.
    /// </summary>
    sealed class WebBrowser
    {
        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        readonly WebView view;
        Engine page;
        int loads;

        WebBrowser(WebView view)
        {
            this.view = view;
            view.PropertyChanged += SourceChanged;
            ((IWebViewController)view).EvaluateJavaScriptRequested += Evaluate;
        }

        public static void Attach(WebView view)
        {
            var browser = new WebBrowser(view);
            if (view.Source != null)
                browser.Load();
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            var load = ++loads;
            switch (view.Source)
            {
                case UrlWebViewSource url:
                    _ = Open(url.Url, load);
                    break;
                case HtmlWebViewSource html:
                    Show(html.Html);
                    Navigated(html.BaseUrl ?? "about:blank", WebNavigationResult.Success);
                    break;
            }
        }

        async Task Open(string url, int load)
        {
            for (var hop = 0; hop < 10 && load == loads; hop++)
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                {
                    Navigated(url, WebNavigationResult.Failure);
                    return;
                }
                url = uri.AbsoluteUri;
                var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                ((IWebViewController)view).SendNavigating(navigating);
                if (navigating.Cancel)
                    return;
                HttpResponseMessage response;
                try { response = await Http.GetAsync(uri); }
                catch (HttpRequestException) { Navigated(url, WebNavigationResult.Failure); return; }
                if (load != loads)
                    return;
                if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null)
                {
                    url = new Uri(uri, response.Headers.Location).AbsoluteUri;
                    continue;
                }
                Show(await response.Content.ReadAsStringAsync());
                Navigated(url, WebNavigationResult.Success);
                return;
            }
        }

        void Show(string html)
        {
            page = new Engine();
            // Only window, navigator.userAgent and screen exist, with fixed values. Document,
            // location and timers are missing, so scripts that use them throw, and the error is
            // only traced.
            page.Execute("var window = this, navigator = { userAgent: 'Mozilla/5.0 (Linux; Android 13; Phone) AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36' }, screen = { colorDepth: 24, width: 360, height: 640 };");
            foreach (Match script in Regex.Matches(html ?? "", @"<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                try { page.Execute(script.Groups[1].Value); }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("script error: " + ex.Message, "WebView"); }
            }
        }

        void Navigated(string url, WebNavigationResult result) =>
            ((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, result));

        // Android hands back the value as JSON ("null" for undefined or a script error).
        Task<string> Evaluate(string script)
        {
            if (page == null)
                return Task.FromResult("null");
            try
            {
                page.SetValue("__script", script);
                var json = page.Evaluate("JSON.stringify(eval(__script))");
                return Task.FromResult(json.IsUndefined() ? "null" : json.AsString());
            }
            catch (Exception)
            {
                return Task.FromResult("null");
            }
        }
    }
}
