/*
 * Builds a patch file named data from the lines of MHP3ConfBin.txt. Each line with two or three
 * fields, split on '=', appends one record: the #POSX marker, a value as UTF-8 text, the #POSY
 * marker, then raw bytes. Two-field lines take the bytes from the file named in the first field.
 * Three-field lines copy a span out of clean.iso. Lines with any other field count are skipped.
 */
using System;
using System.IO;
using System.Text;

namespace MHP3rd_Patch_Builder
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Write("Generating MHP3rd Patch... ");

            // The output is opened with CreateNew, which throws if the file exists, so any old
            // copy is deleted first.
            if (File.Exists("data"))
                File.Delete("data");

            var lines = File.ReadAllLines("MHP3ConfBin.txt");
            using FileStream stream = new FileStream("data", FileMode.CreateNew);
            using FileStream iso = new FileStream("clean.iso", FileMode.Open, FileAccess.Read);
            byte[] POSX = Encoding.UTF8.GetBytes("#POSX");
            byte[] POSY = Encoding.UTF8.GetBytes("#POSY");
            foreach (var line in lines)
            {
                // RemoveEmptyEntries drops empty fields, so "a==b" gives two tokens, not three.
                var tokens = line.Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 2)
                {
                    string target = tokens[0];
                    string value = tokens[1];
                    stream.Write(POSX, 0, POSX.Length); stream.Flush();
                    stream.Write(Encoding.UTF8.GetBytes(value), 0, Encoding.UTF8.GetByteCount(value));
                    stream.Flush();
                    stream.Write(POSY, 0, POSY.Length); stream.Flush();
                    var data = File.ReadAllBytes(target);
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                }
                if (tokens.Length == 3)
                {
                    // The second field is shifted by a fixed base, so 0 becomes 114622464. That
                    // shifted value is written as the record's value and is also the seek position
                    // in the image.
                    long offset = long.Parse(tokens[1]) + 114622464L;
                    string size = tokens[2];
                    stream.Write(POSX, 0, POSX.Length); stream.Flush();
                    stream.Write(Encoding.UTF8.GetBytes(offset.ToString()), 0, Encoding.UTF8.GetByteCount(offset.ToString()));
                    stream.Flush();
                    stream.Write(POSY, 0, POSY.Length); stream.Flush();
                    var data = new byte[int.Parse(size)];
                    iso.Seek(offset, SeekOrigin.Begin);
                    // Reads all of size; an image that ends before that throws EndOfStreamException.
                    iso.ReadExactly(data, 0, int.Parse(size));
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                }
            }
            
            stream.Flush();
            stream.Close();

            Console.WriteLine("Done");
        }
    }
}
