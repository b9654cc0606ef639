/*
 * Extension methods that turn key text and characters into VirtualKeyCode, ModifierKey and
 * KeyboardKey values, and turn modifier flags back into text. Parsing runs string to token to
 * code: TryParseKeyboardKey splits a combination on '+', sends each leading token through
 * TryParseModifierKey and the last through TryParseVirtualKeyCode, then builds a KeyboardKey. The
 * three modifier-to-text methods each have an overload that reads the platform from
 * Helpers.IsWindows() and one that takes it as a flag. The rest are lookups that classify a
 * VirtualKeyCode or map it to a ModifierKey flag. No method keeps state between calls.
 */
namespace Zalbevan
{
    using System;

    public static class KeyboardExtensions
    {
        /// <summary>
        /// Returns VirtualKeyCode.None when parsing fails, so a caller cannot tell a failed parse
        /// from text that resolved to None.
        /// </summary>
        public static VirtualKeyCode GetVirtualKeyCode(this String @string)
        {
            if (!@string.TryParseVirtualKeyCode(out var virtualKeyCode))
            {
                return VirtualKeyCode.None;
            }

            return virtualKeyCode;
        }

        public static Boolean TryParseVirtualKeyCode(this String @string, out VirtualKeyCode virtualKeyCode)
        {
            // "Space" is matched through EqualsNoCase before any other rule is tried.
            if (@string.EqualsNoCase("Space"))
            {
                virtualKeyCode = VirtualKeyCode.Space;

                return true;
            }

            // Single digits are handled before the enum lookup below, so "0" to "9" never reach
            // TryGetEnumValue.
            if (@string.Length == 1)
            {
                var c = @string[0];
                switch (c)
                {
                    case >= '0' and <= '9':
                        // Computed as an offset from Digit0, which relies on Digit0 to Digit9
                        // being consecutive enum values; "7" gives Digit0 + ('7' - '0') = Digit0 +
                        // 7.
                        virtualKeyCode = (VirtualKeyCode)((Int32)VirtualKeyCode.Digit0 + c - '0');
                        return true;
                }
            }

            // Enum names are tried before the letter rule, so a one-letter string that
            // TryGetEnumValue accepts is returned as that value and never reaches the offset
            // arithmetic below.
            if (@string.TryGetEnumValue(out virtualKeyCode))
            {
                return true;
            }

            if (@string.Length == 1)
            {
                // The letter is upper-cased first, so "q" and "Q" both give A + ('Q' - 'A') = A +
                // 16, which relies on A to Z being consecutive enum values.
                var letter = Char.ToUpperInvariant(@string[0]);
                switch (letter)
                {
                    case >= 'A' and <= 'Z':
                        virtualKeyCode = (VirtualKeyCode)((Int32)VirtualKeyCode.A + letter - 'A');
                        return true;
                }
            }

            // The out value is always set, to None on failure.
            virtualKeyCode = VirtualKeyCode.None;
            return false;
        }

        public static ModifierKey GetModifierKey(this String @string)
        {
            // As with GetVirtualKeyCode, failure and a parsed None both come back as
            // ModifierKey.None.
            if (!@string.TryParseModifierKey(out var modifierKey))
            {
                return ModifierKey.None;
            }

            return modifierKey;
        }

        /// <summary>
        /// Only the enum lookup is used, so modifier text gets none of the digit, letter or "Space"
        /// rules that virtual key codes get.
        /// </summary>
        public static Boolean TryParseModifierKey(this String @string, out ModifierKey modifierKey)
        {
            if (@string.TryGetEnumValue(out modifierKey))
            {
                return true;
            }

            modifierKey = ModifierKey.None;
            return false;
        }

        public static String GetString(this ModifierKey modifierKey)
        {
            // The platform is read from Helpers.IsWindows() on each call; use the two-argument
            // overload to render for a chosen platform.
            return modifierKey.GetString(Helpers.IsWindows());
        }

