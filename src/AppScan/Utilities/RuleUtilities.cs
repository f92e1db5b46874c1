/*
 * Encodes a fixed set of characters as HEX(nn) tokens and decodes such tokens back, so text can
 * pass through places where quotes, separators, control characters or backslashes would interfere.
 * The static constructor builds the shared pattern and character list once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using AppScan.Utilities;

namespace AppScan.Utilities
{
    public class RuleUtilities
    {
        private static readonly Regex translateHexRE;
        private static readonly List<char> escapedChars;

        private RuleUtilities() { }

        static RuleUtilities()
        {
            translateHexRE = new Regex(@"HEX\([0-9a-fA-F][0-9a-fA-F]\)");
            char[] esChars = { '\0', '\"', '\'', '\t', '\n', '\r', ',', ')', ';', '\\' };
            escapedChars = new List<char>(esChars);
        }

        public static string EscapeHex(string input)
        {
            StringBuilder modified = new StringBuilder();
            foreach (char c in input)
            {
                if (escapedChars.Contains(c))
                {
                    // Writes the character code in uppercase hex, padded to two digits: a comma
                    // becomes HEX(2C) and the null character becomes HEX(00).
                    modified.AppendFormat("HEX({0})", ((int)c).ToString("X").PadLeft(2, '0'));
                }
                else
                    modified.Append(c);
            }
            return modified.ToString();
        }

        public static string UnescapeHex(string input)
        {
            // Fast path: text without HEX is returned unchanged.
            if (input.IndexOf("HEX") == -1)
                return input;
            Match hex = translateHexRE.Match(input);
            StringBuilder modified = new StringBuilder(input.Length);
            int mtchStart = 0;
            for (; hex.Success; hex = hex.NextMatch())
            {
                // The digits start four characters into the match, after "HEX(". For "aHEX(2C)b"
                // the match is at 1 and the digits "2C" give a comma. The text before the match is
                // copied, and the scan resumes at 8, giving "a,b".
                char newChar = (char)Int32.Parse(input.Substring(hex.Index + 4, 2), NumberStyles.HexNumber);
                modified.Append(input, mtchStart, hex.Index - mtchStart);
                modified.Append(newChar.ToString());
                mtchStart = hex.Index + 7; // skip past "HEX(##)"
            }
            // Copies whatever follows the last token. Text such as HEX(zz), which the pattern
            // doesn't match, is kept verbatim.
            modified.Append(input, mtchStart, input.Length - mtchStart);

            return modified.ToString();
        }
    }
}
