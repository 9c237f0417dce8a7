/*
 * Holds one Windows Media Player control at a time in static state. Play binds the control, both
 * callbacks and a shared one-second timer, and every other call acts on whichever control Play
 * bound last. The event handler records each new state so that the timer thread calls onTimer only
 * while the control reports playing.
 */
using System.Threading;
using AxWMPLib;

namespace FMRadio.Core
{
    /// <summary>
    /// Drives the Windows Media Player control through its own members. Before any Play, the
    /// other calls do nothing.
    /// </summary>
    public static class MediaPlayer
    {
        public delegate void MediaPlayerDelegate();
        public delegate void MediaPlayerDelegate2(int newState);

        private static AxWindowsMediaPlayer _player;
        private static MediaPlayerDelegate _onTimer;
        private static MediaPlayerDelegate2 _onStateChange;
        private static int _state;
        private static Timer _timer;

        public static void Play(AxWindowsMediaPlayer player, string url, MediaPlayerDelegate onTimer, MediaPlayerDelegate2 onStateChange)
        {
            // Unhooking first means a second Play on the same control keeps a single subscription,
            // and a control bound earlier stops reporting states.
            if (_player != null)
            {
                _player.PlayStateChange -= OnPlayStateChange;
            }
            _player = player;
            _onTimer = onTimer;
            _onStateChange = onStateChange;
            player.PlayStateChange += OnPlayStateChange;
            // Created on the first Play and kept for every later one; its callback runs on a pool
            // thread, not the UI thread.
            if (_timer == null)
            {
                _timer = new Timer(OnTimer, null, 1000, 1000);
            }
            player.URL = url;
            player.Ctlcontrols.play();
        }

        private static void OnPlayStateChange(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
        {
            _state = e.newState;
            _onStateChange(e.newState);
        }

        // onTimer runs once a second while playing (state 3).
        private static void OnTimer(object state)
        {
            if (_state == 3)
            {
                _onTimer();
            }
        }

        public static double GetCurrentPosition()
        {
            // Gives 0 when nothing has been played, so callers need no null check.
            return _player == null ? 0 : _player.Ctlcontrols.currentPosition;
        }

        public static double GetDuration()
        {
            return _player == null ? 0 : _player.currentMedia.duration;
        }

        public static void SetCurrentPosition(double position)
        {
            if (_player != null)
            {
                _player.Ctlcontrols.currentPosition = position;
            }
        }

        public static void Resume()
        {
            if (_player != null)
            {
                _player.Ctlcontrols.play();
            }
        }

        public static void Pause()
        {
            if (_player != null)
            {
                _player.Ctlcontrols.pause();
            }
        }

        public static void Stop()
        {
            if (_player != null)
            {
                _player.Ctlcontrols.stop();
            }
        }

        public static void SetVolume(int volume)
        {
            if (_player != null)
            {
                _player.settings.volume = volume;
            }
        }
    }
}