        /// <summary>
        /// Builds a " + " separated label from the set flags in a fixed order that does not depend
        /// on the order in which the flags were combined; the CapsLock flag is never rendered, and
        /// None gives an empty string.
        /// </summary>
        public static String GetString(this ModifierKey modifierKey, Boolean isWindows)
        {
            var label = "";

            // Appends text only when the flag is set and reports whether it did, so the caller can
            // use the return value to choose a fallback label.
            Boolean AddString(ModifierKey key, String text)
            {
                if (modifierKey.HasFlag(key))
                {
                    if (label.Length > 0)
                    {
                        label += " + ";
                    }

                    label += text;
                    return true;
                }

                return false;
            }

            // On Windows, LeftMeta | LeftShift gives "Win + Shift", and LeftControl | RightControl
            // gives only "Control" because "Ctrl" is tried only when LeftControl is absent.
            if (isWindows)
            {
                AddString(ModifierKey.LeftMeta, "Win");

                if (!AddString(ModifierKey.LeftControl, "Control"))
                {
                    AddString(ModifierKey.RightControl, "Ctrl");
                }

                AddString(ModifierKey.LeftAlt, "Alt");
                AddString(ModifierKey.LeftShift, "Shift");
            }
            else
            {
                // Here LeftMeta is shown as "Meta" only when LeftControl is absent, while
                // RightControl adds "Ctrl" on its own; LeftControl | LeftMeta | RightControl gives
                // "Control + Ctrl".
                if (!AddString(ModifierKey.LeftControl, "Control"))
                {
                    AddString(ModifierKey.LeftMeta, "Meta");
                }

                AddString(ModifierKey.RightControl, "Ctrl");
                AddString(ModifierKey.LeftAlt, "Alt");
                AddString(ModifierKey.LeftShift, "Shift");
            }

            return label;
        }

        /// <summary>
        /// Same platform choice as GetString; the result is a comma-joined list with no spaces.
        /// </summary>
        public static String GetNormalizedString(this ModifierKey modifierKey)
        {
            return modifierKey.GetNormalizedString(Helpers.IsWindows());
        }

        /// <summary>
        /// Produces comma-joined names such as "Meta,Control,Shift"; the platform decides which
        /// flags share a name, so the same value can give different strings on Windows and
        /// elsewhere.
        /// </summary>
        public static String GetNormalizedString(this ModifierKey modifierKey, Boolean isWindows)
        {
            var normalized = "";

            Boolean AddString(ModifierKey key, String text)
            {
                if (modifierKey.HasFlag(key))
                {
                    if (normalized.Length > 0)
                    {
                        normalized += ",";
                    }

                    normalized += text;
                    return true;
                }

                return false;
            }

            // On Windows both control flags render as "Control" and at most once: LeftControl is
            // used when set, else RightControl, so RightControl | LeftAlt gives "Control,Alt".
            if (isWindows)
            {
                AddString(ModifierKey.LeftMeta, "Meta");

                if (!AddString(ModifierKey.LeftControl, "Control"))
                {
                    AddString(ModifierKey.RightControl, "Control");
                }

                AddString(ModifierKey.LeftAlt, "Alt");
                AddString(ModifierKey.LeftShift, "Shift");
            }
            else
            {
                // Elsewhere LeftMeta is written as "Control" when LeftControl is absent, so
                // LeftMeta | LeftAlt gives "Control,Alt"; RightControl stays separate as "Ctrl".
                if (!AddString(ModifierKey.LeftControl, "Control"))
                {
                    AddString(ModifierKey.LeftMeta, "Control");
                }

                AddString(ModifierKey.RightControl, "Ctrl");
                AddString(ModifierKey.LeftAlt, "Alt");
                AddString(ModifierKey.LeftShift, "Shift");
            }

            return normalized;
        }

        /// <summary>
        /// Same platform choice as GetString, producing the text meant for showing a shortcut.
        /// </summary>
        public static String GetDisplayName(this ModifierKey modifierKey)
        {
            return modifierKey.GetDisplayName(Helpers.IsWindows());
        }

        /// <summary>
        /// Unlike GetString, each label is chosen by an OR of flags, so one label never appears
        /// twice even when several flags map to it.
        /// </summary>
        public static String GetDisplayName(this ModifierKey modifierKey, Boolean isWindows)
        {
            var displayName = "";

            // Unlike the helpers in the two methods above, this one returns nothing, because the
            // flag tests are done by the caller.
            void AddString(String text)
            {
                if (displayName.Length > 0)
                {
                    displayName += " + ";
                }

                displayName += text;
            }

            if (isWindows)
            {
                if (modifierKey.HasFlag(ModifierKey.LeftMeta))
                {
                    AddString("Win");
                }

                // Either control flag gives a single "Ctrl"; LeftControl | RightControl |
                // LeftShift gives "Ctrl + Shift".
                if (modifierKey.HasFlag(ModifierKey.RightControl)
                    || modifierKey.HasFlag(ModifierKey.LeftControl)
                    )
                {
                    AddString("Ctrl");
                }

                if (modifierKey.HasFlag(ModifierKey.LeftAlt))
                {
                    AddString("Alt");
                }

                if (modifierKey.HasFlag(ModifierKey.LeftShift))
                {
                    AddString("Shift");
                }
            }
            else
            {
                // Elsewhere LeftMeta and LeftControl share the "⌘" symbol, so LeftControl |
                // LeftAlt gives "⌘ + ⌥", while RightControl still shows as "Ctrl".
                if (modifierKey.HasFlag(ModifierKey.LeftMeta)
                    || modifierKey.HasFlag(ModifierKey.LeftControl)
                    )
                {
                    AddString("⌘");
                }

                if (modifierKey.HasFlag(ModifierKey.LeftAlt))
                {
                    AddString("⌥");
                }

                if (modifierKey.HasFlag(ModifierKey.RightControl))
                {
                    AddString("Ctrl");
                }

                if (modifierKey.HasFlag(ModifierKey.LeftShift))
                {
                    AddString("Shift");
                }
            }

            return displayName;
        }

