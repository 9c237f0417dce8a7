/*
 * Drives MediaPlayer through one WAV served by TestEnv's local feed. After play, pause, seek and
 * stop it checks the last state reported and the position the player gives.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AxWMPLib;
using FMRadio.Core;
using Xunit;

namespace FMRadio.Tests
{
    public class MediaPlayerTests
    {
        [Fact]
        public void PlaysPausesSeeksAndStops()
        {
            TestEnv.Start();
            List<int> states = new List<int>();
            int ticks = 0;
            // States arrive through the second delegate, so the last entry is the current one: 3
            // is playing, 2 is paused and 1 is stopped.
            MediaPlayer.Play(new AxWindowsMediaPlayer(), FeedManager.feedUrl + "audio/r1-1.wav", delegate { ticks++; }, delegate (int s) { states.Add(s); });
            Assert.Equal(3, states[states.Count - 1]);
            // 8 kHz, 8-bit mono after the 44-byte header.
            Assert.Equal((new FileInfo(Path.Combine(TestEnv.feedDir, "audio", "r1-1.wav")).Length - 44) / 8000.0, MediaPlayer.GetDuration(), 3);

            Thread.Sleep(1500);
            Assert.True(ticks >= 1);
            Assert.InRange(MediaPlayer.GetCurrentPosition(), 1.0, 2.5);

            MediaPlayer.Pause();
            Assert.Equal(2, states[states.Count - 1]);
            double held = MediaPlayer.GetCurrentPosition();
            Thread.Sleep(300);
            // While paused, the position must not move at all.
            Assert.Equal(held, MediaPlayer.GetCurrentPosition());

            MediaPlayer.SetCurrentPosition(0.5);
            Assert.Equal(0.5, MediaPlayer.GetCurrentPosition());

            MediaPlayer.Stop();
            Assert.Equal(1, states[states.Count - 1]);
        }
    }
}
