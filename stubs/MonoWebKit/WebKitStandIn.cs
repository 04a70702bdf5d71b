// A stand-in for a page engine, written for this program's tests and tries under Mono.
// Mono's System.Windows.Forms.WebBrowser has no page engine of its own here; with
// MONO_BROWSER_ENGINE=webkit it loads this assembly (mono-webkit, type Mono.WebKit.WebBrowser).
// It renders nothing. It fetches each page with HttpWebRequest (so http_proxy applies), keeps
// the cookies the pages set, gives the page's <title> and address, keeps back/forward history,
// finishes every load (a failed one as an error page) and raises the hosting control's
// DocumentTitleChanged twice per page, as the Windows engine does.
// Members Mono never calls throw NotImplementedException; events it never needs raised are empty.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        const string ErrorTitle = "无法显示该网页";
        const int TimeoutMilliseconds = 15000;

        readonly CookieContainer cookies = new CookieContainer();
        readonly List<string> history = new List<string>();
        int current = -1;
        int loads;
        bool loading;
        bool shutdown;
        System.Windows.Forms.WebBrowser host;
        Action<EventArgs> raiseTitleChanged;
        Page page;

        public event LoadStartedEventHandler LoadStarted;
        public event LoadFinishedEventHandler LoadFinished;

        public bool Load(IntPtr handle, int width, int height)
        {
            host = (System.Windows.Forms.WebBrowser)Control.FromHandle(handle);
            // Mono's DocumentTitle reads "" until something reads Document after the load;
            // this handler is added before any of the form's, so it reads it first.
            host.DocumentCompleted += (sender, e) => { _ = host.Document; };
            raiseTitleChanged = (Action<EventArgs>)Delegate.CreateDelegate(
                typeof(Action<EventArgs>), host, "OnDocumentTitleChanged");
            return true;
        }

        public void Shutdown() => shutdown = true;
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }

        public IDocument Document => page;
        public INavigation Navigation => this;
        public bool CanGoBack => current > 0;
        public bool CanGoForward => current < history.Count - 1;

        public void Go(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                uri = new Uri("http://" + url);
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(uri.AbsoluteUri);
            current++;
            Start();
        }

        public bool Back()
        {
            if (!CanGoBack)
                return false;
            current--;
            Start();
            return true;
        }

        public bool Forward()
        {
            if (!CanGoForward)
                return false;
            current++;
            Start();
            return true;
        }

        // Refresh(Completely) fetches the page again. Refresh() and Refresh(IfExpired/Normal)
        // keep the page in hand, which has not expired: it finishes again, with no fetch and no
        // title change (Mono calls Refresh() whenever the control is enabled or disabled, e.g.
        // around every modal dialog).
        public void Reload(ReloadOption option)
        {
            if (option == ReloadOption.Full && current >= 0)
                Start();
            else if (!loading && page != null)
                LoadFinished?.Invoke(this, new LoadFinishedEventArgs(page.Url));
        }

        // Called on the UI thread. LoadStarted makes Mono set ReadyState to Loading before
        // Navigate returns; LoadFinished, raised later on the UI thread, sets it to Complete.
        void Start()
        {
            string address = history[current];
            int load = ++loads;
            loading = true;
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(address, null));
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Only the address itself is fetched: unlike a real engine, it loads none of the
                // images, scripts or style sheets the page names and runs no script, so a cookie
                // or title these would set never appears.
                Page fetched = Fetch(address);
                try
                {
                    host.BeginInvoke((Action)(() => Finish(load, fetched)));
                }
                catch (InvalidOperationException)
                {
                    // The hosting control is gone: nobody waits for this page.
                }
            });
        }

        void Finish(int load, Page fetched)
        {
            if (load != loads || shutdown || host.IsDisposed)
                return;
            loading = false;
            page = fetched;
            LoadFinished?.Invoke(this, new LoadFinishedEventArgs(fetched.Url));
            for (int i = 0; i < 2 && !shutdown && !host.IsDisposed; i++)
                raiseTitleChanged(EventArgs.Empty);
        }

        Page Fetch(string address)
        {
            try
            {
                WebRequest request = WebRequest.Create(address);
                request.Timeout = TimeoutMilliseconds;
                HttpWebRequest http = request as HttpWebRequest;
                if (http != null)
                {
                    http.CookieContainer = cookies;
                    http.ReadWriteTimeout = TimeoutMilliseconds;
                }
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream body = new MemoryStream())
                {
                    stream.CopyTo(body);
                    string title = TitleOf(body.ToArray(), response.ContentType);
                    return new Page(response.ResponseUri.AbsoluteUri, title, cookies);
                }
            }
            catch (System.Exception)
            {
                // Refused, timed out, 404 or any other failure: the load still finishes.
                return new Page(address, ErrorTitle, cookies);
            }
        }

        static string TitleOf(byte[] body, string contentType)
        {
            string text = Encoding.UTF8.GetString(body);
            string head = contentType + text.Substring(0, Math.Min(1024, text.Length));
            Match charset = Regex.Match(head, @"charset\s*=\s*[""']?([\w-]+)", RegexOptions.IgnoreCase);
            if (charset.Success)
            {
                try
                {
                    text = Encoding.GetEncoding(charset.Groups[1].Value).GetString(body);
                }
                catch (ArgumentException)
                {
                    // Unknown charset: keep UTF-8.
                }
            }
            Match title = Regex.Match(text, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!title.Success)
                return "";
            // The title is taken by a pattern over the raw text, not by parsing: a <title> inside
            // an HTML comment or a script counts here, though a real engine's HTML parser would
            // not take it as the page's title.
            return WebUtility.HtmlDecode(Regex.Replace(title.Groups[1].Value, @"\s+", " ").Trim());
        }

        public void Render(byte[] data) => throw new NotImplementedException();
        public void Render(string html) => throw new NotImplementedException();
        public void Render(string html, string uri, string contentType) => throw new NotImplementedException();
        public void ExecuteScript(string script) => throw new NotImplementedException();
        public bool Initialized => throw new NotImplementedException();
        public IWindow Window => throw new NotImplementedException();
        public bool Offline { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void Home() => throw new NotImplementedException();
        public void Reload() => throw new NotImplementedException();
        public void Stop() => throw new NotImplementedException();
        public void Go(int offset) => throw new NotImplementedException();
        public void Go(int offset, bool relative) => throw new NotImplementedException();
        public void Go(string url, LoadFlags flags) => throw new NotImplementedException();
        public int HistoryCount => throw new NotImplementedException();

        public event NodeEventHandler KeyDown { add { } remove { } }
        public event NodeEventHandler KeyPress { add { } remove { } }
        public event NodeEventHandler KeyUp { add { } remove { } }
        public event NodeEventHandler MouseClick { add { } remove { } }
        public event NodeEventHandler MouseDoubleClick { add { } remove { } }
        public event NodeEventHandler MouseDown { add { } remove { } }
        public event NodeEventHandler MouseEnter { add { } remove { } }
        public event NodeEventHandler MouseLeave { add { } remove { } }
        public event NodeEventHandler MouseMove { add { } remove { } }
        public event NodeEventHandler MouseUp { add { } remove { } }
        public event EventHandler Focus { add { } remove { } }
        public event CreateNewWindowEventHandler CreateNewWindow { add { } remove { } }
        public event AlertEventHandler Alert { add { } remove { } }
        public event LoadCommitedEventHandler LoadCommited { add { } remove { } }
        public event Mono.WebBrowser.ProgressChangedEventHandler ProgressChanged { add { } remove { } }
        public event StatusChangedEventHandler StatusChanged { add { } remove { } }
        public event SecurityChangedEventHandler SecurityChanged { add { } remove { } }
        public event ContextMenuEventHandler ContextMenuShown { add { } remove { } }
        public event NavigationRequestedEventHandler NavigationRequested { add { } remove { } }
    }

    // One loaded page: its address, its title, and the cookies kept for its address.
    class Page : IDocument
    {
        readonly string title;
        readonly CookieContainer cookies;

        public Page(string url, string title, CookieContainer cookies)
        {
            Url = url;
            this.title = title;
            this.cookies = cookies;
        }

        public string Url { get; }
        /// <summary>
        /// The title is fixed when the page is fetched; in a real engine a script can change a
        /// document's title after the load.
        /// </summary>
        public string Title { get => title; set => throw new NotImplementedException(); }
        public string Cookie { get => cookies.GetCookieHeader(new Uri(Url)); set => throw new NotImplementedException(); }

        public IElement Active => throw new NotImplementedException();
        public string ActiveLinkColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElementCollection Anchors => throw new NotImplementedException();
        public IElementCollection Applets => throw new NotImplementedException();
        public string Background { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string BackColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElement Body => throw new NotImplementedException();
        public string Charset { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElement DocumentElement => throw new NotImplementedException();
        public IDocumentType DocType => throw new NotImplementedException();
        public string Domain => throw new NotImplementedException();
        public string ForeColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElementCollection Forms => throw new NotImplementedException();
        public IElementCollection Images => throw new NotImplementedException();
        public IDOMImplementation Implementation => throw new NotImplementedException();
        public string LinkColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IElementCollection Links => throw new NotImplementedException();
        public IStylesheetList Stylesheets => throw new NotImplementedException();
        public string VisitedLinkColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IWindow Window => throw new NotImplementedException();
        public IAttribute CreateAttribute(string name) => throw new NotImplementedException();
        public IElement CreateElement(string tagName) => throw new NotImplementedException();
        public IElement GetElementById(string id) => throw new NotImplementedException();
        public IElement GetElement(int x, int y) => throw new NotImplementedException();
        public IElementCollection GetElementsByTagName(string name) => throw new NotImplementedException();
        public void Write(string text) => throw new NotImplementedException();
        public string InvokeScript(string script) => throw new NotImplementedException();

        public IAttributeCollection Attributes => throw new NotImplementedException();
        public INodeList ChildNodes => throw new NotImplementedException();
        public INode FirstChild => throw new NotImplementedException();
        public INode LastChild => throw new NotImplementedException();
        public string LocalName => throw new NotImplementedException();
        public INode Next => throw new NotImplementedException();
        public IDocument Owner => throw new NotImplementedException();
        public INode Parent => throw new NotImplementedException();
        public INode Previous => throw new NotImplementedException();
        public NodeType Type => throw new NotImplementedException();
        public string Value { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IntPtr AccessibleObject => throw new NotImplementedException();
        public INode InsertBefore(INode child, INode refChild) => throw new NotImplementedException();
        public INode ReplaceChild(INode child, INode oldChild) => throw new NotImplementedException();
        public INode RemoveChild(INode child) => throw new NotImplementedException();
        public INode AppendChild(INode child) => throw new NotImplementedException();
        public void FireEvent(string eventName) => throw new NotImplementedException();
        public void AttachEventHandler(string eventName, EventHandler handler) => throw new NotImplementedException();
        public void DetachEventHandler(string eventName, EventHandler handler) => throw new NotImplementedException();
        public void AttachEventHandler(string eventName, Delegate handler) => throw new NotImplementedException();
        public void DetachEventHandler(string eventName, Delegate handler) => throw new NotImplementedException();

        public event EventHandler LoadStopped { add { } remove { } }
        public event NodeEventHandler Click { add { } remove { } }
        public event NodeEventHandler DoubleClick { add { } remove { } }
        public event NodeEventHandler KeyDown { add { } remove { } }
        public event NodeEventHandler KeyPress { add { } remove { } }
        public event NodeEventHandler KeyUp { add { } remove { } }
        public event NodeEventHandler MouseDown { add { } remove { } }
        public event NodeEventHandler MouseEnter { add { } remove { } }
        public event NodeEventHandler MouseLeave { add { } remove { } }
        public event NodeEventHandler MouseMove { add { } remove { } }
        public event NodeEventHandler MouseOver { add { } remove { } }
        public event NodeEventHandler MouseUp { add { } remove { } }
        public event NodeEventHandler OnFocus { add { } remove { } }
        public event NodeEventHandler OnBlur { add { } remove { } }
    }
}
