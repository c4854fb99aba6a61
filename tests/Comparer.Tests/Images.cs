using System.IO;

namespace Comparer.Tests
{
    /// <summary>
    /// Writes ROM images laid out as stubs/rommetadata's comparer-a and comparer-b describe them.
    /// </summary>
    static class Images
    {
        /// <summary>
        /// The ID bytes stand at 0x100; Fuel Map cells are 128 but cell 7 (column 2, row 1).
        /// </summary>
        public static string Write(byte[] id, byte cell7)
        {
            byte[] image = new byte[0x300];
            id.CopyTo(image, 0x100);
            new byte[] { 0, 100, 0, 200, 1, 44, 1, 144 }.CopyTo(image, 0x180);
            new byte[] { 20, 40, 60 }.CopyTo(image, 0x190);
            new byte[] { 80, 100, 120, 140 }.CopyTo(image, 0x1a0);
            for (int i = 0; i < 12; i++)
            {
                image[0x200 + i] = i == 7 ? cell7 : (byte)128;
            }
            new byte[] { 3, 32, 3, 32, 2, 188, 2, 188 }.CopyTo(image, 0x220);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, image);
            return path;
        }

        public static readonly byte[] IdA = { 0x11, 0x11, 0x00, 0x01 };
        public static readonly byte[] IdB = { 0x22, 0x22, 0x00, 0x02 };
    }
}
