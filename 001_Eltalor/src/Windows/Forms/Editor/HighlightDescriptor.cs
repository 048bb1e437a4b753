/*
 * Describes rules for styling editor tokens: each descriptor carries a color, a font name and a
 * style, and decides for each token whether it applies. Word descriptors match tokens from a fixed
 * list, and regex descriptors match a pattern. Bound descriptors keep state between calls, so
 * every token from a start token through an end token matches. Reset clears that state before a
 * new pass.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Runtime.Serialization;

namespace Eltalor.Windows.Forms.Editor
{
    [Serializable]
    public abstract class HighlightDescriptor
    {
        public Color Color { get; private set; }
        public String Font { get; private set; }
        public FontStyle Style { get; private set; }

        public abstract Boolean IsSpan { get; }

        public HighlightDescriptor(Color color, String font, FontStyle style)
        {
            this.Color = color;
            this.Font = font;
            this.Style = style;
        }

        /// <summary>
        /// Called once per token in order; the bound descriptor's answer depends on the tokens it
        /// has already seen.
        /// </summary>
        public abstract MatchResult Match(String token);

        public abstract void Reset();

    }

    [Serializable]
    public class WordHighlightDescriptor : HighlightDescriptor
    {
        public String[] Words { get; private set; }

        public WordHighlightDescriptor(Color color, String font, FontStyle style, Boolean isAutoComplete, params String[] words)
            : base(color, font, style)
        {
            // Sorts the caller's array in place and keeps it; Match compares with ordinal,
            // case-sensitive ==.
            Array.Sort(words);
            this.Words = words;
        }

        public override bool IsSpan
        {
            get { return false; }
        }

        public override MatchResult Match(String token)
        {

            for (int i = 0; i < Words.Length; ++i)
            {
                if (Words[i] == token)
                    return MatchResult.True;
            }

            return MatchResult.False;
        }

        public override void Reset() { }
    }

    [Serializable]
    public class BoundHighlightDescriptor : HighlightDescriptor
    {
        public String Start { get; private set; }
        public String End { get; private set; }

        /// <summary>
        /// Set by Start and cleared by End or Reset, and kept across Match calls.
        /// </summary>
        private Boolean isMatch;

        public BoundHighlightDescriptor(Color color, String font, FontStyle style, string start, string end)
            : base(color, font, style)
        {
            this.Start = start;
            this.End = end;
        }

        public override bool IsSpan
        {
            get { return true; }
        }

        public override MatchResult Match(String token)
        {
            if (!isMatch && token == Start)
                isMatch = true;
            else if (isMatch && token == End)
            {
                isMatch = false;
                return MatchResult.Finished;
            }

            if (!isMatch)
                return MatchResult.False;

            return MatchResult.True;
        }

        public override void Reset()
        {
            isMatch = false;
        }
    }

    [Serializable]
    public class RegexHighlightDescriptor : HighlightDescriptor
    {
        /// <summary>
        /// The pattern is kept so the non-serialized regex can be rebuilt after deserialization.
        /// </summary>
        String pattern;
        [NonSerialized]
        Regex re;

        public RegexHighlightDescriptor(Color color, String font, FontStyle style, String pattern)
            : base(color, font, style)
        {
            this.pattern = pattern;
            re = new Regex(pattern);
        }

        /// <summary>
        /// Regex is not serializable under Mono, so it is built again from the pattern.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            re = new Regex(pattern);
        }

        /// <summary>
        /// Each token is matched on its own, as with words; there is no span state to keep.
        /// </summary>
        public override bool IsSpan
        {
            get { return false; }
        }

        public override MatchResult Match(string token)
        {
            // IsMatch searches anywhere in the token unless the pattern is anchored, so "\d"
            // matches "a1".
            return re.IsMatch(token) ? MatchResult.True : MatchResult.False;
        }

        /// <summary>
        /// No state to clear.
        /// </summary>
        public override void Reset()
        {
            
        }
    }
}
