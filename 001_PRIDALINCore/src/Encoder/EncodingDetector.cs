/*
 * Picks a text encoding from the byte-order mark at the start of a byte array. It tries UTF-8,
 * then UTF-16 little-endian, then UTF-16 big-endian, and returns null when none of their preambles
 * matches.
 */
namespace PRIDALIN.Core.Encoder {
    using System.Collections.Generic;
    using System.Text;

    public static class EncodingDetector {
        internal static IEnumerable<Encoding> SupportedEncodings { get; set; }

        static EncodingDetector() {
            SupportedEncodings = new List<Encoding> { Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode };
        }
        public static Encoding Detect(byte[] encodedBytes) {
            foreach (var encoding in SupportedEncodings) {
                var preamble = encoding.GetPreamble();

                // Encodings whose preamble is one byte or shorter are skipped, and input shorter
                // than the preamble can never match it.
                if (preamble.Length > 1 && encodedBytes.Length >= preamble.Length) {
                    bool ok = true;
                    for (int i = 0; i < preamble.Length; i++) {
                        if (preamble[i] != encodedBytes[i]) { ok = false; break; }
                    }

                    if (ok)
                        return encoding;
                }
            }
            return null;
        }
    }
}
