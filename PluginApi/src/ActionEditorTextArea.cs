/*
 * Multi-line text control whose length bounds are set through chained setters that validate their
 * input and return the same instance.
 */
using System;

namespace Zalbevan
{
    public class ActionEditorTextArea : ActionEditorTextboxBase<ActionEditorTextArea>
    {
        public Int32 MinLength { get; private set; }

        /// <summary>
        /// Starts at -1, a value SetMaxLength can never store because it rejects anything below 1.
        /// </summary>
        public Int32 MaxLength { get; private set; } = -1;

        public ActionEditorTextArea(String name, String labelText, String description = null)
            : base(ActionEditorControlType.TextArea, name, labelText, description)
        { }

        public ActionEditorTextArea SetMinLength(Int32 minLength)
        {
            if (minLength < 0)
            {
                throw new ArgumentException("Minimum length can't be negative", nameof(minLength));
            }
            this.MinLength = minLength;
            return this;
        }

        public ActionEditorTextArea SetMaxLength(Int32 maxLength)
        {
            // Zero is rejected as well, so any maximum set here is at least 1.
            if (maxLength < 1)
            {
                throw new ArgumentException("Maximum length can't be negative", nameof(maxLength));
            }
            this.MaxLength = maxLength;
            return this;
        }
    }
}
