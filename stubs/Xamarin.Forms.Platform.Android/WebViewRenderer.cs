// Stands in for Xamarin.Forms.Platform.Android's WebViewRenderer and the Android WebView behind it: loads pages over HTTP with the CookieManager's cookies, raises Navigating/Navigated, and lets the user fill and submit forms and follow links.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Android.Emulator;
using Android.Webkit;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class WebViewRenderer : IWebViewDelegate
    {
        static readonly ConditionalWeakTable<WebView, WebViewRenderer> Renderers = new ConditionalWeakTable<WebView, WebViewRenderer>();
        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });

        readonly WebView mElement;
        readonly Phone mPhone = Phone.Current;
        IHtmlDocument mDocument = new HtmlParser().ParseDocument("");

        WebViewRenderer(WebView element) { mElement = element; }

        internal static void Attach(WebView element)
        {
            if (Renderers.TryGetValue(element, out _)) return;
            var renderer = new WebViewRenderer(element);
            Renderers.Add(element, renderer);
            element.PropertyChanged += (s, e) => { if (e.PropertyName == WebView.SourceProperty.PropertyName) renderer.Load(); };
            ((IWebViewController)element).ReloadRequested += (s, e) => renderer.Load();
            renderer.Load();
        }

        /// <summary>The renderer of a shown web view; null before it is shown.</summary>
        public static WebViewRenderer Of(WebView element) => Renderers.TryGetValue(element, out var r) ? r : null;

        /// <summary>The address of the loaded page.</summary>
        public string Url { get; private set; }

        /// <summary>The loaded page's text.</summary>
        public string Text => mPhone.Run(() => mDocument.Body?.TextContent ?? "");

        void Load() => AndroidPlatformServices.Post(mPhone, () => mElement.Source?.Load(this));

        public void LoadUrl(string url) => Navigate(HttpMethod.Get, url, null);

        public void LoadHtml(string html, string baseUrl)
        {
            Show(baseUrl, html);
            mElement.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, mElement.Source, baseUrl, WebNavigationResult.Success));
        }

        void Show(string url, string html)
        {
            Url = url;
            // The page is only parsed: no script runs and no stylesheet or image is fetched,
            // unlike in an Android WebView.
            mDocument = new HtmlParser().ParseDocument(html ?? "");
        }

        /// <summary>Goes to the address, following redirects; every GET step is offered to Navigating first, which may cancel it.</summary>
        async void Navigate(HttpMethod method, string url, HttpContent body)
        {
            for (var hop = 0; hop < 10; hop++)
            {
                if (method == HttpMethod.Get)
                {
                    var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                    mElement.SendNavigating(args);
                    if (args.Cancel) return;
                }
                HttpResponseMessage response;
                try
                {
                    var request = new HttpRequestMessage(method, url) { Content = body };
                    if (CookieManager.Instance.GetCookie(url) is string cookie) request.Headers.Add("Cookie", cookie);
                    response = await Http.SendAsync(request);
                }
                catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException)
                {
                    mElement.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, mElement.Source, url, WebNavigationResult.Failure));
                    return;
                }
                if (response.Headers.TryGetValues("Set-Cookie", out var cookies))
                    foreach (var c in cookies) CookieManager.Instance.SetCookie(url, c);
                if ((int)response.StatusCode / 100 == 3 && response.Headers.Location is Uri location)
                {
                    url = location.IsAbsoluteUri ? location.OriginalString : new Uri(new Uri(url), location).AbsoluteUri;
                    (method, body) = (HttpMethod.Get, null);
                    continue;
                }
                // Like a browser, an error status still shows the page the server sent.
                Show(url, await response.Content.ReadAsStringAsync());
                mElement.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, mElement.Source, url,
                    response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure));
                return;
            }
        }

        /// <summary>The page as the screen shows it: headings and paragraphs, links and buttons to tap, inputs to type into.</summary>
        internal void Describe(List<ScreenItem> items)
        {
            // Only these tags reach the screen, so text in a div or span, a select list, a
            // checkbox or a radio button is neither shown nor usable, as it would be in an Android
            // WebView.
            foreach (var e in mDocument.Body?.QuerySelectorAll("h1,h2,h3,h4,h5,h6,p,li,a,button,input,textarea") ?? Enumerable.Empty<IElement>())
            {
                var text = e.TextContent.Trim();
                switch (e)
                {
                    case IHtmlAnchorElement link:
                        items.Add(new ScreenItem { Line = "[" + text + "]", Text = text, Tap = () => Navigate(HttpMethod.Get, Resolve(link.GetAttribute("href")), null) });
                        break;
                    case IHtmlButtonElement button when button.Type == "submit" && button.Form != null:
                        items.Add(new ScreenItem { Line = "[" + text + "]", Text = text, Tap = () => Submit(button.Form, button) });
                        break;
                    case IHtmlInputElement input when input.Type == "submit" && input.Form != null:
                        items.Add(new ScreenItem { Line = "[" + input.Value + "]", Text = input.Value, Tap = () => Submit(input.Form, input) });
                        break;
                    case IHtmlInputElement input when input.Type is not ("hidden" or "button" or "checkbox" or "radio"):
                        items.Add(new ScreenItem
                        {
                            Line = "«" + (input.Value == "" ? input.Placeholder : input.Type == "password" ? new string('•', input.Value.Length) : input.Value) + "»",
                            Text = input.Value, Field = input.Placeholder ?? input.Name, Type = t => input.Value = t,
                        });
                        break;
                    case IHtmlTextAreaElement area:
                        items.Add(new ScreenItem { Line = "«" + (area.Value == "" ? area.Placeholder : area.Value) + "»", Text = area.Value, Field = area.Placeholder ?? area.Name, Type = t => area.Value = t });
                        break;
                    case IHtmlElement block when block.LocalName is not ("button" or "input") && text != "" && block.QuerySelector("a") == null:
                        items.Add(new ScreenItem { Line = text, Text = text });
                        break;
                }
            }
        }

        string Resolve(string address) => new Uri(new Uri(Url), address ?? "").AbsoluteUri;

        /// <summary>Sends the form's fields (and the pressed button's name) as a browser does.</summary>
        void Submit(IHtmlFormElement form, IHtmlElement submitter)
        {
            var fields = new List<KeyValuePair<string, string>>();
            foreach (var e in form.Elements)
            {
                var name = e.GetAttribute("name");
                if (string.IsNullOrEmpty(name)) continue;
                switch (e)
                {
                    case IHtmlInputElement input when input.Type is "submit" or "button":
                        if (input == submitter) fields.Add(new(name, input.Value));
                        break;
                    case IHtmlInputElement input when input.Type is "checkbox" or "radio":
                        if (input.IsChecked) fields.Add(new(name, input.Value));
                        break;
                    case IHtmlInputElement input:
                        fields.Add(new(name, input.Value));
                        break;
                    case IHtmlTextAreaElement area:
                        fields.Add(new(name, area.Value));
                        break;
                    case IHtmlButtonElement button when button == submitter:
                        fields.Add(new(name, button.Value));
                        break;
                }
            }
            var action = Resolve(form.GetAttribute("action"));
            var content = new FormUrlEncodedContent(fields);
            if (form.Method?.ToLowerInvariant() == "post") Navigate(HttpMethod.Post, action, content);
            else Navigate(HttpMethod.Get, new UriBuilder(action) { Query = content.ReadAsStringAsync().Result }.Uri.AbsoluteUri, null);
        }
    }
}
