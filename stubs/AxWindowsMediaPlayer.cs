// Stand-in for the Windows Media Player ActiveX control (AxWMPLib.AxWindowsMediaPlayer and the
// WMPLib types it exposes), a device this machine does not have. Only the members that
// FMRadio.Core.MediaPlayer uses, under their real names. It plays silently: it reads the media
// (a file path or an http URL), takes the duration from the WAV header and moves currentPosition
// on with the clock, raising PlayStateChange: 3 playing, 2 paused, 1 stopped, 8 at the end then 1.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace WMPLib
{
    public interface IWMPControls
    {
        double currentPosition { get; set; }
        void play();
        void pause();
        void stop();
    }

    public interface IWMPMedia
    {
        double duration { get; }
    }

    public interface IWMPSettings
    {
        int volume { get; set; }
    }
}

namespace AxWMPLib
{
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);

    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;
        public _WMPOCXEvents_PlayStateChangeEvent(int newState)
        {
            this.newState = newState;
        }
    }

    public class AxWindowsMediaPlayer : Control, WMPLib.IWMPControls, WMPLib.IWMPMedia, WMPLib.IWMPSettings
    {
        private string _url;
        private double _duration;
        private double _offset;
        private int _state;
        private int _volume = 50;
        private readonly Stopwatch _clock = new Stopwatch();
        private System.Threading.Timer _endTimer;

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public WMPLib.IWMPControls Ctlcontrols { get { return this; } }
        public WMPLib.IWMPMedia currentMedia { get { return this; } }
        public WMPLib.IWMPSettings settings { get { return this; } }

        public string URL
        {
            get { return _url; }
            set
            {
                Ctlcontrols.stop();
                // Reads the whole media synchronously and takes its length only from a WAV header;
                // the real control opens the URL in the background and plays many formats, while
                // here anything but WAV throws.
                byte[] media = value.StartsWith("http") ? new WebClient().DownloadData(value) : File.ReadAllBytes(value);
                _duration = WavDuration(media);
                _url = value;
            }
        }

        // The RIFF chunks of a WAV file: "fmt " holds the byte rate, "data" the samples.
        private static double WavDuration(byte[] wav)
        {
            int byteRate = 0;
            for (int p = 12; p + 8 <= wav.Length; p += 8 + BitConverter.ToInt32(wav, p + 4))
            {
                string chunk = Encoding.ASCII.GetString(wav, p, 4);
                if (chunk == "fmt ")
                {
                    byteRate = BitConverter.ToInt32(wav, p + 16);
                }
                else if (chunk == "data")
                {
                    return BitConverter.ToInt32(wav, p + 4) / (double)byteRate;
                }
            }
            throw new InvalidDataException("not a WAV file");
        }

        double WMPLib.IWMPMedia.duration { get { return _duration; } }

        int WMPLib.IWMPSettings.volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        double WMPLib.IWMPControls.currentPosition
        {
            get { return _state == 3 ? Math.Min(_duration, _offset + _clock.Elapsed.TotalSeconds) : _offset; }
            set
            {
                _offset = value;
                if (_state == 3)
                {
                    _clock.Restart();
                }
            }
        }

        void WMPLib.IWMPControls.play()
        {
            if (_url == null || _state == 3)
            {
                return;
            }
            _clock.Restart();
            if (_endTimer == null)
            {
                _endTimer = new System.Threading.Timer(OnEndTimer, null, 100, 100);
            }
            SetState(3);
        }

        void WMPLib.IWMPControls.pause()
        {
            if (_state == 3)
            {
                _offset = Ctlcontrols.currentPosition;
                _clock.Stop();
                SetState(2);
            }
        }

        void WMPLib.IWMPControls.stop()
        {
            _offset = 0;
            _clock.Stop();
            if (_state == 3 || _state == 2)
            {
                SetState(1);
            }
        }

        private void OnEndTimer(object state)
        {
            if (_state == 3 && Ctlcontrols.currentPosition >= _duration)
            {
                _offset = 0;
                _clock.Stop();
                // Raised from a timer pool thread, whereas the real control raises its events on
                // the thread that owns it; the real control also passes through states such as
                // buffering and transitioning, which this stub never raises.
                SetState(8);
                SetState(1);
            }
        }

        private void SetState(int newState)
        {
            _state = newState;
            if (PlayStateChange != null)
            {
                PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent(newState));
            }
        }
    }
}