        /// <summary>
        /// Returns null on any parse failure, so callers must check before using the result.
        /// </summary>
        public static KeyboardKey GetKeyboardKey(this String @string)
        {
            if (!@string.TryParseKeyboardKey(out var keyboardKey))
            {
                return null;
            }

            return keyboardKey;
        }

        /// <summary>
        /// Expects zero or more modifier tokens followed by exactly one key token, joined by '+';
        /// "A+B+C" treats "A" and "B" as modifiers and "C" as the key.
        /// </summary>
        public static Boolean TryParseKeyboardKey(this String @string, out KeyboardKey keyboardKey)
        {
            keyboardKey = null;

            // Null or empty input fails here without logging, and keyboardKey stays null.
            if (String.IsNullOrEmpty(@string))
            {
                return false;
            }

            var modifierKey = ModifierKey.None;
            var tokens = @string.SplitCsv('+');
            // The loop stops one short of the end so the last token is kept for the key; a single
            // token such as "Space" runs no iterations and leaves the modifiers at None.
            for (var i = 0; i < tokens.Length - 1; i += 1)
            {
                // The first unrecognised modifier logs an error and aborts the whole parse, so no
                // partial result is returned.
                if (!tokens[i].TryParseModifierKey(out var tokenModifierKey))
                {
                    Tracer.Error($"Unexpected modifier key in: {tokens[i]}.");
                    return false;
                }

                // Flags are OR-ed, so repeating a modifier token has no further effect.
                modifierKey |= tokenModifierKey;
            }

            // With zero tokens the loop above did not run, since its bound is -1; this check keeps
            // the last-token access below from indexing out of range.
            if (tokens.Length == 0)
            {
                Tracer.Error("Unexpected empty keyboard key string");
                return false;
            }

            // The key token goes through all the rules of TryParseVirtualKeyCode, so "Control+q"
            // and "Control+Q" give the same key.
            if (!tokens[tokens.Length - 1].TryParseVirtualKeyCode(out var virtualKeyCode))
            {
                Tracer.Error($"Unexpected virtual key in: {tokens[tokens.Length - 1]}.");
                return false;
            }

            keyboardKey = new KeyboardKey(virtualKeyCode, modifierKey);
            return true;
        }

