/*
 * Album catalogue calls, each passed straight to one FeedManager over albums.xml that keeps its
 * pictures under Albums; GetAlbumImage finds an album only after GetAlbums has read the list, and
 * gives an empty string otherwise.
 */
using System.Collections.Generic;

namespace FMRadio.Core
{
    public class Album : FeedChannel
    {
    }

    public class AlbumItem : FeedItem
    {
    }

    public static class AlbumManager
    {
        private static readonly FeedManager _feed = new FeedManager("albums", "Albums");

        public static void GetAlbums(ref Dictionary<string, Album> albums)
        {
            _feed.GetChannels(albums);
        }

        public static string GetAlbumImage(string albumId)
        {
            return _feed.GetImage(albumId);
        }

        public static void GetAlbumItems(string albumId, ref Dictionary<string, AlbumItem> albumItems)
        {
            _feed.GetItems(albumId, albumItems);
        }
    }
}
