/*
 * Serves strings by integer key from a table read once from an embedded resource stream, whose
 * resource name is itself built by XorDecodeChars(0). The table is loaded by StringTable's static
 * initialisation on the first GetString call, and later lookups go straight to a dictionary.
 */
#pragma warning disable
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringLookup
{
    private delegate string DecodeStringDelegate(int p0);
    private sealed class StringTable
    {
        private static readonly DecodeStringDelegate decoder;
        public static readonly StringTable Instance;
        private Dictionary<int, string> entries;
        static StringTable()
        {
            decoder = new DecodeStringDelegate(XorDecodeChars);
            Instance = new StringTable();
        }
        private StringTable()
        {
            long length;
            BinaryReader binaryReader;
            Stream stream = StringTableStream.Open(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(0)));
            binaryReader = new BinaryReader(stream);
            entries = new Dictionary<int, string>();
            length = stream.Length;
            while (stream.Position < length)
            {
                // Each string's key is its starting byte offset plus 41, XORed with 33258. Offsets
                // rise with every read and the XOR is one-to-one, so Add never meets a duplicate
                // key.
                entries.Add(((int)stream.Position + 41) ^ 33258, binaryReader.ReadString());
            }
        }

        public string GetEntry(int a)
        {
            // An unknown key throws KeyNotFoundException rather than returning null.
            return entries[a];
        }
    }

    public static string GetString(int a)
    {
        return StringTable.Instance.GetEntry(a);
    }

    public static string XorDecodeChars(int a)
    {
        char[] chars = "\"<%,\x16".ToCharArray();
        int length = chars.Length;
        // Walks from the last character to the first, XORing each with 100 ^ a; for a = 0 that is
        // a plain XOR with 100.
        while (--length >= 0)
        {
            chars[length] = (char)(chars[length] ^ 100 ^ a);
        }
        return new string(chars);
    }
}
