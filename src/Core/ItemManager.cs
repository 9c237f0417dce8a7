using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FMRadio.Core
{
    // An item of a channel or an album: what it takes to play, download and dictate it. Items.xml
    // keeps them across runs.
    public class ItemInfo
    {
        public string itemId;
        public string title;
        public string audioUrl;
        public string imageUrl;
        public string originTxt;
    }

    /// <summary>
    /// The items the program knows, by id. The form's workers call it from pool threads at once,
    /// so every use holds the lock on _items.
    /// </summary>
    public static class ItemManager
    {
        private static readonly Dictionary<string, ItemInfo> _items = new Dictionary<string, ItemInfo>();

        public static void InitItems(Dictionary<string, ItemInfo> items)
        {
            lock (_items)
            {
                foreach (var v in items)
                {
                    _items[v.Key] = v.Value;
                }
            }
        }

        public static void AddItem(ItemInfo item)
        {
            lock (_items)
            {
                _items[item.itemId] = item;
            }
        }

        public static void SaveItems()
        {
            lock (_items)
            {
                File.WriteAllText(IOUtility.AppDataDir + "\\FMRadio\\Items.xml", ObjectSerializer<List<ItemInfo>>.ToXml(new List<ItemInfo>(_items.Values)), Encoding.UTF8);
            }
        }

        public static Dictionary<string, ItemInfo> GetAllItems()
        {
            lock (_items)
            {
                return new Dictionary<string, ItemInfo>(_items);
            }
        }

        public static string GetItemAudioUrl(string itemId)
        {
            ItemInfo item = GetItem(itemId);
            return item == null ? null : item.audioUrl;
        }

        // One file an item, named by its id, beside the lists.
        public static string GetItemAudioPath(string itemId)
        {
            ItemInfo item = GetItem(itemId);
            return item == null ? null : IOUtility.AppDataDir + "\\FMRadio\\" + itemId + Path.GetExtension(item.audioUrl);
        }

        public static string GetItemImage(string itemId)
        {
            ItemInfo item = GetItem(itemId);
            return item == null ? null : item.imageUrl;
        }

        public static string GetItemOriginTxt(string itemId)
        {
            ItemInfo item = GetItem(itemId);
            return item == null ? null : item.originTxt;
        }

        private static ItemInfo GetItem(string itemId)
        {
            ItemInfo item;
            lock (_items)
            {
                _items.TryGetValue(itemId, out item);
            }
            return item;
        }
    }
}
