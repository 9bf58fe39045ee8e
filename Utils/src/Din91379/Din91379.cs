/*
 * Defines an abstract message-only base exception and a concrete exception that builds its message
 * from an invalid glyph and the string it occurred in.
 */
using System;

namespace Din91379
{
    public abstract class Din91379Exception : Exception
    {
        public Din91379Exception(string message) : base(message) { }
    }

    public class InvalidGlyphException : Din91379Exception
    {
        private readonly string value;
        private readonly string invalidGlyph;

        /// <summary>
        /// The message names the glyph first and the whole value second; both are also stored in
        /// the fields above.
        /// </summary>
        public InvalidGlyphException(string value, string invalidGlyph)
                : base(string.Format("Found invalid glyph '{0}' in '{1}'", invalidGlyph, value))
        {
            this.value = value;
            this.invalidGlyph = invalidGlyph;
        }
    }
}
