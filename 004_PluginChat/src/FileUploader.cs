/*
 * Fills in FileUploaderBase's file-system hooks with System.IO calls and reads the original file's
 * size, EXIF GPS position and capture time. The save folder comes from CrossChat.Current, so the
 * shared chat instance must be available whenever GetSaveFolder runs.
 */
using System;
using System.Globalization;

using Plugin.Chat.IO;
using System.Net.Http;
using Plugin.XamarinUtil.Logging;

namespace Plugin.Chat
{
    public class FileUploader : FileUploaderBase
    {
        public FileUploader(string url, string channelId, string filePath, Func<string> authToken) : base(url, channelId, filePath, authToken)
        {
        }

        protected override StreamContent CreateFileStream(string filePath)
        {
            // FileMode.Open throws if the file is missing; the stream is read-only and is closed
            // when the StreamContent is disposed.
            return new StreamContent(new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read));
        }

        protected override void CopyFile(string from, string to)
        {
            // Without the overwrite flag, File.Copy throws if the target already exists.
            System.IO.File.Copy(from, to);
        }

        protected override void MoveFile(string from, string to)
        {
            // File.Move likewise throws when the destination already exists.
            System.IO.File.Move(from, to);
        }

        protected override string GetSaveFolder()
        {
            return CrossChat.Current.GetChatAppDataFolderPath();
        }

        public override long GetFileSize() {
            // FileInfo.Length throws FileNotFoundException if the original file is gone by now.
            var fileInfo = new System.IO.FileInfo (this.OriginalFilePath);
            return fileInfo.Length;
        }

        public override string GetFileExifGPS() {
            string gpsStr = null;
            try
            {
                // Any failure here, such as a file with no EXIF block, lands in the catch and the
                // method returns null.
                var exifReader = new ExifLib.ExifReader(this.OriginalFilePath);
                double[] latitude;
                double[] longitude;
                exifReader.GetTagValue<double[]>(ExifLib.ExifTags.GPSLatitude, out latitude);
                exifReader.GetTagValue<double[]>(ExifLib.ExifTags.GPSLongitude, out longitude);
                string latitudeRef;
                string longitudeRef;
                exifReader.GetTagValue<string>(ExifLib.ExifTags.GPSLatitudeRef, out latitudeRef);
                exifReader.GetTagValue<string>(ExifLib.ExifTags.GPSLongitudeRef, out longitudeRef);
                // Each coordinate needs degrees, minutes and seconds plus a hemisphere letter; if
                // any piece is missing the result stays null.
                if (latitude != null && latitude.Length >= 3 && longitude != null && longitude.Length >= 3 && latitudeRef != null && longitudeRef != null)
                {
                    // Converts to decimal degrees: 35°, 30′, 36″ gives 35 + 0.5 + 0.01 = 35.51,
                    // and an "S" ref makes it -35.51; any other ref leaves it positive.
                    double lat = ((latitude[0] + (latitude[1] / 60) + (latitude[2]) / 3600) * (latitudeRef.Equals("S") ? -1 : 1));
                    // Only "W" flips the longitude; "E" or any other value keeps it positive.
                    double lon = ((longitude[0] + (longitude[1] / 60) + (longitude[2]) / 3600) * (longitudeRef.Equals("W") ? -1 : 1));
                    // The numbers are formatted with the invariant culture.
                    gpsStr = lat.ToString(CultureInfo.InvariantCulture) + "," + lon.ToString(CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                EventLogger.LogTrace(Constants.Tag, "GetFileExifGPS() Not Supported File.");
            }
            return gpsStr;
        }

        /// <summary>
        /// Returns null if the tag is missing or reading throws. Otherwise the date is formatted with the current
        /// culture.
        /// </summary>
        public override string GetFileExifDateTimeOriginal() {
            string dateTimeOriginalStr = null;
            try
            {
                var exifReader = new ExifLib.ExifReader(this.OriginalFilePath);
                DateTime datetimeOriginal;
                if (exifReader.GetTagValue<DateTime>(ExifLib.ExifTags.DateTimeOriginal, out datetimeOriginal))
                    dateTimeOriginalStr = datetimeOriginal.ToString();
            }
            catch
            {
                EventLogger.LogTrace(Constants.Tag, "GetFileExifDateTimeOriginal() Not Supported File.");
            }
            return dateTimeOriginalStr;
        }
    }
}
