using System.Net;

namespace FMRadio.Core
{
    public static class StringUtil
    {
        // Quotes are encoded too: titles go into attributes.
        public static string HtmlEncode(string s)
        {
            return WebUtility.HtmlEncode(s);
        }

        // Full-width characters, as a Chinese input method types them, to their half-width forms.
        public static string ToDBC(string s)
        {
            char[] c = s.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == '\u3000')
                {
                    c[i] = ' ';
                }
                else if (c[i] >= '\uFF01' && c[i] <= '\uFF5E')
                {
                    c[i] = (char)(c[i] - 0xFEE0);
                }
            }
            return new string(c);
        }
    }
}
