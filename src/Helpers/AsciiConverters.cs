using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using System.Text.RegularExpressions;

namespace Ixmebex.Helpers
{
    /// <summary>
    /// Extension helpers that map ASCII control bytes (0-31 and 127) to bracketed mnemonics such as
    /// "[CR]" and back.
    /// </summary>
    public static class AsciiConverters
    {
        /// <summary>
        /// Keyed by byte value; reverse lookups scan the values, so each mnemonic string must stay
        /// unique.
        /// </summary>
        private static readonly Dictionary<byte, string> AsciiMnemonicDictionary;

        static AsciiConverters()
        {
            // Init static dictionary
            AsciiMnemonicDictionary = new Dictionary<byte, string>()
            {
                {0,   "[NUL]"},
                {1,   "[SOH]"},
                {2,   "[STX]"},
                {3,   "[ETX]"},
                {4,   "[EOT]"},
                {5,   "[ENQ]"},
                {6,   "[ACK]"},
                {7,   "[BEL]"},
                {8,   "[BS]"},
                {9,   "[TAB]"},
                {10,  "[LF]"},
                {11,  "[VT]"},
                {12,  "[FF]"},
                {13,  "[CR]"},
                {14,  "[SO]"},
                {15,  "[SI]"},
                {16,  "[DLE]"},
                {17,  "[DC1]"},
                {18,  "[DC2]"},
                {19,  "[DC3]"},
                {20,  "[DC4]"},
                {21,  "[NAK]"},
                {22,  "[SYN]"},
                {23,  "[ETB]"},
                {24,  "[CAN]"},
                {25,  "[EM]"},
                {26,  "[SUB]"},
                {27,  "[ESC]"},
                {28,  "[FS]"},
                {29,  "[GS]"},
                {30,  "[RS]"},
                {31,  "[US]"},
                {127, "[DEL]"}
            };
        }

        public static string ConvertAsciiMnemonicsToByteArray(this string stringToConvert)
        {
            // Changed from byte[] to be able to handle subsequent UTF8 encodings
            List<byte> byteList = new List<byte>();

            try
            {
                // The regex matches any bracketed word, so "[FOO]" is also found; unknown words
                // fall through to per-character copying below.
                string sourceArray = String.Copy(stringToConvert);
                var matches = sourceArray.FindAllIndexOf("\\[\\w+\\]");

                for (int index = 0; index < sourceArray.Length; index++)
                {
                    bool found = false;
                    // Are we at index of a match item ?
                    foreach (Match match in matches)
                    {
                        if (match.Index == index)
                        {
                            // A KeyValuePair default has a null Value, which is how a missing
                            // mnemonic is detected.
                            var mnemonic = AsciiMnemonicDictionary.FirstOrDefault(x => x.Value == match.Value);

                            if (mnemonic.Value != null)
                            {
                                byteList.Add(mnemonic.Key);
                                // Skips the rest of the mnemonic; the loop's own increment
                                // supplies the final step. For "[CR]" (length 4) index advances by
                                // 3 here plus 1.
                                index += match.Length - 1;
                                found = true;
                                break;
                            }
                            // If we didn't find the mnemonic, add each individual character
                        }
                    }

                    // Not a mnemonic
                    if (found == false)
                    {
                        // Convert.ToByte throws OverflowException for chars above 255; the catch
                        // then logs it and the bytes gathered so far are still returned.
                        byteList.Add(Convert.ToByte(stringToConvert[index]));
                    }
                }
            }
            catch (Exception ex)
            {
                WindowsEvent.Log(ex);
            }

            // Bytes are decoded as UTF-8, so a run of source chars forming a valid UTF-8 sequence
            // becomes one character in the result.
            return Encoding.UTF8.GetString(byteList.ToArray());
        }

        // DRY helper for Converting Unprintable values to 'Empty' 

        public static string ConvertUnprintableToEmpty(this byte byteToConvert)
        {
            // Get a string representation of the byte
            var convertedByteAsAscii = Encoding.Default.GetString(new[] { byteToConvert });
            // Check whether the byte value is printable
            if (byteToConvert < 32 || byteToConvert > 126)
            {
                // It's not, so replace with an empty string
                convertedByteAsAscii = "";
            }
            // Returns the single-character string for 32-126 and an empty string for everything
            // else.
            return convertedByteAsAscii;
        }

        // DRY helper for Converting Unprintable values to Mnemonics

        public static string ConvertUnprintableAsciiForDisplay(this byte byteToConvert)
        {
            // Get a string representation of the byte
            var convertedByteAsAscii = Encoding.Default.GetString(new[] { byteToConvert });
            // Check whether the byte value is printable
            if (AsciiMnemonicDictionary.ContainsKey(byteToConvert))
            {
                // Control bytes and 127 become their mnemonic; all other bytes keep the
                // Encoding.Default character.
                convertedByteAsAscii = AsciiMnemonicDictionary[byteToConvert];
            }
            return convertedByteAsAscii;
        }

        /// <summary>
        /// Returns every non-overlapping regex match in order; the pattern is compiled anew on
        /// every call.
        /// </summary>
        public static MatchCollection FindAllIndexOf(this string sItemToSearch, string sSearchPattern)
        {
            var regex = new Regex(sSearchPattern);
            return regex.Matches(sItemToSearch);
        }
    }
}
