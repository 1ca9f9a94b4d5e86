using Android.Graphics;
using Android.Media;
using System;
using System.IO;

namespace Plugin.Chat.Video
{
    /// <summary>
    /// 動画のサムネイルを作成するクラス。Takes a frame with the platform's media retriever.
    /// </summary>
    public class ChatVideo
    {
        /// <summary>
        /// JPEG bytes of the frame at the given second, or null when no frame can be taken.
        /// </summary>
        public byte[] GenerateThumbImage(Uri uri, int second)
        {
            var retriever = new MediaMetadataRetriever();
            try
            {
                retriever.SetDataSource(uri.LocalPath);
                using (var bitmap = retriever.GetFrameAtTime(second * 1000000L))
                {
                    if (bitmap == null) { return null; }
                    using (var stream = new MemoryStream())
                    {
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
                        return stream.ToArray();
                    }
                }
            }
            finally
            {
                retriever.Release();
            }
        }
    }
}
