/*
 * Converts between text, single characters and keyboard shortcut values. String parsing goes
 * through TryParseVirtualKeyCode and TryParseModifierKey. TryParseKeyboardKey combines them to
 * read a split shortcut string: the last piece is the key and the earlier pieces are OR-ed
 * modifiers. The Get… wrappers turn a failed parse into a fixed fallback value or null. Three
 * builders render a ModifierKey as text, each walking the flags in a platform-dependent order and
 * passing a small by-ref state struct to a private append helper that inserts its own separator.
 * The remaining methods classify VirtualKeyCode values with unsigned range tests that share base
 * constants.
 */
namespace Zalbevan
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds no fields: every method works only on its arguments and per-call state structs, so
    /// callers need no particular call order.
    /// </summary>
    public static class KeyboardExtensions
    {
        /// <summary>
        /// Returns the parsed code, or the fallback cast from p.vb(4). That fallback is the same
        /// value TryParseVirtualKeyCode writes when nothing matches and the value IsNone compares
        /// against.
        /// </summary>
        public static VirtualKeyCode GetVirtualKeyCode(this string @string)
        {
            VirtualKeyCode virtualKeyCode;
            return !@string.TryParseVirtualKeyCode(out virtualKeyCode) ? ((VirtualKeyCode)p.vb(4)) : virtualKeyCode;
        }

        /// <summary>
        /// Tries rules in a fixed order and stops at the first match: one fixed name compared with
        /// EqualsNoCase, a case-sensitive single-character range, the enum's member names through
        /// TryGetEnumValue, then a case-insensitive single-character range. Because the enum lookup
        /// sits before the upper-cased rule, a one-character string that names an enum member
        /// resolves through the enum first.
        /// </summary>
        public static bool TryParseVirtualKeyCode(this string @string, out VirtualKeyCode virtualKeyCode)
        {
            if (StringExtensions.EqualsNoCase(@string, o.ux(9256)))
            {
                virtualKeyCode = (VirtualKeyCode)p.vb(260);
                return p.vb(0) != 0;
            }

            if (p.vb(0) == @string.Length)
            {
                var c = @string[p.vb(4)];
                if (c >= p.vb(228) && c <= p.vb(229))
                {
                    // p.vb(228) + c - p.vb(228) reduces to c, so the code is the character's own
                    // numeric value: a character with value 70 yields code 70.
                    virtualKeyCode = (VirtualKeyCode)(p.vb(228) + c - p.vb(228));
                    return p.vb(0) != 0;
                }
            }

            // The out value is always written by TryGetEnumValue, since C# requires it. When no
            // later rule matches, the final assignment below overwrites it.
            if (@string.TryGetEnumValue(out virtualKeyCode))
            {
                return p.vb(0) != 0;
            }

            if (p.vb(0) == @string.Length)
            {
                // ToUpperInvariant makes this rule ignore case, unlike the earlier character rule.
                // The stored code is the upper-case character's value, so two characters that
                // differ only in case give the same code.
                var c = char.ToUpperInvariant(@string[p.vb(4)]);
                if (c >= p.vb(232) && c <= p.vb(261))
                {
                    virtualKeyCode = (VirtualKeyCode)(p.vb(232) + c - p.vb(232));
                    return p.vb(0) != 0;
                }
            }

            // No rule matched: writes the fallback code that GetVirtualKeyCode returns and IsNone
            // detects.
            virtualKeyCode = (VirtualKeyCode)p.vb(4);
            return p.vb(4) != 0;
        }

        /// <summary>
        /// Same shape as GetVirtualKeyCode: a failed parse yields ModifierKey cast from p.vb(4),
        /// matching what TryParseModifierKey writes on failure.
        /// </summary>
        public static ModifierKey GetModifierKey(this string @string)
        {
            ModifierKey modifierKey;
            return !@string.TryParseModifierKey(out modifierKey) ? ((ModifierKey)p.vb(4)) : modifierKey;
        }

        /// <summary>
        /// Accepts only enum member text via TryGetEnumValue, with no character or alias rules.
        /// Whatever TryGetEnumValue wrote on failure is replaced, so callers always get the same
        /// fallback.
        /// </summary>
        public static bool TryParseModifierKey(this string @string, out ModifierKey modifierKey)
        {
            if (!@string.TryGetEnumValue(out modifierKey))
            {
                modifierKey = (ModifierKey)p.vb(4);
                return p.vb(4) != 0;
            }
            return p.vb(0) != 0;
        }

        /// <summary>
        /// Lets Helpers.IsWindows() choose the platform branch of the two-argument overload.
        /// </summary>
        public static string GetString(this ModifierKey modifierKey)
        {
            return modifierKey.GetString(Helpers.IsWindows());
        }

        /// <summary>
        /// Output order is set by the call order here, not by bit position. Where an append sits
        /// inside an if with !, it runs only when the outer call returns false.
        /// AppendModifierString returns p.vb(4) != 0 exactly when its flag is absent and nothing
        /// was added, so at most one of each chained pair contributes text.
        /// </summary>
        public static string GetString(this ModifierKey modifierKey, bool isWindows)
        {
            var state = new ModifierStringState
            {
                Modifiers = modifierKey,
                Text = ""
            };

            // Windows order: flag p.vb(7) first, then p.vb(149) with p.vb(0) as its fallback.
            if (isWindows)
            {
                AppendModifierString((ModifierKey)p.vb(7), o.ux(9395), ref state);
                if (!AppendModifierString((ModifierKey)p.vb(149), o.ux(9318), ref state))
                {
                    AppendModifierString((ModifierKey)p.vb(0), o.ux(9360), ref state);
                }
            }
            else
            {
                // Other platforms: p.vb(149) first, with p.vb(7) as fallback under a different
                // text than the Windows one; p.vb(0) is then checked on its own.
                if (!AppendModifierString((ModifierKey)p.vb(149), o.ux(9318), ref state))
                {
                    AppendModifierString((ModifierKey)p.vb(7), o.ux(9517), ref state);
                }
                AppendModifierString((ModifierKey)p.vb(0), o.ux(9360), ref state);
            }

            // Both platforms end with flags p.vb(1) and p.vb(3), in that order.
            AppendModifierString((ModifierKey)p.vb(1), o.ux(9448), ref state);
            AppendModifierString((ModifierKey)p.vb(3), o.ux(9470), ref state);
            return state.Text;
        }

        public static string GetNormalizedString(this ModifierKey modifierKey)
        {
            return modifierKey.GetNormalizedString(Helpers.IsWindows());
        }

        /// <summary>
        /// Same structure as GetString but with its own texts and separator. On Windows, p.vb(149)
        /// and its fallback p.vb(0) share the text o.ux(8447); on other platforms, p.vb(149) and
        /// its fallback p.vb(7) share it. The ! chaining, not separate HasFlag tests, keeps that
        /// shared text to one copy when both flags are set.
        /// </summary>
        public static string GetNormalizedString(this ModifierKey modifierKey, bool isWindows)
        {
            var state = new NormalizedStringState
            {
                Modifiers = modifierKey,
                Text = ""
            };

            if (isWindows)
            {
                AppendNormalizedModifierString((ModifierKey)p.vb(7), o.ux(8398), ref state);
                if (!AppendNormalizedModifierString((ModifierKey)p.vb(149), o.ux(8447), ref state))
                {
                    AppendNormalizedModifierString((ModifierKey)p.vb(0), o.ux(8447), ref state);
                }
            }
            else
            {
                if (!AppendNormalizedModifierString((ModifierKey)p.vb(149), o.ux(8447), ref state))
                {
                    AppendNormalizedModifierString((ModifierKey)p.vb(7), o.ux(8447), ref state);
                }
                // Here p.vb(0) gets its own text o.ux(8559), whereas on Windows it shares
                // o.ux(8447).
                AppendNormalizedModifierString((ModifierKey)p.vb(0), o.ux(8559), ref state);
            }

            AppendNormalizedModifierString((ModifierKey)p.vb(1), o.ux(8478), ref state);
            AppendNormalizedModifierString((ModifierKey)p.vb(3), o.ux(8465), ref state);
            return state.Text;
        }

        public static string GetDisplayName(this ModifierKey modifierKey)
        {
            return modifierKey.GetDisplayName(Helpers.IsWindows());
        }

        /// <summary>
        /// Tests HasFlag directly and appends one fixed text per group, so several flags can map to
        /// one label without any fallback chain. On Windows, p.vb(0) or p.vb(149) gives o.ux(8547).
        /// On other platforms, p.vb(7) or p.vb(149) gives o.ux(8520), while p.vb(0) alone gives
        /// o.ux(8547). Each label is added at most once because each if runs once.
        /// </summary>
        public static string GetDisplayName(this ModifierKey modifierKey, bool isWindows)
        {
            // The struct has only the Text field, so this single assignment fully initialises it,
            // as passing it by ref requires.
            DisplayNameState state;
            state.Text = "";

            if (isWindows)
            {
                if (modifierKey.HasFlag((ModifierKey)p.vb(7)))
                {
                    AppendDisplayName(o.ux(8551), ref state);
                }
                if (modifierKey.HasFlag((ModifierKey)p.vb(0)) || modifierKey.HasFlag((ModifierKey)p.vb(149)))
                {
                    AppendDisplayName(o.ux(8547), ref state);
                }
                if (modifierKey.HasFlag((ModifierKey)p.vb(1)) || modifierKey.HasFlag((ModifierKey)p.vb(1)))
                {
                    AppendDisplayName(o.ux(8574), ref state);
                }
                if (modifierKey.HasFlag((ModifierKey)p.vb(3)))
                {
                    AppendDisplayName(o.ux(8570), ref state);
                }
                return state.Text;
            }

            if (modifierKey.HasFlag((ModifierKey)p.vb(7)) || modifierKey.HasFlag((ModifierKey)p.vb(149)))
            {
                AppendDisplayName(o.ux(8520), ref state);
            }
            if (modifierKey.HasFlag((ModifierKey)p.vb(1)) || modifierKey.HasFlag((ModifierKey)p.vb(1)))
            {
                AppendDisplayName(o.ux(8619), ref state);
            }
            if (modifierKey.HasFlag((ModifierKey)p.vb(0)))
            {
                AppendDisplayName(o.ux(8547), ref state);
            }
            if (modifierKey.HasFlag((ModifierKey)p.vb(3)))
            {
                AppendDisplayName(o.ux(8570), ref state);
            }
            return state.Text;
        }

        /// <summary>
        /// Returns null rather than a default key when parsing fails, so callers must check the
        /// result.
        /// </summary>
        public static KeyboardKey GetKeyboardKey(this string @string)
        {
            KeyboardKey keyboardKey;
            return !@string.TryParseKeyboardKey(out keyboardKey) ? null : keyboardKey;
        }

        /// <summary>
        /// keyboardKey is nulled first, so every early return leaves it null. The three failures
        /// after splitting also report the offending text through Tracer.Error.
        /// </summary>
        public static bool TryParseKeyboardKey(this string @string, out KeyboardKey keyboardKey)
        {
            keyboardKey = null;
            // A null or empty string fails before SplitCsv runs, and nothing is logged.
            if (string.IsNullOrEmpty(@string))
            {
                return p.vb(4) != 0;
            }

            var separators = new char[p.vb(0)];
            separators[p.vb(4)] = (char)p.vb(248);
            var strArrays = @string.SplitCsv(separators);

            var modifier = (ModifierKey)p.vb(4);
            // Every piece before the last must parse as a modifier. The flags are OR-ed together,
            // so the order of modifiers does not matter and repeating one changes nothing.
            for (var index = p.vb(4); index < strArrays.Length - p.vb(0); index += p.vb(0))
            {
                if (!strArrays[index].TryParseModifierKey(out var modifierKey))
                {
                    Tracer.Error(o.ux(8631) + strArrays[index] + o.ux(8604));
                    return p.vb(4) != 0;
                }
                modifier |= modifierKey;
            }

            // Checked before the last element is indexed, since any index into an empty array
            // throws.
            if (strArrays.Length == 0)
            {
                Tracer.Error(o.ux(8606));
                return p.vb(4) != 0;
            }

            // The last piece goes through the full TryParseVirtualKeyCode rule chain, so it may be
            // a member name or a single character.
            if (!strArrays[strArrays.Length - p.vb(0)].TryParseVirtualKeyCode(out var virtualKeyCode))
            {
                Tracer.Error(o.ux(8703) + strArrays[strArrays.Length - p.vb(0)] + o.ux(8604));
                return p.vb(4) != 0;
            }

            keyboardKey = new KeyboardKey(virtualKeyCode, modifier);
            return p.vb(0) != 0;
        }

        /// <summary>
        /// Maps one character to a key plus any modifier the table implies. Unknown characters are
        /// only reported through Tracer.Error and still produce a KeyboardKey. The caller's
        /// modifier is OR-ed in last, so it adds to a modifier the table chose and never removes
        /// one.
        /// </summary>
        public static KeyboardKey GetKeyboardKey(this char c, ModifierKey modifier = ModifierKey.None)
        {
            var modifierKey = (ModifierKey)p.vb(4);
            var virtualKeyCode = (VirtualKeyCode)p.vb(4);
            // Lower-casing first sends a letter's upper- and lower-case forms to the same case
            // label.
            var lowerChar = char.ToLowerInvariant(c);

            // Labels are offsets of the lowered character from p.vb(7): a character whose value is
            // that base plus 36 takes case 36. Several pairs of cases share one code and differ
            // only in whether modifierKey becomes p.vb(3), such as 26 and 31, 35 and 53, and 50
            // and 51.
            switch (lowerChar - p.vb(7))
            {
                case 0:
                    virtualKeyCode = (VirtualKeyCode)p.vb(7);
                    break;
                case 1:
                    virtualKeyCode = (VirtualKeyCode)p.vb(6);
                    break;
                case 2:
                    virtualKeyCode = (VirtualKeyCode)p.vb(28);
                    break;
                case 24:
                    virtualKeyCode = (VirtualKeyCode)p.vb(23);
                    break;
                case 26:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(292);
                    break;
                case 31:
                    virtualKeyCode = (VirtualKeyCode)p.vb(292);
                    break;
                case 35:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(260);
                    break;
                case 36:
                    virtualKeyCode = (VirtualKeyCode)p.vb(284);
                    break;
                case 37:
                    virtualKeyCode = (VirtualKeyCode)p.vb(285);
                    break;
                case 38:
                    virtualKeyCode = (VirtualKeyCode)p.vb(286);
                    break;
                case 39:
                    virtualKeyCode = (VirtualKeyCode)p.vb(287);
                    break;
                case 40:
                    virtualKeyCode = (VirtualKeyCode)p.vb(228);
                    break;
                case 41:
                    virtualKeyCode = (VirtualKeyCode)p.vb(250);
                    break;
                case 42:
                    virtualKeyCode = (VirtualKeyCode)p.vb(24);
                    break;
                case 43:
                    virtualKeyCode = (VirtualKeyCode)p.vb(262);
                    break;
                case 44:
                    virtualKeyCode = (VirtualKeyCode)p.vb(216);
                    break;
                case 45:
                    virtualKeyCode = (VirtualKeyCode)p.vb(215);
                    break;
                case 46:
                    virtualKeyCode = (VirtualKeyCode)p.vb(243);
                    break;
                case 47:
                    virtualKeyCode = (VirtualKeyCode)p.vb(240);
                    break;
                case 48:
                    virtualKeyCode = (VirtualKeyCode)p.vb(263);
                    break;
                case 49:
                    virtualKeyCode = (VirtualKeyCode)p.vb(229);
                    break;
                case 50:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(283);
                    break;
                case 51:
                    virtualKeyCode = (VirtualKeyCode)p.vb(283);
                    break;
                case 52:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(284);
                    break;
                case 53:
                    virtualKeyCode = (VirtualKeyCode)p.vb(260);
                    break;
                case 54:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(286);
                    break;
                case 55:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(287);
                    break;
                case 83:
                    virtualKeyCode = (VirtualKeyCode)p.vb(289);
                    break;
                case 84:
                    virtualKeyCode = (VirtualKeyCode)p.vb(290);
                    break;
                case 85:
                    virtualKeyCode = (VirtualKeyCode)p.vb(291);
                    break;
                case 87:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(285);
                    break;
                case 88:
                    virtualKeyCode = (VirtualKeyCode)p.vb(288);
                    break;
                case 89:
                    virtualKeyCode = (VirtualKeyCode)p.vb(232);
                    break;
                case 90:
                    virtualKeyCode = (VirtualKeyCode)p.vb(264);
                    break;
                case 91:
                    virtualKeyCode = (VirtualKeyCode)p.vb(265);
                    break;
                case 92:
                    virtualKeyCode = (VirtualKeyCode)p.vb(266);
                    break;
                case 93:
                    virtualKeyCode = (VirtualKeyCode)p.vb(267);
                    break;
                case 94:
                    virtualKeyCode = (VirtualKeyCode)p.vb(233);
                    break;
                case 95:
                    virtualKeyCode = (VirtualKeyCode)p.vb(251);
                    break;
                case 96:
                    virtualKeyCode = (VirtualKeyCode)p.vb(47);
                    break;
                case 97:
                    virtualKeyCode = (VirtualKeyCode)p.vb(268);
                    break;
                case 98:
                    virtualKeyCode = (VirtualKeyCode)p.vb(269);
                    break;
                case 99:
                    virtualKeyCode = (VirtualKeyCode)p.vb(270);
                    break;
                case 100:
                    virtualKeyCode = (VirtualKeyCode)p.vb(271);
                    break;
                case 101:
                    virtualKeyCode = (VirtualKeyCode)p.vb(272);
                    break;
                case 102:
                    virtualKeyCode = (VirtualKeyCode)p.vb(273);
                    break;
                case 103:
                    virtualKeyCode = (VirtualKeyCode)p.vb(274);
                    break;
                case 104:
                    virtualKeyCode = (VirtualKeyCode)p.vb(25);
                    break;
                case 105:
                    virtualKeyCode = (VirtualKeyCode)p.vb(275);
                    break;
                case 106:
                    virtualKeyCode = (VirtualKeyCode)p.vb(276);
                    break;
                case 107:
                    virtualKeyCode = (VirtualKeyCode)p.vb(277);
                    break;
                case 108:
                    virtualKeyCode = (VirtualKeyCode)p.vb(278);
                    break;
                case 109:
                    virtualKeyCode = (VirtualKeyCode)p.vb(279);
                    break;
                case 110:
                    virtualKeyCode = (VirtualKeyCode)p.vb(280);
                    break;
                case 111:
                    virtualKeyCode = (VirtualKeyCode)p.vb(55);
                    break;
                case 112:
                    virtualKeyCode = (VirtualKeyCode)p.vb(281);
                    break;
                case 113:
                    virtualKeyCode = (VirtualKeyCode)p.vb(282);
                    break;
                case 114:
                    virtualKeyCode = (VirtualKeyCode)p.vb(261);
                    break;
                case 115:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(289);
                    break;
                case 116:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(290);
                    break;
                case 117:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(291);
                    break;
                case 118:
                    modifierKey = (ModifierKey)p.vb(3);
                    virtualKeyCode = (VirtualKeyCode)p.vb(288);
                    break;
                // Both values keep their starting casts from p.vb(4), so the returned code matches
                // the value IsNone tests for.
                default:
                    Tracer.Error($"{o.ux(8806)}{c}{o.ux(11770)}");
                    break;
            }

            modifierKey |= modifier;
            return new KeyboardKey(virtualKeyCode, modifierKey);
        }

        /// <summary>
        /// Compares against p.vb(4), the value every parse and lookup here writes when it finds
        /// nothing.
        /// </summary>
        public static bool IsNone(this VirtualKeyCode virtualKeyCode)
        {
            return (ushort)virtualKeyCode == p.vb(4);
        }

        /// <summary>
        /// Checks three bands with the unsigned-subtraction test: (uint)(value - start) &lt;= span
        /// is one comparison for start &lt;= value &lt;= start + span. A value below start gives a
        /// negative difference, which the cast turns into a huge unsigned number. With start 10 and
        /// span 2, value 11 gives 1 and passes, while 9 gives 4294967295 and fails. The bands start
        /// at p.vb(36), p.vb(293) and p.vb(294), the same bases
        /// TryConvertVirtualKeyCodeToModifierKey uses, so changing one method without the other
        /// makes them disagree.
        /// </summary>
        public static bool IsModifierKey(this VirtualKeyCode virtualKeyCode)
        {
            var value = (ushort)virtualKeyCode;
            if ((uint)(value - p.vb(36)) <= (uint)p.vb(1))
            {
                return p.vb(0) != 0;
            }
            if ((uint)(value - p.vb(293)) <= (uint)p.vb(0))
            {
                return p.vb(0) != 0;
            }
            // This band is written inverted: a difference above p.vb(49) is rejected, and
            // everything else in it falls through to the last return.
            if ((uint)(value - p.vb(294)) > (uint)p.vb(49))
            {
                return p.vb(4) != 0;
            }
            return p.vb(0) != 0;
        }

        /// <summary>
        /// Forwards with includeCapsLock set to p.vb(4) != 0, the same expression the no-match
        /// branches below return.
        /// </summary>
        public static bool TryConvertVirtualKeyCodeToModifierKey(this VirtualKeyCode virtualKeyCode, out ModifierKey modifierKey)
        {
            return virtualKeyCode.TryConvertVirtualKeyCodeToModifierKey(p.vb(4) != 0, out modifierKey);
        }

        /// <summary>
        /// Maps a code to one flag in three stages tied to IsModifierKey's bands. A switch on the
        /// offset from p.vb(36) comes first, then a range test from p.vb(293), then a switch on the
        /// offset from p.vb(294) where adjacent offsets pair up onto one flag. The first and third
        /// stages hand out flags in the same p.vb(3), p.vb(149), p.vb(1) order.
        /// </summary>
        public static bool TryConvertVirtualKeyCodeToModifierKey(this VirtualKeyCode virtualKeyCode, bool includeCapsLock, out ModifierKey modifierKey)
        {
            // No default here, so offsets outside 0 to 4, including negative ones from smaller
            // codes, fall through to the later stages.
            switch ((ushort)virtualKeyCode - p.vb(36))
            {
                case 0:
                    modifierKey = (ModifierKey)p.vb(3);
                    return p.vb(0) != 0;
                case 1:
                    modifierKey = (ModifierKey)p.vb(149);
                    return p.vb(0) != 0;
                case 2:
                    modifierKey = (ModifierKey)p.vb(1);
                    return p.vb(0) != 0;
                // Offset 3 lies inside the first band yet returns exactly the same pair of values
                // as the final default branch.
                case 3:
                    modifierKey = (ModifierKey)p.vb(4);
                    return p.vb(4) != 0;
                // Offset 4 yields flag p.vb(23) only when includeCapsLock is set; otherwise it
                // returns like the no-match default.
                case 4:
                    if (includeCapsLock)
                    {
                        modifierKey = (ModifierKey)p.vb(23);
                        return p.vb(0) != 0;
                    }
                    modifierKey = (ModifierKey)p.vb(4);
                    return p.vb(4) != 0;
            }

            // Same unsigned range test as IsModifierKey, covering p.vb(293) through p.vb(293) +
            // p.vb(0).
            if ((uint)((ushort)virtualKeyCode - p.vb(293)) <= (uint)p.vb(0))
            {
                modifierKey = (ModifierKey)p.vb(7);
                return p.vb(0) != 0;
            }

            // Offsets 0 and 1, 2 and 3, and 4 and 5 each give one shared flag, so both codes of a
            // pair convert alike.
            switch ((ushort)virtualKeyCode - p.vb(294))
            {
                case 0:
                case 1:
                    modifierKey = (ModifierKey)p.vb(3);
                    return p.vb(0) != 0;
                case 2:
                case 3:
                    modifierKey = (ModifierKey)p.vb(149);
                    return p.vb(0) != 0;
                case 4:
                case 5:
                    modifierKey = (ModifierKey)p.vb(1);
                    return p.vb(0) != 0;
                default:
                    modifierKey = (ModifierKey)p.vb(4);
                    return p.vb(4) != 0;
            }
        }

        /// <summary>
        /// Decides membership with nested upper bounds. Codes up to p.vb(209) are checked against
        /// one value and two ranges, and codes up to p.vb(295) against one range and one value.
        /// Anything higher matches only p.vb(296) or p.vb(258). The outer bounds keep each range
        /// test to its own band.
        /// </summary>
        public static bool IsExtendedKey(this VirtualKeyCode virtualKeyCode)
        {
            var value = (ushort)virtualKeyCode;
            if (value <= (uint)p.vb(209))
            {
                if (value == p.vb(2))
                {
                    return p.vb(0) != 0;
                }
                if ((uint)(value - p.vb(197)) <= (uint)p.vb(214))
                {
                    return p.vb(0) != 0;
                }
                if ((uint)(value - p.vb(223)) <= (uint)p.vb(0))
                {
                    return p.vb(0) != 0;
                }
                return p.vb(4) != 0;
            }

            if (value <= (uint)p.vb(295))
            {
                if ((uint)(value - p.vb(293)) <= (uint)p.vb(1))
                {
                    return p.vb(0) != 0;
                }
                if (value == p.vb(295))
                {
                    return p.vb(0) != 0;
                }
                return p.vb(4) != 0;
            }

            if (value == p.vb(296))
            {
                return p.vb(0) != 0;
            }

            // Together with the final return, this matches p.vb(258) and rejects every other code
            // in the top band.
            if (value != p.vb(258))
            {
                return p.vb(4) != 0;
            }

            return p.vb(0) != 0;
        }

        /// <summary>
        /// Appends text only when every bit of flag is set in state.Modifiers (Enum.HasFlag
        /// semantics), putting the o.ux(12121) separator before it if text is already present. Its
        /// result is what GetString tests with ! to decide whether to try a fallback flag.
        /// </summary>
        private static bool AppendModifierString(ModifierKey flag, string text, ref ModifierStringState state)
        {
            if (!state.Modifiers.HasFlag(flag))
            {
                return p.vb(4) != 0;
            }

            // The Length test keeps a separator from leading the result; with one matching flag,
            // the text contains no separator.
            if (state.Text.Length > p.vb(4))
            {
                state.Text = state.Text + o.ux(12121);
            }
            state.Text = state.Text + text;
            return p.vb(0) != 0;
        }

        /// <summary>
        /// Same logic as AppendModifierString except for the separator o.ux(12112); it is separate
        /// only because its ref parameter is NormalizedStringState.
        /// </summary>
        private static bool AppendNormalizedModifierString(ModifierKey flag, string text, ref NormalizedStringState state)
        {
            if (!state.Modifiers.HasFlag(flag))
            {
                return p.vb(4) != 0;
            }

            if (state.Text.Length > p.vb(4))
            {
                state.Text = state.Text + o.ux(12112);
            }
            state.Text = state.Text + text;
            return p.vb(0) != 0;
        }

        /// <summary>
        /// Has no flag test or result: GetDisplayName decides with HasFlag before calling, and this
        /// only joins texts with the o.ux(12216) separator.
        /// </summary>
        private static void AppendDisplayName(string text, ref DisplayNameState state)
        {
            if (state.Text.Length > p.vb(4))
            {
                state.Text = state.Text + o.ux(12216);
            }
            state.Text = state.Text + text;
        }

        /// <summary>
        /// Passed by ref so the helpers change the caller's copy; passed by value, the struct would
        /// be copied and the appended text lost. LayoutKind.Auto lets the runtime order the fields,
        /// and this private struct is used only by the helpers here.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ModifierStringState
        {
            public ModifierKey Modifiers;
            public string Text;
        }

        /// <summary>
        /// Same role for GetNormalizedString; as a distinct type, each builder's helper accepts
        /// only its own state.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct NormalizedStringState
        {
            public ModifierKey Modifiers;
            public string Text;
        }

        /// <summary>
        /// Holds only Text because GetDisplayName chooses labels with HasFlag itself, so the helper
        /// never needs the flags.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct DisplayNameState
        {
            public string Text;
        }
    }
}