        /// <summary>
        /// Maps one character to the key that types it, adding LeftShift for shifted punctuation
        /// and OR-ing the caller's modifier on top; '?' with LeftControl gives Slash with LeftShift
        /// | LeftControl.
        /// </summary>
        public static KeyboardKey GetKeyboardKey(this Char c, ModifierKey modifier = ModifierKey.None)
        {
            var modifierKey = ModifierKey.None;
            var virtualKeyCode = VirtualKeyCode.None;

            // The character is lower-cased before matching, so 'A' and 'a' both give A with no
            // Shift added; only the punctuation cases below add LeftShift.
            switch (Char.ToLowerInvariant(c))
            {
                case '\b':
                    virtualKeyCode = VirtualKeyCode.Backspace;
                    break;

                case '\t':
                    virtualKeyCode = VirtualKeyCode.Tab;
                    break;

                case '-':
                    virtualKeyCode = VirtualKeyCode.Minus;
                    break;

                case '=':
                    virtualKeyCode = VirtualKeyCode.Equal;
                    break;

                // The shifted punctuation cases set the base key plus LeftShift, for example '"'
                // is Shift + Quote and '_' is Shift + Minus.
                case '"':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.Quote;
                    break;

                case '\'':
                    virtualKeyCode = VirtualKeyCode.Quote;
                    break;

                case ',':
                    virtualKeyCode = VirtualKeyCode.Comma;
                    break;

                case '.':
                    virtualKeyCode = VirtualKeyCode.Period;
                    break;

                case '/':
                    virtualKeyCode = VirtualKeyCode.Slash;
                    break;

                case ';':
                    virtualKeyCode = VirtualKeyCode.Semicolon;
                    break;

                case '\n':
                    virtualKeyCode = VirtualKeyCode.Return;
                    break;

                case '[':
                    virtualKeyCode = VirtualKeyCode.LeftBracket;
                    break;

                case '\\':
                    virtualKeyCode = VirtualKeyCode.Backslash;
                    break;

                case ']':
                    virtualKeyCode = VirtualKeyCode.RightBracket;
                    break;

                case '`':
                    virtualKeyCode = VirtualKeyCode.Backquote;
                    break;

                case ' ':
                    virtualKeyCode = VirtualKeyCode.Space;
                    break;

                case '0':
                    virtualKeyCode = VirtualKeyCode.Digit0;
                    break;

                case '1':
                    virtualKeyCode = VirtualKeyCode.Digit1;
                    break;

                case '2':
                    virtualKeyCode = VirtualKeyCode.Digit2;
                    break;

                case '3':
                    virtualKeyCode = VirtualKeyCode.Digit3;
                    break;

                case '4':
                    virtualKeyCode = VirtualKeyCode.Digit4;
                    break;

                case '5':
                    virtualKeyCode = VirtualKeyCode.Digit5;
                    break;

                case '6':
                    virtualKeyCode = VirtualKeyCode.Digit6;
                    break;

                case '7':
                    virtualKeyCode = VirtualKeyCode.Digit7;
                    break;

                case '8':
                    virtualKeyCode = VirtualKeyCode.Digit8;
                    break;

                case '9':
                    virtualKeyCode = VirtualKeyCode.Digit9;
                    break;

                case '_':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.Minus;
                    break;

                case '+':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.Equal;
                    break;

                case '{':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.LeftBracket;
                    break;

                case '|':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.Backslash;
                    break;

                case '}':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.RightBracket;
                    break;

                case '~':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.Backquote;
                    break;

                case '?':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.Slash;
                    break;

                case ':':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.Semicolon;
                    break;

                case '>':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.Period;
                    break;

                case '<':
                    modifierKey = ModifierKey.LeftShift;
                    virtualKeyCode = VirtualKeyCode.Comma;
                    break;

                case 'a':
                    virtualKeyCode = VirtualKeyCode.A;
                    break;

                case 'b':
                    virtualKeyCode = VirtualKeyCode.B;
                    break;

                case 'c':
                    virtualKeyCode = VirtualKeyCode.C;
                    break;

                case 'd':
                    virtualKeyCode = VirtualKeyCode.D;
                    break;

                case 'e':
                    virtualKeyCode = VirtualKeyCode.E;
                    break;

                case 'f':
                    virtualKeyCode = VirtualKeyCode.F;
                    break;

                case 'g':
                    virtualKeyCode = VirtualKeyCode.G;
                    break;

                case 'h':
                    virtualKeyCode = VirtualKeyCode.H;
                    break;

                case 'i':
                    virtualKeyCode = VirtualKeyCode.I;
                    break;

                case 'j':
                    virtualKeyCode = VirtualKeyCode.J;
                    break;

                case 'k':
                    virtualKeyCode = VirtualKeyCode.K;
                    break;

                case 'l':
                    virtualKeyCode = VirtualKeyCode.L;
                    break;

                case 'm':
                    virtualKeyCode = VirtualKeyCode.M;
                    break;

                case 'n':
                    virtualKeyCode = VirtualKeyCode.N;
                    break;

                case 'o':
                    virtualKeyCode = VirtualKeyCode.O;
                    break;

                case 'p':
                    virtualKeyCode = VirtualKeyCode.P;
                    break;

                case 'q':
                    virtualKeyCode = VirtualKeyCode.Q;
                    break;

                case 'r':
                    virtualKeyCode = VirtualKeyCode.R;
                    break;

                case 's':
                    virtualKeyCode = VirtualKeyCode.S;
                    break;

                case 't':
                    virtualKeyCode = VirtualKeyCode.T;
                    break;

                case 'u':
                    virtualKeyCode = VirtualKeyCode.U;
                    break;

                case 'v':
                    virtualKeyCode = VirtualKeyCode.V;
                    break;

                case 'w':
                    virtualKeyCode = VirtualKeyCode.W;
                    break;

                case 'x':
                    virtualKeyCode = VirtualKeyCode.X;
                    break;

                case 'y':
                    virtualKeyCode = VirtualKeyCode.Y;
                    break;

                case 'z':
                    virtualKeyCode = VirtualKeyCode.Z;
                    break;

                // An unlisted character is logged and still returns a KeyboardKey, with virtual
                // key None and only the caller's modifier, rather than null.
                default:
                    {
                        Tracer.Error($"Unexpected character: {c}.");
                        modifierKey |= modifier;
                        return new KeyboardKey(virtualKeyCode, modifierKey);
                    }
            }

            modifierKey |= modifier;
            return new KeyboardKey(virtualKeyCode, modifierKey);
        }

