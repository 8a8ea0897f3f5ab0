/*
 * Builds a .lnk file in memory from a ShortcutInfo and writes it to Target in one call, so a
 * failure before that point leaves no file behind. The header flags decide which optional string
 * blocks follow. The opened file goes into a LinkInfo block as a local path on a fixed drive. Any
 * exception is caught, its message is kept in LastError, and false is returned.
 */
using System;
using System.IO;
using System.Text;

namespace lordetra.deploy.Windows
{
    /// <summary>
    /// Ярлыки Windows: файл .lnk (формат MS-SHLLINK) пишется напрямую, без COM
    /// </summary>
    public static class Shortcuts
    {
        public class ShortcutInfo
        {
            /// <summary>
            /// Куда пишется файл ярлыка
            /// </summary>
            public string Target { get; set; }
            /// <summary>
            /// Что открывает ярлык
            /// </summary>
            public string File { get; set; }
            public string Arguments { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
            public int IconIndex { get; set; }
        }

        /// <summary>
        /// Holds the message of the last failed Create and is reset to null after a success; it is
        /// shared by all callers.
        /// </summary>
        public static string LastError { get; private set; }

        private static readonly Guid _clsid = new Guid("00021401-0000-0000-C000-000000000046");

        /// <summary>
        /// Header link flags: HasLinkInfo and IsUnicode are always set, and the other bits only
        /// when the matching string is non-empty.
        /// </summary>
        private const uint HasLinkInfo = 0x02, HasName = 0x04, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;

        public static bool Create(ShortcutInfo info)
        {
            try
            {
                uint flags = HasLinkInfo | IsUnicode;
                if (!string.IsNullOrEmpty(info.Description)) flags |= HasName;
                if (!string.IsNullOrEmpty(info.Arguments)) flags |= HasArguments;
                if (!string.IsNullOrEmpty(info.Icon)) flags |= HasIconLocation;

                using (var stream = new MemoryStream())
                using (var writer = new BinaryWriter(stream))
                {
                    // ShellLinkHeader
                    writer.Write(0x4C);
                    // The header is 0x4C (76) bytes, the value written first: 4 size, 16 class ID,
                    // 4 flags, 4 attributes, 24 times, 4 file size, 4 icon index, 4 show command,
                    // 2 hot key, 10 reserved.
                    writer.Write(_clsid.ToByteArray());
                    writer.Write(flags);
                    writer.Write(0x20u); // FILE_ATTRIBUTE_ARCHIVE
                    writer.Write(new byte[24]); // время создания, доступа и записи
                    writer.Write(0u); // размер файла
                    writer.Write(info.IconIndex);
                    writer.Write(1u); // SW_SHOWNORMAL
                    writer.Write((ushort)0); // горячая клавиша
                    writer.Write(new byte[10]);

                    // LinkInfo: VolumeID и LocalBasePath
                    var basePath = Encoding.Default.GetBytes(info.File ?? "");
                    const int headerSize = 0x1C, volumeSize = 0x11;
                    // Size is the 0x1C header, plus the 0x11 VolumeID, plus the path bytes and
                    // their null, plus an empty common path suffix. For "C:\app.exe" (10 bytes)
                    // that is 28+17+10+1+1 = 57, with the suffix at offset 56.
                    int size = headerSize + volumeSize + basePath.Length + 1 + 1;
                    writer.Write(size);
                    writer.Write(headerSize);
                    writer.Write(1u); // VolumeIDAndLocalBasePath
                    writer.Write(headerSize); // VolumeIDOffset
                    writer.Write(headerSize + volumeSize); // LocalBasePathOffset
                    writer.Write(0u); // CommonNetworkRelativeLinkOffset
                    writer.Write(headerSize + volumeSize + basePath.Length + 1); // CommonPathSuffixOffset
                    // VolumeID is 17 bytes: size, drive type, serial, the label offset 0x10, and a
                    // one-byte empty label at that offset.
                    writer.Write(volumeSize);
                    writer.Write(3u); // DRIVE_FIXED
                    writer.Write(0u); // серийный номер
                    writer.Write(0x10u); // VolumeLabelOffset
                    writer.Write((byte)0);
                    writer.Write(basePath);
                    writer.Write((byte)0);
                    writer.Write((byte)0);

                    // StringData
                    if ((flags & HasName) != 0) WriteString(writer, info.Description);
                    if ((flags & HasArguments) != 0) WriteString(writer, info.Arguments);
                    if ((flags & HasIconLocation) != 0) WriteString(writer, info.Icon);

                    writer.Write(0u); // TerminalBlock
                    System.IO.File.WriteAllBytes(info.Target, stream.ToArray());
                }
                LastError = null;
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        private static void WriteString(BinaryWriter writer, string text)
        {
            // With IsUnicode set, each string is a 16-bit character count followed by UTF-16
            // bytes, with no terminator.
            writer.Write((ushort)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
