/*
 * Sanitizes HTML text by matching every tag-like fragment with one regular expression and
 * replacing each match through a callback. Tags whose name is not a key of ValidHtmlTags are
 * dropped while the text between them stays, and allowed tags are rebuilt with only the attributes
 * that their list names. The whitelist is a public static dictionary, so changes to it affect
 * every later call.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalleVo
{

    public static  class HtmlSanitizerExtension
    {
        /// <summary>
        /// Matches one opening, closing or self-closing tag. The tag group holds its name, and each
        /// attr capture holds one name="value" pair or a name without a value. Anything else that
        /// opens a tag matches the last alternative, with no tag group, and so is removed.
        /// </summary>
        private const string HtmlTagPattern = "(?'tag_start'</?)(?'tag'\\w+)((\\s+(?'attr'(?'attr_name'\\w+)(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))?)?)+\\s*|\\s*)(?'tag_end'/?>)|<[a-z!/?][^>]*>?";
        /// <summary>
        /// Keys are tag names and values list the attributes allowed on that tag. An empty list
        /// means every attribute is dropped. Tag names are compared ignoring case, as the pattern does.
        /// </summary>
        public static Dictionary<string, List<string>> ValidHtmlTags = new Dictionary<string, List<string>>(System.StringComparer.OrdinalIgnoreCase) {
            {
                "p",
                new List<string>()
            },
            {
                "b",
                new List<string>()
            },
            {
                "strong",
                new List<string>()
            },
            {
                "ul",
                new List<string>()
            },
            {
                "li",
                new List<string>()
            },
            {
                "br",
                new List<string>()
            },
            {
                "table",
                new List<string>()
            },
            {
                "thead",
                new List<string>()
            },
            {
                "tbody",
                new List<string>()
            },
            {
                "tfoot",
                new List<string>()
            },
            {
                "td",
                new List<string>()
            },
            {
                "tr",
                new List<string>()
            },
            {
                "h4",
                new List<string>()
            },
            {
                "h3",
                new List<string>()
            },
            {
                "h2",
                new List<string>()
            },
            {
                "em",
                new List<string>()
            },
            {
                "mark",
                new List<string>()
            },
            {
                "sub",
                new List<string>()
            },
            {
                "sup",
                new List<string>()
            },
            {
                "q",
                new List<string>()
            },
            {
                "span",
                new List<string>()
            },
            {
                "div",
                new List<string>()
            },
            {
                "blockquote",
                new List<string>()
            },
            {
                "abbr",
                new List<string>() { "title" }
            },
            {
                "acronym",
                new List<string>() { "title" }
            },
            {
                "bdo",
                new List<string>() { "dir" }
            },
            {
                "i",
                new List<string>()
            }
        };

        public static string FilterHtmlToWhitelist(this string text)
        {
            // The Regex is built anew on each call; IgnoreCase lets both alternatives match
            // upper-case tags, and Singleline lets the .*? inside quoted attribute values cross
            // line breaks.
            return new Regex(HtmlTagPattern,
                                   RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline).Replace(text,
                                                             m => {
                                                                 // Matches from the catch-all alternative have an
                                                                 // empty tag group, which no key equals, so comments,
                                                                 // doctype lines and broken tags are removed.
                                                                 // Example: "<script>x</script>" becomes "x".
                                                                 if (!ValidHtmlTags.ContainsKey(m.Groups["tag"].Value))
                                                                     return string.Empty;
                                                                 // The match length bounds the rebuilt tag, since
                                                                 // attributes are only removed and the whitespace
                                                                 // between them collapses to one space.
                                                                 var result = new StringBuilder(m.Length);
                                                                 var tagStart = m.Groups["tag_start"];
                                                                 var tagEnd = m.Groups["tag_end"];
                                                                 var tagName = m.Groups["tag"];
                                                                 var attrs = m.Groups["attr"];
                                                                 result.Append(tagStart.Success ? tagStart.Value : "<");
                                                                 result.Append(tagName.Value);
                                                                 // Each attr capture is one attribute as written,
                                                                 // name and value together. Example: <p class="x">
                                                                 // becomes <p>, while <abbr title="t"> is kept as it
                                                                 // is.
                                                                 foreach (System.Text.RegularExpressions.Capture attr in attrs.Captures)
                                                                 {
                                                                     var equalityCharacterIndex = attr.Value.IndexOf('=');
                                                                     // Attributes without an equals sign, such as a bare
                                                                     // name, are dropped even on tags whose list is not
                                                                     // empty.
                                                                     if (equalityCharacterIndex < 1)
                                                                         continue;
                                                                     var attrName = attr.Value.Substring(0, equalityCharacterIndex);
                                                                     // List.Contains compares exactly, so the name must
                                                                     // match the listed case and have no space before the
                                                                     // equals sign, although the pattern allows that
                                                                     // space and keeps it in attrName.
                                                                     if (!ValidHtmlTags[tagName.Value].Contains(attrName)) // invalid attribute for this tag
                                                                         continue;
                                                                     result.Append(' ');
                                                                     result.Append(attr.Value);
                                                                 }
                                                                 // Keeps "/>" for self-closing input such as <br/>.
                                                                 result.Append(tagEnd.Success ? tagEnd.Value : ">");
                                                                 return result.ToString();
                                                             });
        }
    }
}
