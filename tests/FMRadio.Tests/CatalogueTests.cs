/*
 * Runs the catalogue code against the feed that TestEnv.Start sets up, which the constructor calls
 * before each test. The tests cover the channel and album lists, one channel's items and picture,
 * an unreachable feed, the saved list and items, and downloads added and removed through the form.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using FMRadio.Core;
using FMRadio.Main;
using Xunit;

namespace FMRadio.Tests
{
    public class CatalogueTests
    {
        public CatalogueTests()
        {
            TestEnv.Start();
        }

        [Fact]
        public void ChannelsAndAlbumsComeFromTheFeed()
        {
            Dictionary<string, Radio> radios = new Dictionary<string, Radio>();
            RadioManager.GetRadios(ref radios);
            Dictionary<string, Album> albums = new Dictionary<string, Album>();
            AlbumManager.GetAlbums(ref albums);
            // Comparing the key collection checks order as well: r1 and then r2, in the order
            // GetChannels added them.
            Assert.Equal(new[] { "r1", "r2" }, radios.Keys);
            Assert.Equal("Morning News", radios["r1"].title);
            Assert.Equal("Short Stories", albums["a2"].title);
        }

        [Fact]
        public void ChannelItemsBecomePlayableAndItsPictureIsKept()
        {
            Dictionary<string, Radio> radios = new Dictionary<string, Radio>();
            // GetRadios must come first, because GetImage looks the id up among the channels read
            // last.
            RadioManager.GetRadios(ref radios);
            string image = RadioManager.GetRadioImage("r2");
            Assert.Equal(IOUtility.AppDataDir + "\\FMRadio\\Radios\\r2.png", image);
            Assert.True(File.Exists(image));

            Dictionary<string, RadioItem> items = new Dictionary<string, RadioItem>();
            RadioManager.GetRadioItems("r2", ref items);
            Assert.Equal("Honey bees", items["r2-2"].title);
            Assert.Equal(FeedManager.feedUrl + "audio/r2-2.wav", ItemManager.GetItemAudioUrl("r2-2"));
        }

        [Fact]
        public void AnUnreachableFeedGivesNothing()
        {
            string feedUrl = FeedManager.feedUrl;
            // Read catches the failed request and gives null, which GetChannels and GetItems treat
            // as an empty list.
            FeedManager.feedUrl = "http://127.0.0.1:9/";
            try
            {
                Dictionary<string, Album> albums = new Dictionary<string, Album>();
                AlbumManager.GetAlbums(ref albums);
                Dictionary<string, AlbumItem> items = new Dictionary<string, AlbumItem>();
                AlbumManager.GetAlbumItems("a1", ref items);
                Assert.Empty(albums);
                Assert.Empty(items);
            }
            finally
            {
                // feedUrl is static and shared by every FeedManager, so it is restored even when
                // an assertion fails.
                FeedManager.feedUrl = feedUrl;
            }
        }

        [Fact]
        public void SaveListKeepsTheListAndItsItems()
        {
            Dictionary<string, AlbumItem> items = new Dictionary<string, AlbumItem>();
            // Reading a1's items first puts a1-2 into ItemManager, so the saved Items.xml can hold
            // it.
            AlbumManager.GetAlbumItems("a1", ref items);
            new FMRadioDlg().SaveList("a1-2\tAsking the way");

            string itemsXml = IOUtility.AppDataDir + "\\FMRadio\\Items.xml";
            List<ItemInfo> saved = null;
            // Polls until Items.xml parses, so the test does not depend on when the file gets
            // written.
            Assert.True(TestEnv.WaitFor(delegate
            {
                try
                {
                    saved = ObjectSerializer<List<ItemInfo>>.FromXml(File.ReadAllText(itemsXml, Encoding.UTF8), null);
                    return true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }));
            byte[] list = File.ReadAllBytes(IOUtility.AppDataDir + "\\FMRadio\\List.txt");
            // Encoding.Unicode is UTF-16 little-endian: the first two bytes must be its byte-order
            // mark and the rest the text as passed.
            Assert.Equal(Encoding.Unicode.GetPreamble(), new[] { list[0], list[1] });
            Assert.Equal("a1-2\tAsking the way", Encoding.Unicode.GetString(list, 2, list.Length - 2));

            ItemInfo item = saved.Find(i => i.itemId == "a1-2");
            // Loading the parsed item under another key checks that originTxt and audioUrl survive
            // the XML round trip.
            ItemManager.InitItems(new Dictionary<string, ItemInfo> { { "saved", item } });
            Assert.Equal("Excuse me, could you tell me how to get to the station?", ItemManager.GetItemOriginTxt("saved"));
            Assert.Equal(FeedManager.feedUrl + "audio/a1-2.wav", ItemManager.GetItemAudioUrl("saved"));
        }

        [Fact]
        public void DownloadsAreAddedAndRemoved()
        {
            Dictionary<string, RadioItem> items = new Dictionary<string, RadioItem>();
            RadioManager.GetRadioItems("r1", ref items);
            Dictionary<string, Radio> radios = new Dictionary<string, Radio>();
            RadioManager.GetRadios(ref radios);
            string image = RadioManager.GetRadioImage("r1");
            // GetItemAudioPath only builds the name from the id and the audio URL's extension, so
            // it works before any download.
            string first = ItemManager.GetItemAudioPath("r1-1");
            string second = ItemManager.GetItemAudioPath("r1-2");
            FMRadioDlg dlg = new FMRadioDlg();

            dlg.AddItem("r1-1");
            dlg.AddItem("r1-2");
            Assert.True(TestEnv.WaitFor(() => File.Exists(first) && File.Exists(second)));
            Assert.Equal(File.ReadAllBytes(Path.Combine(TestEnv.feedDir, "audio", "r1-1.wav")), File.ReadAllBytes(first));

            dlg.RemoveItem("r1-1");
            // Checked without waiting, so RemoveItem must delete the file before it returns;
            // RemoveAllItems is polled instead, and the channel picture must go too.
            Assert.False(File.Exists(first));
            Assert.True(File.Exists(second));

            dlg.RemoveAllItems();
            Assert.True(TestEnv.WaitFor(() => !File.Exists(second) && !File.Exists(image)));
        }
    }
}
