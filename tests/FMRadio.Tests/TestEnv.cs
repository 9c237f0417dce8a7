using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using FMRadio.Core;
using Xunit;

// The tests share static state (the feed's address, ItemManager, the player): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FMRadio.Tests
{
    /// <summary>
    /// Serves stubs/feed at the FeedUrl of this project's App.config, and points AppDataDir at a
    /// fresh folder, once for the whole run.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string feedDir;

        static TestEnv()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "feed")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            }
            feedDir = Path.Combine(dir, "stubs", "feed");
            IOUtility.AppDataDir = Path.Combine(Path.GetTempPath(), "FMRadioTests-" + Guid.NewGuid().ToString("N"));
            Uri feed = new Uri(FeedManager.feedUrl);
            // The server goes when this process does, however that ends.
            Process.Start("sh", "-c \"python3 -m http.server " + feed.Port + " --bind 127.0.0.1 --directory '" + feedDir + "' 2>/dev/null & " +
                "while kill -0 " + Process.GetCurrentProcess().Id + "; do sleep 1; done; kill $!\"");
            WaitFor(delegate
            {
                try
                {
                    new TcpClient("127.0.0.1", feed.Port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
        }

        // Touching the class runs the static constructor once.
        public static void Start()
        {
        }

        public static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            return done();
        }
    }
}
