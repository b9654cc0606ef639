/*
 * Represents a keyboard input chosen in the action editor, either as a single character or as a
 * key with modifiers plus a layout id, display name and native data. The mode is fixed at
 * construction, and setters meant for the other mode throw InvalidOperationException. ToString
 * writes a character as four hex digits and a key as four combined parts, and TryParse reads both
 * forms back, choosing the mode from the number of parts. Equality and hashing look at the mode,
 * the character or key, and the layout id, but never at the display name or native data.
 */
namespace Zalbevan
{
    using System;
    using System.Globalization;

    public class ActionEditorKeyboardKeyParameter : IEquatable<ActionEditorKeyboardKeyParameter>
    {
        /// <summary>
        /// Assigned only in the constructors, so a parameter never changes between character and
        /// key mode.
        /// </summary>
        private readonly ActionEditorKeyboardKeyBehavior _behavior;

        public String DisplayName { get; private set; }
        public Char KeyboardChar { get; private set; }
        public KeyboardKey KeyboardKey { get; private set; }
        public UInt32 KeyboardLayoutId { get; private set; }
        public String NativeData { get; private set; }

        public ActionEditorKeyboardKeyParameter(Char keyboardChar)
        {
            this._behavior = ActionEditorKeyboardKeyBehavior.KeyboardChar;
            this.SetKeyboardChar(keyboardChar);
        }

        public ActionEditorKeyboardKeyParameter(KeyboardKey keyboardKey, UInt32 keyboardLayoutId, String displayName, String nativeData)
        {
            this._behavior = ActionEditorKeyboardKeyBehavior.KeyboardKey;
            this.SetKeyboardKey(keyboardKey, keyboardLayoutId, displayName, nativeData);
        }

        public Boolean IsKeyboardChar() => this._behavior == ActionEditorKeyboardKeyBehavior.KeyboardChar;
        public Boolean IsKeyboardKey() => this._behavior == ActionEditorKeyboardKeyBehavior.KeyboardKey;

        /// <summary>
        /// Throws in key mode; otherwise stores the character and derives DisplayName: "" for the
        /// null character, U+FFFD for control, line or paragraph separator and unassigned
        /// characters, and the character itself otherwise. For example a tab is a control character
        /// and shows as U+FFFD, while 'a' shows as "a". It always returns true.
        /// </summary>
        public Boolean SetKeyboardChar(Char keyboardChar)
        {
            this.EnsureKeyboardChar();

            this.KeyboardChar = keyboardChar;

            if (this.KeyboardChar == (Char)0)
            {
                this.DisplayName = "";
            }
            else
            {
                var charUniCat = Char.GetUnicodeCategory(this.KeyboardChar);
                switch (charUniCat)
                {
                    // unprintable characters
                    case UnicodeCategory.Control:
                    case UnicodeCategory.LineSeparator:
                    case UnicodeCategory.ParagraphSeparator:
                    case UnicodeCategory.OtherNotAssigned:
                        this.DisplayName = "\ufffd";
                        break;
                    default:
                        this.DisplayName = $"{keyboardChar}";
                        break;
                }
            }
            return true;
        }

        public Boolean SetKeyboardKey(KeyboardKey keyboardKey, UInt32 keyboardLayoutId, String displayName, String nativeData)
        {
            this.EnsureKeyboardKey();

            this.KeyboardKey = keyboardKey;
            this.KeyboardLayoutId = keyboardLayoutId;
            // A null displayName falls back to the key's own display name; if the key is null too,
            // DisplayName becomes null.
            this.DisplayName = displayName ?? this.KeyboardKey?.GetDisplayName();
            this.NativeData = nativeData;
            return true;
        }

        /// <summary>
        /// Keeps the current modifiers and swaps only the virtual key; display name and native data
        /// are reset, so the display name is taken from the new key. It reads
        /// KeyboardKey.ModifierKey, so a key must already be present.
        /// </summary>
        public Boolean SetVirtualKeyCode(VirtualKeyCode virtualKeyCode, UInt32 keyboardLayoutId)
        {
            this.EnsureKeyboardKey();

            var newKeyboardKey = new KeyboardKey(virtualKeyCode, this.KeyboardKey.ModifierKey);
            this.SetKeyboardKey(newKeyboardKey, keyboardLayoutId, null, null);
            return true;
        }

        /// <summary>
        /// True only when every flag in modifierKey is set; a null key counts as no modifiers, and
        /// asking about ModifierKey.None is always true.
        /// </summary>
        public Boolean GetModifierKey(ModifierKey modifierKey) => (this.KeyboardKey?.ModifierKey ?? ModifierKey.None).HasFlag(modifierKey);

