/*
 * Converts a light markup into HTML or strips it. The markup covers [URI="url"]text[/URI] links
 * and +underline+, _italic_ and *bold* spans. CreateHtmlString encodes the text, turns newlines
 * into line breaks, replaces links, applies spans and wraps the result in html/body.
 * RemoveMarkdowns runs the same link and span passes with empty replacements. ReplaceFormatTags
 * builds one string.Format template per character, keeping parenthesized absolute URIs, HTML tags
 * and entities intact while each indicator wraps the characters between a matched pair.
 * ReplaceOnce and a masking helper sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// One inline marker: its indicator and the strings placed before and after each character
        /// between a matched pair.
        /// </summary>
        public struct FormatInfo
        {
            public string Indicator { get; set; }
            public string StartReplacementString { get; set; }
            public string EndReplacementString { get; set; }
        }

        private static readonly Dictionary<string, FormatInfo> FormatInfos =
            new Dictionary<string, FormatInfo>
            {
                {
                    "+",
                    new FormatInfo
                    {
                        Indicator = "+",
                        StartReplacementString = "<u>",
                        EndReplacementString = "</u>",
                    }
                },
                {
                    "_",
                    new FormatInfo
                    {
                        Indicator = "_",
                        StartReplacementString = "<i>",
                        EndReplacementString = "</i>",
                    }
                },
                {
                    "*",
                    new FormatInfo
                    {
                        Indicator = "*",
                        StartReplacementString = "<b>",
                        EndReplacementString = "</b>",
                    }
                }
            };

        /// <summary>
        /// Emits an anchor only when the URL's scheme passes the check; otherwise only the link
        /// text remains.
        /// </summary>
        private static readonly Func<string, string, string> LinkToHtmlTagReplacement = (link, text) =>
            IsAllowedLinkScheme(link) ? $"<a href=\"{link}\">{text}</a>" : text;

        /// <summary>
        /// Decodes entities and takes the text before the first colon, dropping whitespace and
        /// control characters and lowercasing it. So " Java\tScript:" still yields "javascript" and
        /// is rejected. A link with no colon has no scheme and is allowed.
        /// </summary>
        private static bool IsAllowedLinkScheme(string link)
        {
            var decoded = System.Web.HttpUtility.HtmlDecode(link);
            var colonIndex = decoded.IndexOf(':');
            if (colonIndex < 0)
            {
                return true;
            }

            var scheme = new string(decoded.Substring(0, colonIndex)
                .Where(ch => !char.IsWhiteSpace(ch) && !char.IsControl(ch)).ToArray()).ToLowerInvariant();
            return scheme != "javascript" && scheme != "vbscript" && scheme != "data";
        }

        private static readonly Func<string, string, string> LinkToPlainTextReplacement = (link, text) => text;

        private const string HtmlTagPattern = "<[^>]+>";

        /// <summary>
        /// Ordinal search that replaces only the first occurrence, or returns the input unchanged
        /// when there is none. For example, "a-b-c" with "-" to "+" gives "a+b-c". An empty
        /// oldValue is found at 0, so newValue is prepended.
        /// </summary>
        public static string ReplaceOnce(this string input, string oldValue, string newValue)
        {
            var index = input.IndexOf(oldValue, StringComparison.Ordinal);

            if (index < 0)
            {
                return input;
            }

            var oldValueLength = oldValue.Length;

            var firstSubstring = index > 0 ? input.Substring(0, index) : string.Empty;
            var lastSubstring = index + oldValueLength < input.Length
                ? input.Substring(index + oldValueLength)
                : string.Empty;

            return firstSubstring + newValue + lastSubstring;
        }

        public static string CreateHtmlString(this string value)
        {
            // Encoding first turns user-typed < and & into entities, so the only raw tags
            // afterwards are the ones inserted here. The quotes are encoded as well, which is why
            // the link pattern accepts &quot;.
            var text = System.Web.HttpUtility.HtmlEncode(value);

            text = text.Replace(Environment.NewLine, Constants.HtmlLineBreak);

            // Links are replaced before spans so their anchor tags exist as raw tags and are
            // skipped by the span pass, keeping markers inside a URL untouched.
            text = ReplaceLinks(text, LinkToHtmlTagReplacement);
            text = ReplaceFormatTags(text, FormatInfos);

            return $"<html><body>{text}</body></html>";
        }

        /// <summary>
        /// Copies each indicator with empty start and end strings, so matched markers are dropped
        /// and the enclosed text kept; links shrink to their text. For example, "*hi*
        /// [URI="u"]site[/URI]" becomes "hi site".
        /// </summary>
        public static string RemoveMarkdowns(this string value)
        {
            var formatInfos = new Dictionary<string, FormatInfo>();
            foreach (var pair in FormatInfos)
            {
                formatInfos.Add(pair.Key, new FormatInfo()
                {
                    Indicator = pair.Value.Indicator,
                    StartReplacementString = string.Empty,
                    EndReplacementString = string.Empty

                });
            }

            var text = ReplaceLinks(value, LinkToPlainTextReplacement);

            return ReplaceFormatTags(text, formatInfos);
        }

        /// <summary>
        /// Формирование строки с учётом разметки. 
        /// На основе символов разметки формируются шаблоны "{0}", в которых заменяются индикаторы, находящиеся в этой позиции.
        /// В конце выполняется string.Format с шаблоном.
        /// </summary>
        /// <param name="text">Вычисляемый текст</param>
        /// <param name="formatInfos">Информация по форматированию</param>
        /// <returns>Текст в HTML</returns>
        public static string ReplaceFormatTags(string text, Dictionary<string, FormatInfo> formatInfos)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            // Positions inside parenthesized absolute URIs or HTML tags print as themselves and
            // never open, close or get wrapped.
            var ignoreMarkdownPositions = GetIgnoreMarkdownPositions(text, "(", ")", 0);

            var textLength = text.Length;
            // Each template is "{0}" to print the character, empty to drop it, or a literal such
            // as a whole entity.
            var formatTemplates = new string[textLength];

            var unicodeTemplateBuilder = new StringBuilder();

            for (var i = 0; i < textLength; i++)
            {
                // A gathered '&' that meets a character which cannot be part of an entity is
                // restored as plain characters.
                if (unicodeTemplateBuilder.Length > 0 &&
                    (ignoreMarkdownPositions[i] || !(char.IsLetterOrDigit(text[i]) || text[i] == '#' || text[i] == ';')))
                {
                    // The gathered characters sit just before i and are reset to print as
                    // themselves. For example, in "&x " the space restores the '&' and 'x'
                    // positions.
                    for (var j = 1; j <= unicodeTemplateBuilder.Length; j++)
                    {
                        formatTemplates[i - j] = "{0}";
                    }

                    unicodeTemplateBuilder.Clear();
                }

                if (ignoreMarkdownPositions[i])
                {
                    formatTemplates[i] = "{0}";
                    continue;
                }

                var c = text[i];
                // Entities such as "&amp;" are gathered whole and emitted at their closing ';' so
                // that format tags never split an entity.
                if (c == '&')
                {
                    formatTemplates[i] = string.Empty;
                    unicodeTemplateBuilder.Append(c);
                    continue;
                }

                if (unicodeTemplateBuilder.Length > 0)
                {
                    unicodeTemplateBuilder.Append(c);
                    if (c == ';')
                    {
                        // At the closing ';' the whole entity becomes this position's template,
                        // while its earlier characters print nothing. The entity is therefore
                        // emitted, and later wrapped, as one unit.
                        formatTemplates[i] = unicodeTemplateBuilder.ToString();
                        unicodeTemplateBuilder.Clear();
                    }
                    else
                    {
                        formatTemplates[i] = string.Empty;
                    }
                }
                else
                {
                    formatTemplates[i] = "{0}";
                }
            }

            // An entity still open at the end of the text is printed as plain characters.
            var unicodeCount = unicodeTemplateBuilder.Length;
            if (unicodeCount > 0)
            {
                var lastIndex = textLength - 1;
                for (var i = 0; i < unicodeCount; i++)
                {
                    formatTemplates[lastIndex - i] = "{0}";
                }

                unicodeTemplateBuilder.Clear();
            }

            // Each indicator pass edits the shared array and wraps whatever earlier passes left,
            // so spans of different kinds nest.
            foreach (var pair in formatInfos)
            {
                formatTemplates = GetFormatTemplates(text, pair.Value, 1, ignoreMarkdownPositions, formatTemplates);
            }

            var stringBuilder = new StringBuilder();
            var index = -1;

            // Each character is formatted into its own template, so empty templates vanish and
            // literal templates replace their character.
            foreach (var character in text)
            {
                index++;

                // ReSharper disable once CoVariantArrayConversion
                stringBuilder.Append(string.Format(formatTemplates[index], character));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Keeps the first textLength characters, or all but the last when the text is not longer
        /// than that, then appends asteriskLength asterisks. Null, blank or single-character input
        /// gives asterisks only. For example, "secret" becomes "sec***" and "ab" becomes "a***".
        /// </summary>
        public static string Obfuscate(this string text, int textLength = 3, int asteriskLength = 3)
        {
            var builder = new StringBuilder();

            if (string.IsNullOrWhiteSpace(text) || text.Length == 1)
            {
                for (var i = 0; i < asteriskLength; i++)
                {
                    builder.Append("*");
                }

                return builder.ToString();
            }

            if (text.Length > textLength)
            {
                builder.Append(text.Substring(0, textLength));
            }
            else
            {
                builder.Append(text.Substring(0, text.Length - 1));
            }

            for (var i = 0; i < asteriskLength; i++)
            {
                builder.Append("*");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns one flag per character of text, set for parenthesized groups that parse as
        /// absolute URIs and for anything shaped like an HTML tag. The offset lets the scan start
        /// later, and match positions are shifted back to full-text indexes.
        /// </summary>
        private static bool[] GetIgnoreMarkdownPositions(string text, string linkPrefix, string linkPostfix, int offset)
        {
            var newText = text.Substring(offset);

            var ignoreMarkdownPositions = new bool[text.Length];
            var matches = Regex.Matches(newText, "\\" + linkPrefix + "(.*?)\\" + linkPostfix);

            var sourceSubstringIndex = 0;

            foreach (Match match in matches)
            {
                var linkSubstring = match.Value.Substring(
                    linkPrefix.Length,
                    match.Value.Length - linkPostfix.Length);

                if (!Uri.TryCreate(linkSubstring, UriKind.Absolute, out _))
                {
                    continue;
                }

                // The match is searched again from just past the previously marked match, so
                // repeated identical groups map to successive positions.
                var index = newText.IndexOf(match.Value, sourceSubstringIndex, StringComparison.InvariantCulture);
                if (index < 0)
                {
                    continue;
                }

                sourceSubstringIndex = index + match.Value.Length;
                var fullIndex = offset + index;

                for (var j = 0; j < match.Value.Length; j++)
                {
                    ignoreMarkdownPositions[j + fullIndex] = true;
                }
            }

            // Tag matches use Match.Index directly, which is relative to the substring, hence the
            // added offset.
            var matchesXml = Regex.Matches(newText, HtmlTagPattern);

            foreach (Match match in matchesXml)
            {
                for (var j = match.Index; j < match.Index + match.Length; j++)
                {
                    ignoreMarkdownPositions[offset + j] = true;
                }
            }

            return ignoreMarkdownPositions;
        }

        /// <summary>
        /// Pairs occurrences of one indicator left to right and rewrites the templates: both
        /// markers are emptied and each character between them is wrapped.
        /// </summary>
        private static string[] GetFormatTemplates(
            string text,
            FormatInfo formatInfo,
            int minCharsBetweenFormatIndicators,
            bool[] ignoreMarkdownPositions,
            string[] formatTemplates)
        {
            var indicator = formatInfo.Indicator;

            var indicatorLength = indicator.Length;
            var textLength = text.Length;

            var index = text.IndexOf(indicator, StringComparison.InvariantCulture);

            while (index >= 0)
            {
                var startIndex = index + indicatorLength;
                // An indicator at the very end has nothing after it to format, and no later one
                // can either, so the pass ends.
                if (startIndex >= textLength)
                {
                    return formatTemplates;
                }

                var firstChar = text[startIndex];
                // An opener needs a non-whitespace character right after it and must lie outside
                // ignored regions; for example, "a * b" does not open.
                if (!string.IsNullOrWhiteSpace(firstChar.ToString()) && !ignoreMarkdownPositions[index])
                {
                    // The closer is searched at least minCharsBetweenFormatIndicators past the
                    // opener, so "**" cannot pair with itself.
                    var innerIndex =
                        text.IndexOf(
                            indicator,
                            index + indicatorLength + minCharsBetweenFormatIndicators,
                            StringComparison.InvariantCulture);

                    var validated = false;
                    while (innerIndex >= 0)
                    {
                        // A closer needs a non-whitespace character right before it; failing
                        // candidates are skipped and the next occurrence is tried.
                        if (!string.IsNullOrWhiteSpace(text[innerIndex - 1].ToString()) && !ignoreMarkdownPositions[innerIndex])
                        {
                            validated = true;
                            break;
                        }

                        innerIndex = text.IndexOf(indicator, innerIndex + indicatorLength, StringComparison.InvariantCulture);
                    }

                    // With no valid closer the whole pass for this indicator stops, so later
                    // markers of this kind stay literal.
                    if (!validated)
                    {
                        break;
                    }

                    for (var i = 0; i < indicatorLength; i++)
                    {
                        formatTemplates[i + index] = string.Empty;
                        formatTemplates[i + innerIndex] = string.Empty;
                    }

                    // Every character between gets its own wrap, so "*ab*" becomes
                    // "<b>a</b><b>b</b>". Empty entity positions and ignored positions are
                    // skipped, so an entity is wrapped once at its ';'.
                    for (var i = index + indicatorLength; i < innerIndex; i++)
                    {
                        var template = formatTemplates[i];
                        if (template == string.Empty || ignoreMarkdownPositions[i])
                        {
                            continue;
                        }

                        // ReSharper disable once UseStringInterpolation
                        formatTemplates[i] = formatInfo.StartReplacementString + template + formatInfo.EndReplacementString;
                    }

                    // Scanning resumes after the closer, so a closer never also opens the next
                    // span.
                    index = innerIndex;
                }

                index = text.IndexOf(indicator, index + indicatorLength, StringComparison.InvariantCulture);
            }

            return formatTemplates;
        }

        private static string ReplaceLinks(string text, Func<string, string, string> replacementFunc)
        {
            // The URL may be quoted with '"' or "&quot;", since CreateHtmlString encodes the
            // quotes before this runs.
            var matches = Regex.Matches(
                text,
                "\\[URI=(\"|&quot;)(?<linkUrl>(?:.)+?)(\"|&quot;)\\](?<linkText>(?:.)+?)\\[\\/URI\\]");

            // Matches come from the unedited text, so each replacement's length change is
            // accumulated in offset to shift later match indexes. For example, a 30-character
            // match replaced by 4 characters moves the next match 26 to the left.
            var offset = 0;
            
            foreach (Match match in matches)
            {
                var fullUri = match.Value;
                var linkUrl = match.Groups["linkUrl"].Value;
                var linkText = match.Groups["linkText"].Value;

                var newValue = replacementFunc.Invoke(linkUrl, linkText);

                var index = match.Index + offset;

                text = text.Substring(0, index) + newValue + text.Substring(index + fullUri.Length);

                offset += newValue.Length - fullUri.Length;
            }

            return text;
        }
    }
}
