// Stand-in for the browser's COM interop (SHDocVw, Windows' Internet Explorer component): the
// types FMRadioDlg names to hook NewWindow3, and nothing more. Under Mono the WebBrowser control
// has no ActiveX object, so nothing here is ever raised.
namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_NewWindow3EventHandler(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);

    public interface WebBrowser
    {
        event DWebBrowserEvents2_NewWindow3EventHandler NewWindow3;
    }
}
