/*
 * Detects an image format from the leading bytes of a file and wraps the bytes as an upload item
 * with a derived file name and MIME type. GetImageSuffix compares fixed byte positions against
 * constants and falls back to "JPG" when the data is null, short or unmatched. GetMimeType maps
 * that suffix to a MIME string, and the constructor uses both methods so that Name and MimeType
 * always agree.
 */
using System;

namespace Base.Http
{
    public class FileItem
    {
        public static string GetMimeType(byte[] fileData)
        {
            string mimeType;
            string type = GetImageSuffix(fileData);
            switch (type)
            {
                case "JPG":
                    mimeType = "image/jpeg"; break;
                case "GIF":
                    mimeType = "image/gif"; break;
                case "PNG":
                    mimeType = "image/png"; break;
                case "BMP":
                    mimeType = "image/bmp"; break;
                default:
                    mimeType = "application/octet-stream"; break;

            }
            return mimeType;
        }
        public static string GetImageSuffix(byte[] fileData)
        {
            // The checks below read indexes up to 9, so input of fewer than 10 bytes is labelled
            // "JPG" without being indexed.
            if (fileData == null || fileData.Length < 10)
            {
                return "JPG";
            }

            // Checks run in order and the first match wins.
            if (fileData[0] == 71 && fileData[1] == 73 && fileData[2] == 70)
            {
                return "GIF";
            }
            else if (fileData[1] == 80 && fileData[2] == 78 && fileData[3] == 71)
            {
                return "PNG";
            }
            else if (fileData[6] == 74 && fileData[7] == 70 && fileData[8] == 73 && fileData[9] == 70)
            {
                return "JPG";
            }
            else if (fileData[0] == 66 && fileData[1] == 77)
            {
                return "BMP";
            }
            else
            {
                return "JPG";
            }
        }

        public FileItem(byte[] bytes) : this("file", bytes)
        {
        }

        public FileItem(string name, byte[] bytes)
        {
            // For example, "photo" with bytes that match no check becomes "photo.jpg" with
            // MimeType "image/jpeg".
            Name = name + "." + GetImageSuffix(bytes).ToLower();
            Bytes = bytes;
            MimeType = GetMimeType(bytes);
        }
        public string Name { get; private set; }
        public byte[] Bytes { get; private set; }
        public string MimeType { get; private set; }
    }
}
