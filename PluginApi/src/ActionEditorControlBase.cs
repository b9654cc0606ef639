/*
 * Validates and stores the type and name that each action editor control carries; derived control
 * constructors pass both through to here.
 */
namespace Zalbevan
{
    using System;
    using System.Text.RegularExpressions;

    public abstract class ActionEditorControlBase
    {
        public ActionEditorControlType Type { get; private set; }
        public String Name { get; private set; }

        protected ActionEditorControlBase(ActionEditorControlType type, String name)
        {
            // Rejects values outside the enum and also its default value, so a control can never
            // carry an unset type.
            if (!Enum.IsDefined(typeof(ActionEditorControlType), type) || type == default(ActionEditorControlType))
            {
                throw new ArgumentException($"Invalid type: {type}", nameof(type));
            }

            // The name must start with an ASCII letter followed only by letters, digits or
            // underscores: '2key' or 'my-key' throws, and a null name makes Regex.IsMatch throw.
            if (!Regex.IsMatch(name, @"^[A-Za-z][A-Za-z0-9_]*$"))
            {
                throw new ArgumentException("Name '" + name + "' is not a valid identifier", nameof(name));
            }

            // Names that start with an uppercase letter pass through FirstCharToLower before being
            // stored.
            if (Char.IsUpper(name[0]))
            {
                name = name.FirstCharToLower();
            }

            this.Type = type;
            this.Name = name;
        }
    }
}
