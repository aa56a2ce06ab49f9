using System.IO;

namespace AlbeLix.Tools
{
    public static class FileSystemTools
    {
        /// <summary>
        /// Reads the machine type from the file's PE header: x64 or Arm64 means 64 bit. Throws when
        /// the file cannot be read.
        /// </summary>
        public static bool Is64bitExecutable(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.BaseStream.Seek(0x3C, SeekOrigin.Begin);
                reader.BaseStream.Seek(reader.ReadInt32() + 4, SeekOrigin.Begin);
                var machine = reader.ReadUInt16();
                return machine == 0x8664 || machine == 0xAA64;
            }
        }
    }
}
