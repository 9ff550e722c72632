/*
 * Loads a user's account picture as a Bitmap: LoadLatestAccountPicture picks the newest file in
 * the profile's AccountPictures folder, LoadBitmapFromFile finds the embedded JPEG by scanning for
 * its JFIF tag with FindPatternOffset, and BytesToBitmap decodes the bytes read from that point.
 * An empty folder and IO or access errors fall back to IconHolder.Icon.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Drawing.Drawing2D;
using System.Timers;
using CalvaDex;
using MimeLio;
using System.Collections.Generic;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public static class AccountPictureReader
    {
        public static System.Drawing.Bitmap LoadBitmapFromFile(System.String path)
        {
            System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                // The scan runs from the stream's current position, 0 on a freshly opened file.
                long jfifOffset = FindPatternOffset(stream, "JFIF", 100);
                byte[] buffer = new byte[Convert.ToInt32(stream.Length)];
                // In a JPEG, the JFIF tag follows the 2-byte start marker, the 2-byte APP0 marker
                // and its 2-byte length, so backing up 6 bytes lands on the image start; a tag at
                // 0x40 starts the read at 0x3A.
                stream.Seek(jfifOffset - 6L, System.IO.SeekOrigin.Begin);
                stream.Read(buffer, 0, buffer.Length);
                return BytesToBitmap(buffer);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        public static System.Drawing.Bitmap BytesToBitmap(System.Byte[] data)
        {
            // The MemoryStream is not disposed because a Bitmap built from a stream needs that
            // stream for its whole lifetime.
            return new System.Drawing.Bitmap(new System.IO.MemoryStream(data));
        }

        public static long FindPatternOffset(System.IO.FileStream fs, System.String search, int startPosition)
        {
            if (fs == null)
            {
                throw new ArgumentNullException("fs");
            }
            char[] pattern = search != null ? search.ToCharArray() : SearchSeparators.Separators;
            long result = -1L;
            // matched counts the pattern characters matched so far; candidate holds a restart
            // position, recorded when a byte equal to the first pattern character turns up inside
            // a partial match.
            long matched = 0L;
            long candidate = -1L;
            long originalPosition = fs.Position;
            int current;
            while ((current = fs.ReadByte()) != -1)
            {
                if (current == pattern[matched])
                {
                    if (candidate == -1L && matched > 0L && current == pattern[0])
                    {
                        candidate = fs.Position;
                    }
                    if (matched + 1L == pattern.Length)
                    {
                        // On a full match, the result is the offset of the first matched byte;
                        // "JFIF" ending at position 10 gives 6.
                        result = fs.Position - pattern.Length;
                        fs.Position = result;
                        break;
                    }
                    matched += 1L;
                }
                else if (candidate > -1L)
                {
                    // After a partial match fails, scanning resumes from the restart point with
                    // one character counted as matched.
                    fs.Position = candidate + 1L;
                    matched = 1L;
                    candidate = -1L;
                }
                else
                {
                    matched = 0L;
                }
            }
            if (result == -1L)
            {
                // With no match, the stream goes back to where the search began.
                fs.Position = originalPosition;
            }
            return result;
        }

        public static System.Drawing.Bitmap LoadLatestAccountPicture(System.String userProfilePath)
        {
            string picturesPath = userProfilePath + "\\AppData\\Roaming\\Microsoft\\Windows\\AccountPictures";
            try
            {
                System.IO.FileInfo[] files = new System.IO.DirectoryInfo(picturesPath).GetFiles();
                // Newest first by creation time; desktop.ini is skipped only when it sorts first.
                System.Collections.Generic.List<System.IO.FileInfo> sorted = files.OrderByDescending(file => file.CreationTime).ToList();
                if (sorted.Count == 0)
                    return IconHolder.Icon;
                string fileName = sorted.FirstOrDefault().Name;
                if (fileName.Equals("desktop.ini", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    if (sorted.Count == 1)
                        return IconHolder.Icon;
                    fileName = sorted[1].Name;
                }
                return LoadBitmapFromFile(picturesPath + "\\" + fileName);
            }
            catch (System.IO.IOException ex)
            {
                // DirectoryNotFoundException derives from IOException, so a missing folder also
                // yields the default icon.
                return IconHolder.Icon;
            }
            catch (System.UnauthorizedAccessException ae)
            {
                return IconHolder.Icon;
            }
        }
    }
}