        /// <summary>
        /// Compares with VirtualKeyCode.None, the value the parse methods here produce on failure.
        /// </summary>
        public static Boolean IsNone(this VirtualKeyCode virtualKeyCode)
        {
            return virtualKeyCode == VirtualKeyCode.None;
        }

        /// <summary>
        /// Covers the generic and the left and right Shift, Control and Alt codes plus both Meta
        /// codes; CapsLock returns false here.
        /// </summary>
        public static Boolean IsModifierKey(this VirtualKeyCode virtualKeyCode)
        {
            switch (virtualKeyCode)
            {
                case VirtualKeyCode.Shift:
                case VirtualKeyCode.Control:
                case VirtualKeyCode.Alt:
                case VirtualKeyCode.LeftMeta:
                case VirtualKeyCode.RightMeta:
                case VirtualKeyCode.LeftShift:
                case VirtualKeyCode.RightShift:
                case VirtualKeyCode.LeftControl:
                case VirtualKeyCode.RightControl:
                case VirtualKeyCode.LeftAlt:
                case VirtualKeyCode.RightAlt:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Calls the main overload with includeCapsLock false, so CapsLock is not treated as a
        /// modifier.
        /// </summary>
        public static Boolean TryConvertVirtualKeyCodeToModifierKey(this VirtualKeyCode virtualKeyCode, out ModifierKey modifierKey)
        {
            return virtualKeyCode.TryConvertVirtualKeyCodeToModifierKey(false, out modifierKey);
        }

        /// <summary>
        /// Folds generic and right-side codes onto the left-side flag, so RightAlt and Alt both
        /// give LeftAlt and the result never has a right-side or generic flag; any code not listed
        /// gives None and false.
        /// </summary>
        public static Boolean TryConvertVirtualKeyCodeToModifierKey(this VirtualKeyCode virtualKeyCode, Boolean includeCapsLock, out ModifierKey modifierKey)
        {
            switch (virtualKeyCode)
            {
                case VirtualKeyCode.Control:
                case VirtualKeyCode.RightControl:
                case VirtualKeyCode.LeftControl:
                    modifierKey = ModifierKey.LeftControl;
                    return true;

                case VirtualKeyCode.RightMeta:
                case VirtualKeyCode.LeftMeta:
                    modifierKey = ModifierKey.LeftMeta;
                    return true;

                case VirtualKeyCode.Alt:
                case VirtualKeyCode.RightAlt:
                case VirtualKeyCode.LeftAlt:
                    modifierKey = ModifierKey.LeftAlt;
                    return true;

                // CapsLock counts as a modifier only on request; otherwise it fails like a
                // non-modifier key.
                case VirtualKeyCode.CapsLock:
                    if (includeCapsLock)
                    {
                        modifierKey = ModifierKey.CapsLock;
                        return true;
                    }

                    modifierKey = ModifierKey.None;
                    return false;

                case VirtualKeyCode.Shift:
                case VirtualKeyCode.RightShift:
                case VirtualKeyCode.LeftShift:
                    modifierKey = ModifierKey.LeftShift;
                    return true;

                default:
                    modifierKey = ModifierKey.None;
                    return false;
            }
        }

        /// <summary>
        /// Returns true only for the listed codes; for example NumpadEnter is listed and Return is
        /// not, so the two Enter keys get different answers.
        /// </summary>
        public static Boolean IsExtendedKey(this VirtualKeyCode virtualKeyCode)
        {
            switch (virtualKeyCode)
            {
                case VirtualKeyCode.NumLock:
                case VirtualKeyCode.PageUp:
                case VirtualKeyCode.PageDown:
                case VirtualKeyCode.End:
                case VirtualKeyCode.Home:
                case VirtualKeyCode.Left:
                case VirtualKeyCode.Up:
                case VirtualKeyCode.Right:
                case VirtualKeyCode.Down:
                case VirtualKeyCode.Insert:
                case VirtualKeyCode.Delete:
                case VirtualKeyCode.LeftMeta:
                case VirtualKeyCode.RightMeta:
                case VirtualKeyCode.Apps:
                case VirtualKeyCode.NumpadEnter:
                case VirtualKeyCode.Divide:
                case VirtualKeyCode.PrintScreen:
                case VirtualKeyCode.Pause:
                    return true;

                default:
                    return false;
            }
        }
    }
}
