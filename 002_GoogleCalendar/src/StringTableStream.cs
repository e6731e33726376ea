#pragma warning disable
using System;
using System.IO;

/// <summary>
/// The reader of StringLookup's hidden string table. The table and its encoding aren't part of these
/// sources and aren't rebuilt: reading it fails, so no hidden string can be given.
/// </summary>
internal static class StringTableStream
{
    public static Stream Open(Stream stream) => throw new NotSupportedException("The hidden string table is not available.");
}
