/*
 * Hosts a web page as the whole user interface of a radio and audio player, and gives that page's
 * script a set of public methods to call. Many of these methods hand their work to a pool thread
 * through a delegate's BeginInvoke. The worker reports back by marshalling CallJS onto the UI
 * thread with Invoke, which runs a named JavaScript function in the loaded page with the given
 * arguments. The workers are static and reach the form through the static _instance, so the
 * constructor must have run, and the browser must hold a document, before any of them reports.
 * Lists, bookmarks and downloads are kept as whole text files under the app data folder, and item
 * details come from an XML file. Playback goes through MediaPlayer with the embedded player
 * control, whose progress and state changes are forwarded to the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FMRadio.Core;
using Microsoft.Win32;
using BingApps.Instrumentation;

namespace FMRadio.Main
{
    [ComVisible(true)]
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public partial class FMRadioDlg : Form
    {
        /// <summary>
        /// Set by the constructor and read by every static worker through GetInstance. It is null
        /// until a form is constructed, and each new form replaces the previous one.
        /// </summary>
        private static FMRadioDlg _instance;
        /// <summary>
        /// The hosted browser whose Document receives every CallJS, so script can only be called
        /// once a page is loaded in it.
        /// </summary>
        private WebBrowser _wbMain;
        /// <summary>
        /// The embedded player control that PlayItemDo hands to MediaPlayer.Play.
        /// </summary>
        private AxWMPLib.AxWindowsMediaPlayer _player;
        private IContainer components;
        public FMRadioDlg()
        {
            // Assigned before InitializeComponent, so GetInstance already returns this form while
            // its controls are being built.
            _instance = this;
            this.InitializeComponent();
        }
        public static FMRadioDlg GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// OR-ing the bits keeps every style the base class computed and only adds these three.
        /// WndProc turns a maximize command back into a normal window state, even though the
        /// maximize bit is set here.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams parms = base.CreateParams;
                parms.Style |= 0x20000; // WS_MINIMIZEBOX
                parms.Style |= 0x10000; // WS_MAXIMIZEBOX
                parms.Style |= 0x80000; // WS_SYSMENU
                return parms;
            }
        }
        /// <summary>
        /// Intercepts the maximize system command; every other message goes to the default
        /// handling.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // WM_SYSCOMMAND / SC_MAXIMIZE
            if (m.Msg == 0x0112 && m.WParam == new IntPtr(0xF030))
            {
                // If the window is minimized when the command arrives, this restores it to its
                // normal size instead of maximizing it.
                WindowState = FormWindowState.Normal;
                // Returning without calling base.WndProc keeps the default maximize from running.
                return;
            }
            base.WndProc(ref m);
        }
        /// <summary>
        /// The browser's shortcut flag stays as the last branch left it. After Ctrl+C it stays
        /// enabled until some other key, apart from F5, turns it off. F5 itself is not handled by
        /// the browser here but passed to the page's OnKeyDown as the string "F5".
        /// </summary>
        public void FMRadioDlg_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyData == (Keys.Control|Keys.C) || e.KeyData == (Keys.Control | Keys.V))
            {
                _wbMain.WebBrowserShortcutsEnabled = true;
            }
            else if (e.KeyData == Keys.F5)
            {
                // Called on the UI thread, so Invoke runs the delegate directly. The inner array
                // becomes the script function's argument list.
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "OnKeyDown", new object[] { "F5" } });
            }
            else
            {
                _wbMain.WebBrowserShortcutsEnabled = false;
            }
        }

        /// <summary>
        /// Signature used with Control.Invoke by every worker. The object array is passed through
        /// as the script function's arguments.
        /// </summary>
        public delegate object CallJSDelegate(string funcName,object[] paras);
        /// <summary>
        /// Static so that static workers can use it as a delegate target. It touches the browser's
        /// document, so it must run on the UI thread, which is why callers wrap it in Invoke. It
        /// returns whatever the script function returns; InitItemsDo casts that to string.
        /// </summary>
        public static object CallJS(string funcName, object[] paras)
        {
            return GetInstance()._wbMain.Document.InvokeScript(funcName,paras);
        }
        /// <summary>
        /// Guards OnDocumentCompleted so the NewWindow3 handler is attached at most once.
        /// </summary>
        private bool _newWindow3Hooked;
        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The browser's ActiveX object exists once a page has loaded. Links the page opens in
            // a new window go to OnNewWindow3, hooked once.
            if (_newWindow3Hooked)
            {
                // Later completions, one per navigation or frame, return here, so the handler is
                // not added a second time.
                return;
            }
            try
            {
                ((SHDocVw.WebBrowser)_wbMain.ActiveXInstance).NewWindow3 += new SHDocVw.DWebBrowserEvents2_NewWindow3EventHandler(OnNewWindow3);
                // Set only after the cast and attach succeed. A failure is swallowed and tried
                // again on the next completed document.
                _newWindow3Hooked = true;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Its signature matches the SHDocVw NewWindow3 event. It passes everything to
        /// OpenUrlInDefaultBrowser.
        /// </summary>
        public void OnNewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
            OpenUrlInDefaultBrowser(ref ppDisp, ref Cancel, dwFlags, bstrUrlContext, bstrUrl);
        }
        /// <summary>
        /// Finds the browser program through the registry: the user's UserChoice ProgID, then that
        /// ProgID's shell open command, then the generic http open command. It takes the first
        /// quoted path in that command if the file exists, and otherwise uses iexplore.exe. Only
        /// the URL is passed on, so any other arguments in the registry command, such as its
        /// placeholder, are dropped.
        /// </summary>
        private void OpenUrlInDefaultBrowser(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
            // Set first, so the hosted control does not open a window of its own for the link.
            Cancel = true;

            //Get Default Browser
            string browserApp = "iexplore.exe";
            string browserCmd = "";
            string browserProg = "";
            RegistryKey reg = null;
            // Per-user default for http links; its Progid value names a class under
            // HKEY_CLASSES_ROOT.
            reg =  Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice\\");
            if (reg != null)
            {
                browserProg = reg.GetValue("Progid").ToString();
                reg.Close();
            }
            if (!string.IsNullOrEmpty(browserProg))
            {
                // The empty name reads the key's default value, which holds the full command line.
                reg = Registry.ClassesRoot.OpenSubKey(browserProg + "\\shell\\open\\command\\");
                if (reg != null)
                {
                    browserCmd = reg.GetValue("").ToString();
                    reg.Close();
                }
            }
            // Fallback when there was no ProgID or its command was missing or empty.
            if (string.IsNullOrEmpty(browserCmd))
            {
                reg = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command\\");
                if (reg != null)
                {
                    browserCmd = reg.GetValue("").ToString();
                    reg.Close();
                }
            }
            if (!string.IsNullOrEmpty(browserCmd))
            {
                // Captures the text between the first pair of double quotes. A command line with
                // no quotes gives no match and leaves browserApp as iexplore.exe.
                Regex regex = new Regex("\"([^\"]+)\"");
                MatchCollection matches = regex.Matches(browserCmd);
                // For example, a command of "C:\Apps\browser.exe" "%1" yields C:\Apps\browser.exe.
                // It is kept only if that file exists.
                if (matches.Count > 0 && File.Exists(matches[0].Groups[1].Value))
                {
                    browserApp = matches[0].Groups[1].Value;
                }
            }

            // Quoting keeps a URL with spaces as one argument. Inner quotes become %22, their
            // percent-encoding, so they cannot end the argument early: a"b becomes "a%22b". A null
            // or empty URL is passed unchanged.
            string browserArgs = string.IsNullOrEmpty(bstrUrl) ? bstrUrl : "\"" + bstrUrl.Replace("\"", "%22") + "\"";
            Process.Start(browserApp, browserArgs);
        }

        public delegate void GetRadiosDelegate();
        public void GetRadios()
        {
            GetRadiosDelegate d = new GetRadiosDelegate(GetRadiosDo);
            // The work runs on a pool thread. GetRadiosDone calls EndInvoke, which rethrows there
            // any exception from GetRadiosDo; it is caught, as one left unhandled ends the process.
            d.BeginInvoke(new AsyncCallback(GetRadiosDone), d);
        }
        /// <summary>
        /// Fills a fresh dictionary through RadioManager. An empty result goes to the page's
        /// GetRadios_Fail with no arguments. Otherwise it builds one card per radio and sends all
        /// the markup in one GetRadios_Succeed call. Titles are HTML-encoded, while ids and image
        /// sources are inserted as they come.
        /// </summary>
        private static void GetRadiosDo()
        {
            Dictionary<string, Radio> radios = new Dictionary<string, Radio>();
            RadioManager.GetRadios(ref radios);
            if (radios.Count == 0)
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetRadios_Fail", new object[] { } });
                return;
            }
            string str_radios_html = "";
            foreach (var v in radios)
            {
                // Each card holds the radio id in its own div beside the image, mask icon and
                // title. The mask icon's handler also calls cancelBubble so the click does not
                // reach the card's own handler.
                str_radios_html += "<div class=\"radio\" title=\"" + StringUtil.HtmlEncode(v.Value.title) + "\" onclick=\"radio_onclick(this);\">" + 
                "<div class=\"radio_id\">" + v.Value.id + "</div>" +
                "<div class=\"radio_img\"><img src=\"" + RadioManager.GetRadioImage(v.Value.id) + "\"/></div>" +
                "<div class=\"radio_img_mask\"><div class=\"rim_icon\" title=\"直接播放\" onclick=\"rim_icon_onclick(this);cancelBubble();\"></div></div>" +
                "<div class=\"radio_title\">" + StringUtil.HtmlEncode(v.Value.title) + "</div></div>";
            }
            // Invoke blocks this pool thread until the UI thread has run the script.
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetRadios_Succeed", new object[] { str_radios_html } });
        }
        /// <summary>
        /// Runs on a pool thread when GetRadiosDo ends. AsyncState is the same delegate that
        /// BeginInvoke was called on, which EndInvoke needs. If the worker threw before calling
        /// script, the page gets neither a success nor a failure call.
        /// </summary>
        private static void GetRadiosDone(IAsyncResult ar)
        {
            GetRadiosDelegate d = ar.AsyncState as GetRadiosDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }
        public delegate void GetAlbumsDelegate();
        /// <summary>
        /// Same BeginInvoke and EndInvoke pattern as GetRadios, with GetAlbumsDone catching any
        /// exception from the worker.
        /// </summary>
        public void GetAlbums()
        {
            GetAlbumsDelegate d = new GetAlbumsDelegate(GetAlbumsDo);
            d.BeginInvoke(new AsyncCallback(GetAlbumsDone), d);
        }
        /// <summary>
        /// Mirrors GetRadiosDo for albums: an empty result calls GetAlbums_Fail, and otherwise one
        /// card per album is sent to GetAlbums_Succeed with encoded titles.
        /// </summary>
        private static void GetAlbumsDo()
        {
            Dictionary<string, Album> albums = new Dictionary<string, Album>();
            AlbumManager.GetAlbums(ref albums);
            if(albums.Count == 0)
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetAlbums_Fail", new object[] { } });
                return;
            }
            string str_albums_html = "";
            foreach (var v in albums)
            {
                str_albums_html += "<div class=\"album\" title=\"" + StringUtil.HtmlEncode(v.Value.title) + "\" onclick=\"album_onclick(this);\">" +
                "<div class=\"album_id\">" + v.Value.id + "</div>" +
                "<div class=\"album_img\"><img src=\"" + AlbumManager.GetAlbumImage(v.Value.id) + "\"/></div>" +
                "<div class=\"album_img_mask\"><div class=\"aim_icon\" title=\"直接播放\" onclick=\"aim_icon_onclick(this);cancelBubble();\"></div></div>" +
                "<div class=\"album_title\">" + StringUtil.HtmlEncode(v.Value.title) + "</div></div>";
            }
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetAlbums_Succeed", new object[] { str_albums_html } });
        }
        private static void GetAlbumsDone(IAsyncResult ar)
        {
            GetAlbumsDelegate d = ar.AsyncState as GetAlbumsDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }


        public delegate void GetListDelegate();
        public void GetList()
        {
            GetListDelegate d = new GetListDelegate(GetListDo);
            d.BeginInvoke(new AsyncCallback(GetListDone), d);
        }
        /// <summary>
        /// Creates the folder if needed. A missing file is reported as success with an empty
        /// string, not as a failure. Otherwise the whole file is sent as one string.
        /// </summary>
        private static void GetListDo()
        {
            string listPath = IOUtility.AppDataDir + "\\FMRadio\\List.txt";
            if (!Directory.Exists(Path.GetDirectoryName(listPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(listPath));
            }
            if(!File.Exists(listPath))
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetList_Succeed", new object[] { "" } });
                return;
            }
            // The StreamReader constructor with an encoding still detects a byte order mark, so
            // the UTF-16 file that SaveListDo writes with a mark is read correctly despite UTF8
            // here.
            StreamReader sr = new StreamReader(listPath, Encoding.UTF8);
            string str_list_data = sr.ReadToEnd();
            sr.Close();
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetList_Succeed", new object[] { str_list_data } });
        }
        private static void GetListDone(IAsyncResult ar)
        {
            GetListDelegate d = ar.AsyncState as GetListDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }

        public delegate void GetBookmarkDelegate();
        public void GetBookmark()
        {
            GetBookmarkDelegate d = new GetBookmarkDelegate(GetBookmarkDo);
            d.BeginInvoke(new AsyncCallback(GetBookmarkDone), d);
        }
        /// <summary>
        /// Same as GetListDo for Bookmark.txt: a missing file gives GetBookmark_Succeed an empty
        /// string.
        /// </summary>
        private static void GetBookmarkDo()
        {
            string bookmarkPath = IOUtility.AppDataDir + "\\FMRadio\\Bookmark.txt";
            if (!Directory.Exists(Path.GetDirectoryName(bookmarkPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(bookmarkPath));
            }
            if(!File.Exists(bookmarkPath))
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetBookmark_Succeed", new object[] { "" } });
                return;
            }
            StreamReader sr = new StreamReader(bookmarkPath, Encoding.UTF8);
            string str_bookmark_data = sr.ReadToEnd();
            sr.Close();
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetBookmark_Succeed", new object[] { str_bookmark_data } });
        }
        private static void GetBookmarkDone(IAsyncResult ar)
        {
            GetBookmarkDelegate d = ar.AsyncState as GetBookmarkDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }

        
        public delegate void GetDownloadDelegate();
        public void GetDownload()
        {
            GetDownloadDelegate d = new GetDownloadDelegate(GetDownloadDo);
            d.BeginInvoke(new AsyncCallback(GetDownloadDone), d);
        }
        /// <summary>
        /// Same as GetListDo for Download.txt: a missing file gives GetDownload_Succeed an empty
        /// string.
        /// </summary>
        private static void GetDownloadDo()
        {
            string downloadPath = IOUtility.AppDataDir + "\\FMRadio\\Download.txt";
            if (!Directory.Exists(Path.GetDirectoryName(downloadPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(downloadPath));
            }
            if(!File.Exists(downloadPath))
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetDownload_Succeed", new object[] { "" } });
                return;
            }
            StreamReader sr = new StreamReader(downloadPath, Encoding.UTF8);
            string str_download_data = sr.ReadToEnd();
            sr.Close();
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetDownload_Succeed", new object[] { str_download_data } });
        }
        private static void GetDownloadDone(IAsyncResult ar)
        {
            GetDownloadDelegate d = ar.AsyncState as GetDownloadDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }
        
        public delegate void InitItemsDelegate();
        public void InitItems()
        {
            InitItemsDelegate d = new InitItemsDelegate(InitItemsDo);
            d.BeginInvoke(new AsyncCallback(InitItemsDone), d);
        }
        /// <summary>
        /// Loads item details from Items.xml and keeps only those whose ids the page still holds in
        /// its lists, then hands them to ItemManager.InitItems. A missing file returns at once, so
        /// neither the page nor ItemManager is called. For example, a file with A, B and C and a
        /// page reply of B, D, B gives one item, B.
        /// </summary>
        private static void InitItemsDo()
        {
            string itemInfoPath = IOUtility.AppDataDir + "\\FMRadio\\Items.xml";
            if (!Directory.Exists(Path.GetDirectoryName(itemInfoPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(itemInfoPath));
            }
            if(!File.Exists(itemInfoPath))
            {
                return;
            }
            StreamReader sr = new StreamReader(itemInfoPath, Encoding.UTF8);
            string str_itemInfo_data = sr.ReadToEnd();
            sr.Close();

            //deserialize
            List<ItemInfo> itemList = null;
            try
            {
                // Any deserialization error leaves itemList null, so a corrupt file is treated the
                // same as an empty one.
                itemList = ObjectSerializer<List<ItemInfo>>.FromXml(str_itemInfo_data, null);
            }
            catch (Exception) { }
            if(itemList == null)
            {
                itemList = new List<ItemInfo>();
            }
            Dictionary<string, ItemInfo> allItems = new Dictionary<string, ItemInfo>();
            foreach(ItemInfo i in itemList)
            {
                // If the file repeats an itemId, the first entry is kept and later ones are
                // skipped.
                if(!allItems.ContainsKey(i.itemId))
                {
                    allItems.Add(i.itemId,i);
                }
            }
            // Invoke returns CallJS's result, which is the script function's return value: ids
            // separated by CRLF.
            string itemIdStrsInLists = (string)GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetItemIdsInLists", new object[] { } });
            // RemoveEmptyEntries drops blank lines, including the empty piece after a trailing
            // CRLF.
            string[] itemIdsInLists = itemIdStrsInLists.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, ItemInfo> itemsInLists = new Dictionary<string, ItemInfo>();
            foreach (string i in itemIdsInLists)
            {
                // Keeps ids known to both sides. Ids only the page has are dropped, and repeats in
                // the page's list are added once.
                if (allItems.ContainsKey(i) && !itemsInLists.ContainsKey(i))
                {
                    itemsInLists.Add(i, allItems[i]);
                }
            }
            ItemManager.InitItems(itemsInLists);
        }
        private static void InitItemsDone(IAsyncResult ar)
        {
            InitItemsDelegate d = ar.AsyncState as InitItemsDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lets the page's header act as a drag handle: Windows treats the press as one on a title
        /// bar and moves the window with the mouse. PostMessage queues the message and returns at
        /// once.
        /// </summary>
        public void OnHeaderMouseDown()
        {
            // WM_NCLBUTTONDOWN / HTCAPTION
            Win32Helper.PostMessage(this.Handle, 0xA1, 2, 0);
        }

        public void OnMin()
        {
            WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Ends the process at once, without closing the form, running Dispose or waiting for
        /// pool-thread work such as a pending save. Any error from Kill is ignored.
        /// </summary>
        public void OnClose()
        {
            try
            {
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception) { }
        }

        public delegate void GetRadioInfoDelegate(string radioId, string jsCallback);
        public void GetRadioInfo(string radioId, string jsCallback)
        {
            GetRadioInfoDelegate d = new GetRadioInfoDelegate(GetRadioInfoDo);
            d.BeginInvoke(radioId, jsCallback, new AsyncCallback(GetRadioInfoDone), d);
        }
        /// <summary>
        /// Sends the page three things in order: the radio's header, a loading placeholder, and the
        /// item list. The placeholder goes out before GetRadioItems, so the page can show it while
        /// items are fetched. Then any non-empty jsCallback name is called with no arguments.
        /// </summary>
        private static void GetRadioInfoDo(string radioId, string jsCallback)
        {
            Dictionary<string, Radio> radios = new Dictionary<string, Radio>();
            RadioManager.GetRadios(ref radios);
            // The null test comes first, because ContainsKey throws on a null key. A missing id or
            // a null entry also ends in GetRadioInfo_Fail.
            if (radioId == null || !radios.ContainsKey(radioId) || radios[radioId] == null)
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetRadioInfo_Fail", new object[] { } });
                return;
            }
            // Passes id, title and image source as three separate script arguments rather than as
            // markup.
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetRadioInfo_SetRadio", new object[] { radios[radioId].id, radios[radioId].title, RadioManager.GetRadioImage(radioId) } });

            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetRadioInfo_SetLoading", new object[] { "<div id=\"ri_list_loading\" class=\"radio_panel\"><div id=\"rl_img\" class=\"loading_img\"></div></div>" } });
            Dictionary<string, RadioItem> radioItems = new Dictionary<string, RadioItem>();
            RadioManager.GetRadioItems(radioId, ref radioItems);
            string str_radioItems_html = "";
            foreach (var v in radioItems)
            {
                // The item id is inserted as is. The title is HTML-encoded for both the tooltip
                // attribute and the visible text.
                str_radioItems_html += "<div class=\"ri_list_item\"><div class=\"rli_id\">" + v.Value.itemId +
                    "</div><div class=\"rli_txt\" title=\"" + StringUtil.HtmlEncode(v.Value.title) + "\" onclick=\"rli_txt_onclick(this);\">" + StringUtil.HtmlEncode(v.Value.title) + "</div>" +
                    "<div class=\"rli_play\" title=\"播放\" onclick=\"rli_play_onclick(this);\"></div>" +
                    "<div class=\"rli_bookmark\" title=\"收藏\" onclick=\"rli_bookmark_onclick(this);\"></div>" +
                    "<div class=\"rli_download\" title=\"下载\" onclick=\"rli_download_onclick(this);\"></div>" +
                    "<div class=\"rli_share\" title=\"分享\" onclick=\"rli_share_onclick(this);\"></div></div>";
            }
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetRadioInfo_SetRadioItems", new object[] { str_radioItems_html } });
            if (jsCallback != "")
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { jsCallback, new object[] { } });
            }
        }
        private static void GetRadioInfoDone(IAsyncResult ar)
        {
            GetRadioInfoDelegate d = ar.AsyncState as GetRadioInfoDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }

        public delegate void GetAlbumInfoDelegate(string albumId, string jsCallback);
        public void GetAlbumInfo(string albumId, string jsCallback)
        {
            GetAlbumInfoDelegate d = new GetAlbumInfoDelegate(GetAlbumInfoDo);
            d.BeginInvoke(albumId, jsCallback, new AsyncCallback(GetAlbumInfoDone), d);
        }
        /// <summary>
        /// Mirrors GetRadioInfoDo for albums: validate the id, send the header and the loading
        /// placeholder, fetch the items, send their markup, then call any non-empty callback.
        /// </summary>
        private static void GetAlbumInfoDo(string albumId, string jsCallback)
        {
            Dictionary<string, Album> albums = new Dictionary<string, Album>();
            AlbumManager.GetAlbums(ref albums);
            if (albumId == null || !albums.ContainsKey(albumId) || albums[albumId] == null)
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetAlbumInfo_Fail", new object[] { } });
                return;
            }
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetAlbumInfo_SetAlbum", new object[] { albums[albumId].id, albums[albumId].title, AlbumManager.GetAlbumImage(albumId) } });

            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetAlbumInfo_SetLoading", new object[] { "<div id=\"ai_list_loading\" class=\"album_panel\"><div id=\"al_img\" class=\"loading_img\"></div></div>" } });
            Dictionary<string, AlbumItem> albumItems = new Dictionary<string, AlbumItem>();
            AlbumManager.GetAlbumItems(albumId, ref albumItems);
            string str_albumItems_html = "";
            foreach (var v in albumItems)
            {
                // Same row layout as the radio items, with ali_ class names and handlers. The id
                // is raw and the title is encoded.
                str_albumItems_html += "<div class=\"ai_list_item\"><div class=\"ali_id\">" + v.Value.itemId +
                    "</div><div class=\"ali_txt\" title=\"" + StringUtil.HtmlEncode(v.Value.title) + "\" onclick=\"ali_txt_onclick(this);\">" + StringUtil.HtmlEncode(v.Value.title) + "</div>" +
                    "<div class=\"ali_play\" title=\"播放\" onclick=\"ali_play_onclick(this);\"></div>" +
                    "<div class=\"ali_bookmark\" title=\"收藏\" onclick=\"ali_bookmark_onclick(this);\"></div>" +
                    "<div class=\"ali_download\" title=\"下载\" onclick=\"ali_download_onclick(this);\"></div>" +
                    "<div class=\"ali_share\" title=\"分享\" onclick=\"ali_share_onclick(this);\"></div></div>";
            }
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "GetAlbumInfo_SetAlbumItems", new object[] { str_albumItems_html } });
            if (jsCallback != "")
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { jsCallback, new object[] { } });
            }
        }
        private static void GetAlbumInfoDone(IAsyncResult ar)
        {
            GetAlbumInfoDelegate d = ar.AsyncState as GetAlbumInfoDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }

        public delegate void SaveListDelegate(string list);
        public void SaveList(string list)
        {
            SaveListDelegate d = new SaveListDelegate(SaveListDo);
            d.BeginInvoke(list, new AsyncCallback(SaveListDone), d);
        }
        /// <summary>
        /// Replaces List.txt with the text the page sent, creating the folder if needed, then calls
        /// ItemManager.SaveItems once the file is written and closed.
        /// </summary>
        private static void SaveListDo(string list)
        {
            string listPath = IOUtility.AppDataDir + "\\FMRadio\\List.txt";
            if (!Directory.Exists(Path.GetDirectoryName(listPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(listPath));
            }
            // false overwrites instead of appending. Encoding.Unicode writes UTF-16 with a byte
            // order mark, which the readers detect.
            StreamWriter sw = new StreamWriter(listPath, false, Encoding.Unicode);
            sw.Write(list);
            sw.Flush();
            sw.Close();

            ItemManager.SaveItems();
        }
        private static void SaveListDone(IAsyncResult ar)
        {
            SaveListDelegate d = ar.AsyncState as SaveListDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }
        public delegate void SaveBookmarkDelegate(string bookmark);
        public void SaveBookmark(string bookmark)
        {
            SaveBookmarkDelegate d = new SaveBookmarkDelegate(SaveBookmarkDo);
            d.BeginInvoke(bookmark, new AsyncCallback(SaveBookmarkDone), d);
        }
        /// <summary>
        /// Same as SaveListDo for Bookmark.txt, followed by ItemManager.SaveItems.
        /// </summary>
        private static void SaveBookmarkDo(string bookmark)
        {
            string bookmarkPath = IOUtility.AppDataDir + "\\FMRadio\\Bookmark.txt";
            if (!Directory.Exists(Path.GetDirectoryName(bookmarkPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(bookmarkPath));
            }
            StreamWriter sw = new StreamWriter(bookmarkPath, false, Encoding.Unicode);
            sw.Write(bookmark);
            sw.Flush();
            sw.Close();

            ItemManager.SaveItems();
        }
        private static void SaveBookmarkDone(IAsyncResult ar)
        {
            SaveBookmarkDelegate d = ar.AsyncState as SaveBookmarkDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }

        public delegate void SaveDownloadDelegate(string download);
        public void SaveDownload(string download)
        {
            SaveDownloadDelegate d = new SaveDownloadDelegate(SaveDownloadDo);
            d.BeginInvoke(download, new AsyncCallback(SaveDownloadDone), d);
        }
        /// <summary>
        /// Same as SaveListDo for Download.txt, followed by ItemManager.SaveItems.
        /// </summary>
        private static void SaveDownloadDo(string download)
        {
            string downloadPath = IOUtility.AppDataDir + "\\FMRadio\\Download.txt";
            if (!Directory.Exists(Path.GetDirectoryName(downloadPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(downloadPath));
            }
            StreamWriter sw = new StreamWriter(downloadPath, false, Encoding.Unicode);
            sw.Write(download);
            sw.Flush();
            sw.Close();

            ItemManager.SaveItems();
        }
        private static void SaveDownloadDone(IAsyncResult ar)
        {
            SaveDownloadDelegate d = ar.AsyncState as SaveDownloadDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Starts fetching the item's audio from its URL to its local path, with no completion
        /// callback. Errors from starting the download are ignored, so the page sees none.
        /// </summary>
        public void AddItem(string itemId)
        {
            try
            {
                HttpUtil.AsyncHttpDownload(ItemManager.GetItemAudioUrl(itemId), ItemManager.GetItemAudioPath(itemId), null);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// File.Delete does nothing for a missing file. Other errors, such as a locked file, are
        /// ignored.
        /// </summary>
        public void RemoveItem(string itemId)
        {
            try
            {
                File.Delete(ItemManager.GetItemAudioPath(itemId));
            }
            catch (Exception) { }
        }

        public delegate void RemoveAllItemsDelegate();
        public void RemoveAllItems()
        {
            RemoveAllItemsDelegate d = new RemoveAllItemsDelegate(RemoveAllItemsDo);
            d.BeginInvoke(new AsyncCallback(RemoveAllItemsDone), d);
        }
        /// <summary>
        /// Deletes the audio file of every item ItemManager knows, then the Radios and Albums
        /// folders with their contents. Each step has its own try, so one failure does not stop the
        /// rest. The list, bookmark and download text files and Items.xml are left in place.
        /// </summary>
        private static void RemoveAllItemsDo()
        {
            Dictionary<string, ItemInfo> allItems = ItemManager.GetAllItems();
            foreach (var v in allItems)
            {
                try
                {
                    File.Delete(ItemManager.GetItemAudioPath(v.Key));
                }
                catch (Exception) { }
            }
            try
            {
                Directory.Delete(IOUtility.AppDataDir + "\\FMRadio\\Radios", true);
            }
            catch (Exception) { }
            try
            {
                Directory.Delete(IOUtility.AppDataDir + "\\FMRadio\\Albums", true);
            }
            catch (Exception) { }
        }
        private static void RemoveAllItemsDone(IAsyncResult ar)
        {
            RemoveAllItemsDelegate d = ar.AsyncState as RemoveAllItemsDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs synchronously on the calling thread and returns ItemManager's value directly to the
        /// page.
        /// </summary>
        public string GetItemImage(string itemId)
        {
            return ItemManager.GetItemImage(itemId);
        }
        
        public string GetItemOriginTxt(string itemId)
        {
            return ItemManager.GetItemOriginTxt(itemId);
        }
        /// <summary>
        /// Runs synchronously. Both texts are HTML-encoded before merging, so the merger compares
        /// them in the same form. The dictation is passed through ToDBC first. The merged result
        /// goes to DictationSubmit_Complete.
        /// </summary>
        public void DictationSubmit(string dictation, string oringin)
        {
            Merger merger = new Merger(StringUtil.HtmlEncode(StringUtil.ToDBC(dictation)), StringUtil.HtmlEncode(oringin));
            string taged_oringin = merger.merge();
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "DictationSubmit_Complete", new object[] { taged_oringin } });
        }

        public delegate void PlayItemDelegate(string itemId);
        public void PlayItem(string itemId)
        {
            PlayItemDelegate d = new PlayItemDelegate(PlayItemDo);
            d.BeginInvoke(itemId, new AsyncCallback(PlayItemDone), d);
        }
        /// <summary>
        /// Plays the local file if it has been downloaded, and streams from the URL otherwise.
        /// MediaPlayer is given the two callbacks that forward progress and state to the page.
        /// Errors are swallowed, so a failed start sends nothing to the page.
        /// </summary>
        private static void PlayItemDo(string itemId)
        {
            try
            {
                string audioPath = ItemManager.GetItemAudioPath(itemId);
                string audioUrl = ItemManager.GetItemAudioUrl(itemId);
                MediaPlayer.Play(GetInstance()._player, File.Exists(audioPath) ? audioPath : audioUrl, new MediaPlayer.MediaPlayerDelegate(GetInstance().OnUpdateTimer), new MediaPlayer.MediaPlayerDelegate2(GetInstance().OnStateChange));
            }
            catch (Exception) { }
        }
        private static void PlayItemDone(IAsyncResult ar)
        {
            PlayItemDelegate d = ar.AsyncState as PlayItemDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Sends position and duration truncated to whole numbers; for example, 12.8 and 200.4
        /// become 12 and 200. Invoke marshals the call, whatever thread the player calls from.
        /// </summary>
        private void OnUpdateTimer() {
            GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "PlayItem_UpdatePlayProg", new object[] { (int)MediaPlayer.GetCurrentPosition(), (int)MediaPlayer.GetDuration() } });
        }
        /// <summary>
        /// State 3 first pushes a progress update, so the page has position and duration before it
        /// hears of the state. Only states 1, 2, 3, 6 and 10 are passed to the page; any other
        /// value is dropped.
        /// </summary>
        private void OnStateChange(int newState) {
            if (newState == 3){
                OnUpdateTimer();
            }
            if (newState == 1 || newState == 2 || newState == 3 || newState == 6 || newState == 10)
            {
                GetInstance().Invoke(new CallJSDelegate(CallJS), new object[] { "PlayItem_OnStateChange", new object[] { newState } });
            }
        }

        /// <summary>
        /// prog is a fraction of the duration: 0.25 of a 200-unit item seeks to 50.
        /// </summary>
        public void SetPlayProg(double prog)
        {
            MediaPlayer.SetCurrentPosition(prog * MediaPlayer.GetDuration());
        }

        public void Resume()
        {
            MediaPlayer.Resume();
        }

        public void Pause()
        {
            MediaPlayer.Pause();
        }

        public void Stop()
        {
            MediaPlayer.Stop();
        }

        /// <summary>
        /// The cast truncates toward zero, so 55.9 sets volume 55.
        /// </summary>
        public void SetVol(float vol)
        {
            MediaPlayer.SetVolume((int)vol);
        }

        /// <summary>
        /// Builds one click event named by the caller, tagged with the running assembly's version
        /// and a timestamp. It is logged to send now and again when the network is available.
        /// </summary>
        public void AddToLog(string InstrumentationName)
        {
            InstrumentationLogger instance = InstrumentationLogger.GetInstance();

            SendingType sendingType = SendingType.NowAndWhenNetworkIsAvailable;

            Dictionary<string, string> objValue = new Dictionary<string, string>();
            objValue.Add("T", "CI.Click");
            objValue.Add("Client", "Desktop.FMRadio." + Assembly.GetExecutingAssembly().GetName().Version);
            objValue.Add("Name", InstrumentationName);
            objValue.Add("Class", "App");
            objValue.Add("TS", Common.GetCurrentTimeStamp());

            instance.Log(sendingType, objValue, "Event.ClientInst");
        }

        /// <summary>
        /// Disposes the designer's components container when disposing, then lets the base form
        /// release the window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
