// Stand-in for Mono.Android (Android.Text, Android.Text.Style, Android.Text.Method): spanned text
// and a small HTML reader that keeps the text and turns <a href> into URLSpan spans (other tags are
// dropped, block tags break lines). Not the real platform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Text.Style;
using Java.Lang;
using Object = Java.Lang.Object;

namespace Android.Text
{
    #region Interfaces and enums

    public interface ISpanned : ICharSequence
    {
        Object[] GetSpans(int start, int end, Class type);

        int GetSpanStart(Object tag);

        int GetSpanEnd(Object tag);

        SpanTypes GetSpanFlags(Object tag);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Object what, int start, int end, SpanTypes flags);

        void RemoveSpan(Object what);
    }

    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63
    }

    #endregion

    #region SpannableStringBuilder

    public class SpannableStringBuilder : Object, ISpannable
    {
        private sealed class Span
        {
            public Object What;
            public int Start;
            public int End;
            public SpanTypes Flags;
        }

        private readonly StringBuilder _text = new StringBuilder();
        private readonly List<Span> _spans = new List<Span>();

        public SpannableStringBuilder()
        {
        }

        public SpannableStringBuilder(string text)
        {
            _text.Append(text);
        }

        /// <summary>Copies the text and, when it is spanned, its spans.</summary>
        public SpannableStringBuilder(ICharSequence text)
        {
            _text.Append(text?.ToString());
            if (text is ISpanned spanned)
            {
                foreach (var what in spanned.GetSpans(0, text.Length(), null))
                {
                    SetSpan(what, spanned.GetSpanStart(what), spanned.GetSpanEnd(what), spanned.GetSpanFlags(what));
                }
            }
        }

        public int Length() => _text.Length;

        public char CharAt(int index) => _text[index];

        public SpannableStringBuilder Append(string text)
        {
            _text.Append(text);
            return this;
        }

        public override string ToString() => _text.ToString();

        /// <summary>Spans of the given class (all for null) that touch [start, end], in the order they were set.</summary>
        public Object[] GetSpans(int start, int end, Class type)
        {
            return _spans
                .Where(s => (type == null || type.IsInstance(s.What)) && s.Start <= end && s.End >= start)
                .Where(s => s.Start == s.End || start == end || (s.Start != end && s.End != start))
                .Select(s => s.What)
                .ToArray();
        }

        public int GetSpanStart(Object tag) => Find(tag)?.Start ?? -1;

        public int GetSpanEnd(Object tag) => Find(tag)?.End ?? -1;

        public SpanTypes GetSpanFlags(Object tag) => Find(tag)?.Flags ?? 0;

        public void SetSpan(Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end < start || end > _text.Length)
            {
                throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) is outside 0 ... {_text.Length}");
            }

            var span = Find(what);
            if (span == null)
            {
                _spans.Add(span = new Span { What = what });
            }

            span.Start = start;
            span.End = end;
            span.Flags = flags;
        }

        public void RemoveSpan(Object what) => _spans.RemoveAll(s => ReferenceEquals(s.What, what));

        private Span Find(Object tag) => _spans.FirstOrDefault(s => ReferenceEquals(s.What, tag));
    }

    #endregion

    #region Html

    public static class Html
    {
        private static readonly Regex Token = new Regex(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>|<!--.*?-->|([^<]+)|<", RegexOptions.Singleline);
        private static readonly Regex Href = new Regex(@"href\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
        private static readonly HashSet<string> Blocks = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "p", "div", "ul", "ol", "li", "blockquote", "h1", "h2", "h3", "h4", "h5", "h6"
        };

        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>Legacy mode separates blocks by a blank line, compact mode by a line break.</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var breaks = flags == FromHtmlOptions.ModeLegacy ? 2 : 1;
            var result = new SpannableStringBuilder();
            var text = new StringBuilder();
            var links = new Stack<(string Href, int Start)>();

            foreach (Match m in Token.Matches(source ?? string.Empty))
            {
                var name = m.Groups[2].Value;
                if (m.Groups[4].Success || m.Value == "<")
                {
                    var run = WebUtility.HtmlDecode(Regex.Replace(m.Value, @"\s+", " "));
                    if (text.Length == 0 || text[text.Length - 1] == '\n' || text[text.Length - 1] == ' ')
                    {
                        run = run.TrimStart(' ');
                    }

                    text.Append(run);
                }
                else if (name.Equals("br", StringComparison.OrdinalIgnoreCase))
                {
                    text.Append('\n');
                }
                else if (Blocks.Contains(name))
                {
                    var trailing = text.Length - text.ToString().TrimEnd('\n').Length;
                    if (text.Length > 0)
                    {
                        text.Append('\n', Math.Max(0, breaks - trailing));
                    }
                }
                else if (name.Equals("a", StringComparison.OrdinalIgnoreCase))
                {
                    if (m.Groups[1].Value == "/")
                    {
                        if (links.Count > 0)
                        {
                            var (href, start) = links.Pop();
                            result.Append(text.ToString().Substring(result.Length()));
                            if (href != null && start < text.Length)
                            {
                                result.SetSpan(new URLSpan(href), start, text.Length, SpanTypes.ExclusiveExclusive);
                            }
                        }
                    }
                    else
                    {
                        var href = Href.Match(m.Groups[3].Value);
                        links.Push((href.Success ? WebUtility.HtmlDecode(href.Groups[1].Success ? href.Groups[1].Value : href.Groups[2].Success ? href.Groups[2].Value : href.Groups[3].Value) : null, text.Length));
                    }
                }
            }

            result.Append(text.ToString().Substring(result.Length()));
            return result;
        }
    }

    #endregion
}

namespace Android.Text.Style
{
    #region Spans

    public abstract class CharacterStyle : Object
    {
    }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(Android.Views.View widget);
    }

    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url)
        {
            URL = url;
        }

        public string URL { get; }

        /// <summary>Opens the address with an ACTION_VIEW intent from the view's context.</summary>
        public override void OnClick(Android.Views.View widget)
        {
            // This stub only starts the view intent. Android also adds the app's package name as
            // Browser.EXTRA_APPLICATION_ID, and it logs an ActivityNotFoundException rather than
            // letting it escape.
            widget.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(URL)));
        }
    }

    #endregion
}

namespace Android.Text.Method
{
    #region Movement methods

    public interface IMovementMethod
    {
    }

    /// <summary>Lets a text view's ClickableSpan spans be tapped.</summary>
    public class LinkMovementMethod : Object, IMovementMethod
    {
        private LinkMovementMethod()
        {
        }

        /// <summary>
        /// This stub's movement method is empty and handles no touches. Android's moves focus
        /// through ClickableSpan spans and calls OnClick on a tap.
        /// </summary>
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    #endregion
}