        /// <summary>
        /// Sets or clears the given flags while keeping the others: with Shift and Control held,
        /// clearing Shift leaves Control. The virtual key is read from the current KeyboardKey, and
        /// display name and native data are reset as in SetVirtualKeyCode.
        /// </summary>
        public Boolean SetModifierKey(ModifierKey modifierKey, Boolean setModifier, UInt32 keyboardLayoutId)
        {
            var oldModifierKey = this.KeyboardKey?.ModifierKey ?? ModifierKey.None;
            var newModifierKey = setModifier ? oldModifierKey | modifierKey : oldModifierKey & ~modifierKey;
            var keyboardKey = new KeyboardKey(this.KeyboardKey.VirtualKeyCode, newModifierKey);
            this.SetKeyboardKey(keyboardKey, keyboardLayoutId, null, null);
            return true;
        }

        /// <summary>
        /// Character mode writes the code as four uppercase hex digits, so 'A' (65) gives "0041",
        /// and an empty character gives "". Key mode gives "" for an empty key; otherwise it
        /// combines the key text, the layout id in decimal, and the display name and native data,
        /// writing null as "".
        /// </summary>
        public override String ToString()
        {
            if (this.IsKeyboardChar())
            {
                return this.KeyboardChar.IsEmpty() ? "" : $"{(Int32)this.KeyboardChar:X4}";
            }
            else if (this.KeyboardKey.IsEmpty())
            {
                return "";
            }
            else
            {
                return CombinedString.Combine(this.KeyboardKey.ToString(),
                                              $"{this.KeyboardLayoutId}",
                                              this.DisplayName ?? "",
                                              this.NativeData ?? "");
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the text cannot be parsed.
        /// </summary>
        public static ActionEditorKeyboardKeyParameter Parse(String parameter)
        {
            return TryParse(parameter, out var keyboardKeyParameter) ? keyboardKeyParameter : null;
        }

        /// <summary>
        /// Unlike the two-argument overload, null or empty text succeeds here: it gives the null
        /// character in character mode, or a key with the default virtual key, no modifiers and
        /// layout 0 in key mode. Any other behavior fails. Non-empty text goes to the general
        /// parser, which picks the mode from the text and ignores behavior.
        /// </summary>
        public static Boolean TryParse(String parameter, ActionEditorKeyboardKeyBehavior behavior, out ActionEditorKeyboardKeyParameter keyboardKeyParameter)
        {
            if (String.IsNullOrEmpty(parameter))
            {
                if (behavior == ActionEditorKeyboardKeyBehavior.KeyboardChar)
                {
                    keyboardKeyParameter = new ActionEditorKeyboardKeyParameter(Char.MinValue);
                    return true;
                }
                else if (behavior == ActionEditorKeyboardKeyBehavior.KeyboardKey)
                {
                    keyboardKeyParameter = new ActionEditorKeyboardKeyParameter(new KeyboardKey(default(VirtualKeyCode), ModifierKey.None), 0, null, null);
                    return true;
                }
                else
                {
                    keyboardKeyParameter = null;
                    return false;
                }
            }

            return TryParse(parameter, out keyboardKeyParameter);
        }

        public static Boolean TryParse(String parameter, out ActionEditorKeyboardKeyParameter keyboardKeyParameter)
        {
            keyboardKeyParameter = null;

            if (String.IsNullOrEmpty(parameter))
            {
                Tracer.Error($"Parameter must not be null or empty");
                return false;
            }

            // The part count chooses the mode: one part is a hex character code, four parts are
            // key, layout id, display name and native data.
            var combinedParameters = new CombinedString(parameter, true);
            if (combinedParameters.PartsCount == 1)
            {
                // Reads the form ToString writes for characters, for example "0041" gives 'A'.
                if (!combinedParameters.String1.TryParseHex(out UInt32 charCode))
                {
                    Tracer.Error($"Not a hex value [{combinedParameters.String1}]");
                    return false;
                }
                keyboardKeyParameter = new ActionEditorKeyboardKeyParameter((Char)charCode);
                return true;
            }
            else if (combinedParameters.PartsCount == 4)
            {
                if (!combinedParameters.String1.TryParseKeyboardKey(out KeyboardKey keyboardKey))
                {
                    Tracer.Error($"Failed to parse KeyboardKey [{combinedParameters.String1}]");
                    return false;
                }
                // The layout id is parsed as decimal, matching how ToString writes it.
                if (!UInt32.TryParse(combinedParameters.String2, out var keyboardLayoutId))
                {
                    Tracer.Error($"Failed to parse KeyboardLayoutId [{combinedParameters.String2}]");
                    return false;
                }
                // Empty parts become null, matching ToString, which writes null as "".
                var displayName = String.IsNullOrEmpty(combinedParameters.String3) ? null : combinedParameters.String3;
                var nativeData = String.IsNullOrEmpty(combinedParameters.String4) ? null : combinedParameters.String4;
                keyboardKeyParameter = new ActionEditorKeyboardKeyParameter(keyboardKey, keyboardLayoutId, displayName, nativeData);
                return true;
            }
            else
            {
                Tracer.Error($"Parameter format is wrong, expected either {{hexChar}} (1) or {{modifierKeys}}+{{virtualKey}}+{{keyboardLayoutId}} (4) in the form of hex values, got instead ({combinedParameters.PartsCount}) parts");
                return false;
            }
        }

        /// <summary>
        /// Builds a label from the layout id. Bits 0 to 9 select a culture for the three-letter
        /// language, and bits 16 to 25 select a second culture whose region supplies the country.
        /// If that culture's name has five characters, such as "de-CH", the part after the dash
        /// ("CH") is used; otherwise its two-letter language is used. With a German language
        /// culture this gives "DEU-CH". An id that maps to no culture makes CultureInfo throw.
        /// </summary>
        public String GetKeyboardLayoutDisplayName()
        {
            var language = new CultureInfo((Int32)(this.KeyboardLayoutId & 0x3ff)).ThreeLetterISOLanguageName;
            var keyboardLayoutCulture = new CultureInfo((Int32)((this.KeyboardLayoutId >> 16) & 0x3ff));
            var country = keyboardLayoutCulture.Name.Length == 5
                            ? keyboardLayoutCulture.Name.Substring(3)
                            : keyboardLayoutCulture.TwoLetterISOLanguageName;
            return $"{language}-{country}".ToUpperInvariant();
        }

        /// <summary>
        /// These guards keep each setter within the mode chosen by the constructor.
        /// </summary>
        private void EnsureKeyboardChar()
        {
            if (!this.IsKeyboardChar())
            {
                throw new InvalidOperationException("Can not set KeyboardChar when Behavior is set to KeyboardKey.");
            }
        }

        private void EnsureKeyboardKey()
        {
            if (!this.IsKeyboardKey())
            {
                throw new InvalidOperationException("Can not set KeyboardKey when Behavior is set to KeyboardChar.");
            }
        }

        public static Boolean Equals(ActionEditorKeyboardKeyParameter a, ActionEditorKeyboardKeyParameter b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (a is null || b is null)
            {
                return false;
            }

            // Both must have the same mode; then the character (character mode) or the key (key
            // mode) must match, and finally the layout id, which stays 0 in character mode.
            if (a._behavior == b._behavior)
            {
                if (a._behavior == ActionEditorKeyboardKeyBehavior.KeyboardChar)
                {
                    if (a.KeyboardChar != b.KeyboardChar)
                    {
                        return false;
                    }
                }
                if (a._behavior == ActionEditorKeyboardKeyBehavior.KeyboardKey)
                {
                    if (a.KeyboardKey != b.KeyboardKey)
                    {
                        return false;
                    }
                }
                return a.KeyboardLayoutId == b.KeyboardLayoutId;
            }
            return false;
        }

        public static Boolean operator ==(ActionEditorKeyboardKeyParameter a, ActionEditorKeyboardKeyParameter b) => ActionEditorKeyboardKeyParameter.Equals(a, b);
        public static Boolean operator !=(ActionEditorKeyboardKeyParameter a, ActionEditorKeyboardKeyParameter b) => ActionEditorKeyboardKeyParameter.Equals(a, b) == false;
        Boolean IEquatable<ActionEditorKeyboardKeyParameter>.Equals(ActionEditorKeyboardKeyParameter a) => ActionEditorKeyboardKeyParameter.Equals(this, a);
        /// <summary>
        /// Objects of any other type become null through 'as' and compare unequal to every
        /// instance.
        /// </summary>
        public override Boolean Equals(Object that) => ActionEditorKeyboardKeyParameter.Equals(this, that as ActionEditorKeyboardKeyParameter);

        public override Int32 GetHashCode()
        {
            // Uses the same fields as Equals. The unused field is constant in each mode, since
            // KeyboardChar stays '\0' in key mode and KeyboardKey stays null in character mode, so
            // equal parameters get equal hashes.
            return this._behavior.GetHashCode() ^ this.KeyboardChar.GetHashCode() ^ (this.KeyboardKey?.GetHashCode() ?? 0) ^ this.KeyboardLayoutId.GetHashCode();
        }
    }
}
