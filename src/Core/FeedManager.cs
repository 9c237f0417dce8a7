using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace FMRadio.Core
{
    // A channel or an album, as the feed lists them.
    public class FeedChannel
    {
        public string id;
        public string title;
        public string imageUrl;
    }

    // A channel's or an album's item, as the page lists it.
    public class FeedItem
    {
        public string itemId;
        public string title;
    }

    /// <summary>
    /// One of the feed's two catalogues, radios or albums: <name>.xml lists them, <name>/<id>.xml
    /// holds one's items. URLs in the feed are relative to FeedUrl.
    /// </summary>
    public class FeedManager
    {
        public static string feedUrl = ConfigurationManager.AppSettings["FeedUrl"];

        private readonly string _name;
        private readonly string _imageDir;
        // The channels last read, whose pictures GetImage fetches.
        private Dictionary<string, FeedChannel> _channels = new Dictionary<string, FeedChannel>();

        public FeedManager(string name, string imageDir)
        {
            _name = name;
            _imageDir = imageDir;
        }

        public void GetChannels<T>(Dictionary<string, T> channels) where T : FeedChannel
        {
            List<T> list = Read<List<T>>(_name + ".xml");
            Dictionary<string, FeedChannel> known = new Dictionary<string, FeedChannel>();
            foreach (T c in list ?? new List<T>())
            {
                channels[c.id] = c;
                known[c.id] = c;
            }
            _channels = known;
        }

        // The local path of the channel's picture, downloaded under AppDataDir\FMRadio\<imageDir>
        // the first time.
        public string GetImage(string id)
        {
            FeedChannel channel;
            if (!_channels.TryGetValue(id, out channel))
            {
                return "";
            }
            string imagePath = IOUtility.AppDataDir + "\\FMRadio\\" + _imageDir + "\\" + id + Path.GetExtension(channel.imageUrl);
            if (!File.Exists(imagePath))
            {
                HttpUtil.HttpDownload(Resolve(channel.imageUrl), imagePath);
            }
            return imagePath;
        }

        // Every item's ItemInfo goes to ItemManager, so it can be played, downloaded and dictated
        // by its id.
        public void GetItems<T>(string id, Dictionary<string, T> items) where T : FeedItem, new()
        {
            foreach (ItemInfo info in Read<List<ItemInfo>>(_name + "/" + id + ".xml") ?? new List<ItemInfo>())
            {
                info.audioUrl = Resolve(info.audioUrl);
                info.imageUrl = Resolve(info.imageUrl);
                ItemManager.AddItem(info);
                items[info.itemId] = new T { itemId = info.itemId, title = info.title };
            }
        }

        // An unreachable feed, or one that can't be read, gives null.
        private static T Read<T>(string path) where T : class
        {
            try
            {
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    return ObjectSerializer<T>.FromXml(client.DownloadString(Resolve(path)), null);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Resolve(string url)
        {
            return new Uri(new Uri(feedUrl), url).ToString();
        }
    }
}
