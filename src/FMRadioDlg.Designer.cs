using System;
using System.Drawing;
using System.Windows.Forms;

namespace FMRadio.Main
{
    partial class FMRadioDlg
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._wbMain = new WebBrowser();
            this._player = new AxWMPLib.AxWindowsMediaPlayer();
            this.SuspendLayout();
            // 
            // _wbMain: the page draws the whole window and talks to the form through
            // window.external.
            // 
            this._wbMain.Dock = DockStyle.Fill;
            this._wbMain.IsWebBrowserContextMenuEnabled = false;
            this._wbMain.WebBrowserShortcutsEnabled = false;
            this._wbMain.ObjectForScripting = this;
            this._wbMain.Name = "_wbMain";
            this._wbMain.PreviewKeyDown += new PreviewKeyDownEventHandler(this.FMRadioDlg_PreviewKeyDown);
            this._wbMain.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.OnDocumentCompleted);
            this._wbMain.Url = new Uri(Application.StartupPath + "\\Html\\index.html");
            // 
            // _player: plays the audio and is never shown.
            // 
            this._player.Name = "_player";
            this._player.Visible = false;
            // 
            // FMRadioDlg: no border, the page draws the header.
            // 
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this._wbMain);
            this.Controls.Add(this._player);
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Name = "FMRadioDlg";
            this.Text = "FMRadio";
            this.ResumeLayout(false);
        }
    }
}
