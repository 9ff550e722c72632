// Stand-in for the deltaq package (not served by NuGet here): applies a BSDIFF40 patch, the
// format whose patches the installer's delta payloads carry. Only BsPatch.Apply is called.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;

namespace deltaq
{
    public static class BsPatch
    {
        const int HeaderSize = 32;

        /// <summary>
        /// Writes the new file to output: header "BSDIFF40", the bzip2-compressed lengths of the
        /// control and diff blocks and the new size, then the control, diff and extra blocks.
        /// </summary>
        public static void Apply(byte[] input, byte[] diff, Stream output)
        {
            if (diff.Length < HeaderSize || System.Text.Encoding.ASCII.GetString(diff, 0, 8) != "BSDIFF40")
                throw new InvalidDataException("Corrupt patch: bad header");
            long ctrlLen = ReadInt64(diff, 8), diffLen = ReadInt64(diff, 16), newSize = ReadInt64(diff, 24);
            if (ctrlLen < 0 || diffLen < 0 || newSize < 0 || HeaderSize + ctrlLen + diffLen > diff.Length)
                throw new InvalidDataException("Corrupt patch: bad lengths");

            using (var ctrl = Block(diff, HeaderSize, ctrlLen))
            using (var delta = Block(diff, HeaderSize + ctrlLen, diffLen))
            using (var extra = Block(diff, HeaderSize + ctrlLen + diffLen, diff.Length - HeaderSize - ctrlLen - diffLen))
            {
                var newData = new byte[newSize];
                long oldPos = 0, newPos = 0;
                var buf = new byte[8];
                while (newPos < newSize)
                {
                    long add = ReadControl(ctrl, buf), copy = ReadControl(ctrl, buf), seek = ReadControl(ctrl, buf);
                    if (add < 0 || copy < 0 || newPos + add + copy > newSize)
                        throw new InvalidDataException("Corrupt patch: bad control entry");

                    ReadExactly(delta, newData, newPos, add);
                    for (long i = 0; i < add; i++)
                    {
                        if (oldPos + i >= 0 && oldPos + i < input.Length)
                            newData[newPos + i] += input[oldPos + i];
                    }
                    newPos += add;
                    oldPos += add;

                    ReadExactly(extra, newData, newPos, copy);
                    newPos += copy;
                    oldPos += seek;
                }
                output.Write(newData, 0, newData.Length);
            }
        }

        static Stream Block(byte[] patch, long offset, long length)
        {
            return new BZip2InputStream(new MemoryStream(patch, (int)offset, (int)length, false));
        }

        static long ReadControl(Stream s, byte[] buf)
        {
            ReadExactly(s, buf, 0, 8);
            return ReadInt64(buf, 0);
        }

        static void ReadExactly(Stream s, byte[] target, long offset, long count)
        {
            while (count > 0)
            {
                int n = s.Read(target, (int)offset, (int)Math.Min(count, int.MaxValue));
                if (n <= 0)
                    throw new InvalidDataException("Corrupt patch: block ends early");
                offset += n;
                count -= n;
            }
        }

        /// <summary>
        /// Eight bytes, least significant first, with the top bit of the last byte as the sign.
        /// </summary>
        static long ReadInt64(byte[] b, int offset)
        {
            long y = b[offset + 7] & 0x7F;
            for (int i = 6; i >= 0; i--)
                y = (y << 8) | b[offset + i];
            return (b[offset + 7] & 0x80) != 0 ? -y : y;
        }
    }
}
