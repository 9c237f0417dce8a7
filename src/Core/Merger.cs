using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace FMRadio.Core
{
    /// <summary>
    /// Marks each word of the origin as heard right or wrong in the dictation. Both texts are
    /// HTML-encoded, so words are split on white space only and entities stay whole.
    /// </summary>
    public class Merger
    {
        private readonly string _dictation;
        private readonly string _origin;

        public Merger(string dictation, string origin)
        {
            _dictation = dictation;
            _origin = origin;
        }

        public string merge()
        {
            MatchCollection words = Regex.Matches(_origin, @"\S+");
            MatchCollection heard = Regex.Matches(_dictation, @"\S+");
            string[] wordKeys = Keys(words);
            string[] heardKeys = Keys(heard);
            int n = wordKeys.Length;
            int m = heardKeys.Length;
            // lcs[i, j]: how many words the origin from i and the dictation from j have in common,
            // in order.
            int[,] lcs = new int[n + 1, m + 1];
            for (int i = n - 1; i >= 0; i--)
            {
                for (int j = m - 1; j >= 0; j--)
                {
                    lcs[i, j] = wordKeys[i] == heardKeys[j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
                }
            }

            // Origin words in the common subsequence are right, the rest wrong. Words that only the
            // dictation has are passed over. White space between the words is kept as it is.
            StringBuilder tagged = new StringBuilder();
            int last = 0;
            for (int i = 0, j = 0; i < n;)
            {
                if (j < m && wordKeys[i] == heardKeys[j])
                {
                    Tag(tagged, words[i], "right", ref last);
                    i++;
                    j++;
                }
                else if (j < m && lcs[i, j + 1] >= lcs[i + 1, j])
                {
                    j++;
                }
                else
                {
                    Tag(tagged, words[i], "wrong", ref last);
                    i++;
                }
            }
            return tagged.Append(_origin, last, _origin.Length - last).ToString();
        }

        private void Tag(StringBuilder tagged, Match word, string cls, ref int last)
        {
            tagged.Append(_origin, last, word.Index - last).Append("<span class=\"" + cls + "\">" + word.Value + "</span>");
            last = word.Index + word.Length;
        }

        // Words compare without case and without the punctuation at their ends.
        private static string[] Keys(MatchCollection words)
        {
            string[] keys = new string[words.Count];
            for (int i = 0; i < keys.Length; i++)
            {
                string w = WebUtility.HtmlDecode(words[i].Value);
                int start = 0;
                int end = w.Length;
                while (start < end && char.IsPunctuation(w[start]))
                {
                    start++;
                }
                while (end > start && char.IsPunctuation(w[end - 1]))
                {
                    end--;
                }
                keys[i] = w.Substring(start, end - start).ToLowerInvariant();
            }
            return keys;
        }
    }
}
