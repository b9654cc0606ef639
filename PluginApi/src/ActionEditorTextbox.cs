/*
 * Single-line text control with optional length limits, password mode and a regular-expression
 * pattern, all set through chained setters that return the same instance. SetFormat and SetRegex
 * both write the Regex property, so whichever runs last decides the pattern.
 */
using System;

namespace Zalbevan
{
    public class ActionEditorTextbox : ActionEditorTextboxBase<ActionEditorTextbox>
    {
        public Int32 MinLength { get; private set; }

        /// <summary>
        /// Starts at -1, which SetMaxLength can never store since it rejects values below 1.
        /// </summary>
        public Int32 MaxLength { get; private set; } = -1;

        public Boolean PasswordMode { get; private set; } = false;

        public String Regex { get; private set; } = null;

        public ActionEditorTextbox(String name, String labelText, String description = null)
            : base(ActionEditorControlType.Textbox, name, labelText, description)
        { }

        public ActionEditorTextbox SetMinLength(Int32 minLength)
        {
            if (minLength < 0)
            {
                throw new ArgumentException("Minimum length can't be negative", nameof(minLength));
            }
            this.MinLength = minLength;
            return this;
        }

        public ActionEditorTextbox SetMaxLength(Int32 maxLength)
        {
            // Zero fails too, so any maximum set here is at least 1.
            if (maxLength < 1)
            {
                throw new ArgumentException("Maximum length can't be negative", nameof(maxLength));
            }

            this.MaxLength = maxLength;
            return this;
        }

        public ActionEditorTextbox SetPasswordMode()
        {
            this.PasswordMode = true;
            return this;
        }

        public ActionEditorTextbox SetRegex(String regex)
        {
            // Stored as given, including null, with no check of the pattern.
            this.Regex = regex;
            return this;
        }

        public ActionEditorTextbox SetFormat(ActionEditorTextboxFormat format)
        {
            // Only Any is handled, mapping to a pattern that accepts any text on one line; every
            // other value throws.
            switch (format)
            {
                case ActionEditorTextboxFormat.Any:
                    this.Regex = "^.*$";
                    break;

                default:
                    throw new ArgumentException($"Unknown format: {format}", nameof(format));
            }

            return this;
        }
    }
}
