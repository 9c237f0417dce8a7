/*
 * Radio catalogue calls, each passed to one FeedManager over radios.xml with pictures under
 * Radios; GetRadioImage needs GetRadios to have run first.
 */
using System.Collections.Generic;

namespace FMRadio.Core
{
    public class Radio : FeedChannel
    {
    }

    public class RadioItem : FeedItem
    {
    }

    public static class RadioManager
    {
        /// <summary>
        /// This FeedManager is separate from the albums' one, so each keeps its own list of
        /// channels.
        /// </summary>
        private static readonly FeedManager _feed = new FeedManager("radios", "Radios");

        public static void GetRadios(ref Dictionary<string, Radio> radios)
        {
            _feed.GetChannels(radios);
        }

        public static string GetRadioImage(string radioId)
        {
            return _feed.GetImage(radioId);
        }

        public static void GetRadioItems(string radioId, ref Dictionary<string, RadioItem> radioItems)
        {
            _feed.GetItems(radioId, radioItems);
        }
    }
}
