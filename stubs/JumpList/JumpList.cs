// Replacement for the JumpList package (not served): reads the DestList stream of an automatic
// jump list (*.automaticDestinations-ms, a compound file) into its entries' paths and times.
using System.Text;
using JumpList.Automatic;
using OpenMcdf;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string path)
        {
            using var root = RootStorage.OpenRead(path);
            using var destList = root.OpenStream("DestList");
            using var reader = new BinaryReader(destList, Encoding.Unicode);
            return new AutomaticDestination(path, ReadDestList(reader));
        }

        // DestList: a 32-byte header (version, entry count, ...), then one record an entry: fixed
        // fields with the last-modified FILETIME at 0x64, then the path's length in characters and
        // the UTF-16 path; version 1 (Windows 7) has the length at 0x70, later versions at 0x80 and
        // four more bytes after the path.
        private static List<DestListEntry> ReadDestList(BinaryReader reader)
        {
            var version = reader.ReadInt32();
            var count = reader.ReadInt32();
            reader.ReadBytes(24);
            var pathLengthOffset = version == 1 ? 0x70 : 0x80;

            var entries = new List<DestListEntry>(count);
            for (var i = 0; i < count; i++)
            {
                var fixedPart = reader.ReadBytes(pathLengthOffset + 2);
                var lastModified = DateTimeOffset.FromFileTime(BitConverter.ToInt64(fixedPart, 0x64));
                var pathLength = BitConverter.ToUInt16(fixedPart, pathLengthOffset);
                var path = Encoding.Unicode.GetString(reader.ReadBytes(pathLength * 2));
                if (version != 1)
                    reader.ReadBytes(4);
                entries.Add(new DestListEntry(path, lastModified));
            }

            return entries;
        }
    }
}

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile, List<DestListEntry> destListEntries)
        {
            SourceFile = sourceFile;
            AppId = new AppIdInfo(Path.GetFileNameWithoutExtension(sourceFile));
            DestListEntries = destListEntries;
        }

        public string SourceFile { get; }

        /// <summary>The application's id: the file name without its extension.</summary>
        public AppIdInfo AppId { get; }

        public List<DestListEntry> DestListEntries { get; }
    }

    public class AppIdInfo(string appId)
    {
        public string AppId { get; } = appId;
    }

    public class DestListEntry(string path, DateTimeOffset lastModified)
    {
        public string Path { get; } = path;

        public DateTimeOffset LastModified { get; } = lastModified;
    }
}
