/*
 * Tests run the patch builder's real entry point inside a throwaway folder and compare the "data"
 * file it leaves behind. Each test supplies a list file, input files and a synthetic clean.iso,
 * then checks the output string: one "#POSX" offset followed by "#POSY" and the bytes, per
 * accepted list line, in list order.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace MHP3rd_Patch_Builder.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// An "iso" line's offset is reported and read at this value plus the listed offset, e.g.
        /// 10 becomes 114622474.
        /// </summary>
        const long Shift = 114622464L;

        // Makes a fresh folder with the list, a read-only clean.iso holding "ISO!" at the shifted
        // offset 10, and the given files, runs the program's entry point there and returns the bytes of "data".
        static byte[] Run(string list, params (string name, string text)[] files)
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "MHP3ConfBin.txt"), list);
            foreach (var (name, text) in files)
                File.WriteAllText(Path.Combine(dir, name), text);
            using (var iso = new FileStream(Path.Combine(dir, "clean.iso"), FileMode.CreateNew))
            {
                iso.SetLength(Shift + 64);
                iso.Seek(Shift + 10, SeekOrigin.Begin);
                iso.Write(Encoding.UTF8.GetBytes("ISO!"), 0, 4);
            }
            // Read-only, so any attempt by the program to write to clean.iso would fail the test.
            File.SetAttributes(Path.Combine(dir, "clean.iso"), FileAttributes.ReadOnly);
            var cwd = Environment.CurrentDirectory;
            // The program reads its inputs and writes "data" relative to the current directory;
            // the finally block restores it even if the entry point throws.
            Environment.CurrentDirectory = dir;
            try
            {
                Assembly.Load("MHP3rd_Patch_Builder").EntryPoint.Invoke(null, new object[] { new string[0] });
                return File.ReadAllBytes("data");
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WritesFileAndIsoBlocksInListOrder()
        {
            var data = Run("a.bin=100\nb.bin=200\niso=10=4\n", ("a.bin", "AAA"), ("b.bin", "BB"));

            Assert.Equal("#POSX100#POSYAAA#POSX200#POSYBB#POSX" + (Shift + 10) + "#POSYISO!",
                Encoding.UTF8.GetString(data));
        }

        [Fact]
        public void ReplacesOldDataAndSkipsLinesWithOtherTokenCounts()
        {
            // The pre-filled 99-byte "data" must be fully replaced; "a.bin==5" still yields offset
            // 5, while one-token and four-token lines add nothing.
            var data = Run("a.bin==5\nlonely\na=b=c=d\niso=10=2\n", ("a.bin", "A"), ("data", new string('X', 99)));

            Assert.Equal("#POSX5#POSYA#POSX" + (Shift + 10) + "#POSYIS", Encoding.UTF8.GetString(data));
        }
    }
}
