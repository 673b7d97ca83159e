using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Portable.Helper
{
    /// <summary>
    /// The readable text of an HTML fragment in one pass: tags dropped, script and style left out,
    /// block tags and runs of white space folded into one space.
    /// </summary>
    static class FastHtmlTextExtractor
    {
        private static readonly HashSet<string> BlockTags = new HashSet<string>
        {
            "br", "p", "div", "li", "ul", "ol", "tr", "td", "th", "table", "h1", "h2", "h3", "h4", "h5", "h6", "hr", "blockquote"
        };

        /// <param name="decode">Whether character references such as &amp;amp; become the characters they stand for.</param>
        public static string Extract(char[] html, bool decode)
        {
            var text = new StringBuilder(html.Length);
            int i = 0;
            while (i < html.Length)
            {
                if (html[i] != '<')
                {
                    text.Append(html[i++]);
                    continue;
                }

                int end = Array.IndexOf(html, '>', i);
                if (end < 0) break;
                string tag = new string(html, i + 1, end - i - 1).Trim();
                string name = tag.TrimStart('/').Split(' ', '\t', '\r', '\n', '/')[0].ToLowerInvariant();
                i = end + 1;

                if ((name == "script" || name == "style") && !tag.StartsWith("/") && !tag.EndsWith("/"))
                {
                    // Their content is code, not text: go on after the closing tag.
                    int close = new string(html).IndexOf("</" + name, i, StringComparison.OrdinalIgnoreCase);
                    int closeEnd = close < 0 ? -1 : Array.IndexOf(html, '>', close);
                    i = closeEnd < 0 ? html.Length : closeEnd + 1;
                }
                else if (BlockTags.Contains(name))
                {
                    text.Append(' ');
                }
            }

            string result = decode ? WebUtility.HtmlDecode(text.ToString()) : text.ToString();
            return string.Join(" ", result.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
