/*
 * Records a call as a mono 16-bit 8000 Hz WAV by writing the two directions to separate temporary
 * raw files and mixing them when the session ends. StartAsync closes any running session. It then
 * opens a .in and a .out file, named from the current UTC time under the base directory and
 * stamped with the same start time. Writes pad any gap longer than a second with silence, which
 * keeps both tracks aligned to wall-clock time. Stop, or the next StartAsync, sums the two files
 * sample by sample into the .wav file, fills in its header and deletes the temporaries.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Plugin.XamarinUtil.Text;
using Plugin.XamarinUtil.IO;
using Plugin.Galrinor.Audio.Signals;
using System.Threading.Tasks;
using Plugin.Galrinor.Models;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    internal class RecordingFileManager : IRecordingFileManager
    {
        /// <summary>
        /// Appends raw PCM to one file after a zeroed 44-byte header placeholder. All file access
        /// happens under _syncObj, so audio callbacks and Stop do not interleave.
        /// </summary>
        private class WavFileWriter
        {
            /// <summary>
            /// Starting while a file is open closes that file first. CreateNew requires that the
            /// path does not exist yet. The given time becomes the reference for gap filling, so
            /// two writers started with the same value stay aligned.
            /// </summary>
            public void Start(string filePath, DateTime time)
            {
                _lastWriteTime = time;
                lock (_syncObj)
                {
                    if (_file != null)
                    {
                        DoClose();
                    }
                    _filePath = filePath;
                    _file = FilePcl.Open(_filePath, FilePclMode.CreateNew);
                    _file.Write(new byte[_WAV_HEADER_SIZE], 0, _WAV_HEADER_SIZE);
                }
            }

            /// <summary>
            /// Returns the last path even if the file was already closed. Closing writes trailing
            /// silence up to the current time.
            /// </summary>
            public string Stop()
            {
                string filePath = _filePath;
                lock (_syncObj)
                {
                    DoClose();
                }
                return filePath;
            }

            /// <summary>
            /// Drops the data without error when no file is open. Gap filling runs before the
            /// write, so the silence lands in front of the new chunk.
            /// </summary>
            public void WriteAudio(byte[] audioData)
            {
                lock (_syncObj)
                {
                    if (_file == null)
                    {
                        return;
                    }
                    DateTime curTime = DateTime.Now;
                    FillIn(curTime, audioData.Length);
                    _file.Write(audioData, 0, audioData.Length);
                    _lastWriteTime = curTime;
                }
            }

            private void DoClose()
            {
                if (_file == null)
                {
                    return;
                }
                DateTime curTime = DateTime.Now;
                FillIn(curTime);
                _file.Close();
                _file = null;
            }

            /// <summary>
            /// When more than a second has passed since the last write, inserts zeroed bytes for
            /// that time, shortened by offsetSize so the incoming chunk fills the end of the gap.
            /// Example: 3.4 s since the last write and a 320-byte chunk give 3 × 16000 = 48000
            /// bytes, of which 47680 zeros are written. The seconds are rounded to a whole number,
            /// and gaps of one second or less add nothing.
            /// </summary>
            private void FillIn(DateTime writeTime, int offsetSize = 0)
            {
                if (_lastWriteTime != DateTime.MinValue)
                {
                    // 無音を記録しておく
                    TimeSpan span = writeTime - _lastWriteTime;
                    if (span.TotalSeconds > 1)
                    {
                        // スリープによって、アプリが休止している間も時間は経過しているので
                        // その間の無音部分を挿入しておく
                        byte[] data = new byte[Convert.ToInt32(span.TotalSeconds) * _BYTE_PER_SEC];
                        if (data.Length > offsetSize)
                        {
                            _file.Write(data, 0, data.Length - offsetSize);
                        }
                    }
                }
            }


            private string _filePath;
            private FilePcl _file;
            private object _syncObj = new object();
            private DateTime _lastWriteTime = DateTime.MinValue;
        }

        /// <summary>
        /// Matches the header defaults: 8000 samples per second × 2 bytes, mono.
        /// </summary>
        private const int _BYTE_PER_SEC = 16000;
        private const int _WAV_HEADER_SIZE = 44;

        private string _baseDir;
        private string _filePath;

        /// <summary>
        /// Sets the directory without creating it, unlike the BasePath setter, and resets
        /// MaxStorageSize.
        /// </summary>
        public void Init(string baseDir)
        {
            _baseDir = baseDir;
            this.MaxStorageSize = 57600000;
        }

        public int MaxStorageSize { get; set; }

        public string BasePath
        {
            get
            {
                return _baseDir;
            }
            set
            {
                if (!DirectoryPcl.Exists(value))
                {
                    DirectoryPcl.Create(value);
                }
                _baseDir = value;
            }
        }

        /// <summary>
        /// The start time is taken before the background task so both tracks share it. Any open
        /// session is closed and mixed before the new files are opened.
        /// </summary>
        public async Task StartAsync(string sessionId)
        {
            DateTime curTime = DateTime.Now;
            await Task.Run(() =>
            {
                lock (_syncObj)
                {
                    DoClose();
                    string basePath = _baseDir + "/" + DateTimeOffset.UtcNow.ToString("yyyyMMddHHmmssfff");
                    string inPath = basePath + ".in";
                    string outPath = basePath + ".out";
                    _in.Start(inPath, curTime);
                    _out.Start(outPath, curTime);
                    _filePath = basePath + ".wav";
                }
            });
        }

        /// <summary>
        /// Returns the mixed file's info, or null when no session is open.
        /// </summary>
        public AudioFileInfo Stop()
        {
            _ = _filePath;
            AudioFileInfo audioFileInfo = null;
            lock (_syncObj)
            {
                audioFileInfo = DoClose();
            }
            return audioFileInfo;
        }

        /// <summary>
        /// Samples are converted to 16-bit bytes to match the WAV header written later.
        /// </summary>
        public void WriteOutAudio(DiscreteSignal audioData)
        {
            _out.WriteAudio(audioData.ToBytes(16));
        }

        public void WriteInAudio(DiscreteSignal audioData)
        {
            _in.WriteAudio(audioData.ToBytes(16));
        }

        /// <summary>
        /// _filePath is cleared before the writers stop, so a second close returns null and does
        /// not mix again.
        /// </summary>
        private AudioFileInfo DoClose()
        {
            if (_filePath == null)
            {
                return null;
            }

            string filePath = _filePath;
            lock (_syncObj)
            {
                _filePath = null;
            }
            // 縦型に記録されている2つのファイルを結合する
            string inWavFile = _in.Stop();
            string outWavFile = _out.Stop();
            AudioFileInfo audioFileInfo = CreateMixWavFile(inWavFile, outWavFile, filePath);
            FilePcl.Delete(inWavFile);
            FilePcl.Delete(outWavFile);
            return audioFileInfo;
        }

        /// <summary>
        /// Totals the sizes of all files in the base directory. Once the total reaches
        /// MaxStorageSize, it deletes files in path order, which for these timestamp names is
        /// oldest first, until the total drops below the limit.
        /// </summary>
        private void RemoveOlds()
        {
            string[] filePathList = DirectoryPcl.GetFiles(_baseDir);
            List<FileInfoPcl> fileInfoList = new List<FileInfoPcl>();
            long totalSize = 0;
            foreach (string path in filePathList)
            {
                FileInfoPcl fileInfo = FilePcl.GetInfo(path);
                fileInfoList.Add(fileInfo);
                totalSize += fileInfo.Length;
            }
            if (totalSize < this.MaxStorageSize)
            {
                return;
            }
            fileInfoList = fileInfoList.OrderBy(p => p.FullName).ToList();
            foreach (FileInfoPcl fileInfo in fileInfoList)
            {
                FilePcl.Delete(fileInfo.FullName);
                totalSize -= fileInfo.Length;
                if (totalSize < this.MaxStorageSize)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reads up to 10 seconds (160000 bytes) from each file per pass and processes only the
        /// shorter read, so the output stops when either track runs out. Each pair of 16-bit
        /// samples is added into one. The header placeholder is overwritten at the end once the
        /// data length is known. The reported duration is whole seconds: for example, 250000 data
        /// bytes gives 15 s.
        /// </summary>
        private AudioFileInfo CreateMixWavFile(string audioFile1, string audioFile2, string outWavFile)
        {
            using (FilePcl outFile = FilePcl.Open(outWavFile, FilePclMode.CreateNew))
            {
                // WAVヘッダー部分を出力分の容量を確保しておく。
                outFile.Write(new byte[_WAV_HEADER_SIZE], 0, _WAV_HEADER_SIZE);
                FilePcl inFile1 = FilePcl.Open(audioFile1);
                FilePcl inFile2 = FilePcl.Open(audioFile2);
                byte[] buff1 = new byte[_BYTE_PER_SEC * 10];
                byte[] buff2 = new byte[_BYTE_PER_SEC * 10];
                while (true)
                {
                    int readLen1 = inFile1.Read(buff1, 0, buff1.Length);
                    int readLen2 = inFile2.Read(buff2, 0, buff2.Length);
                    int readLen = readLen1;
                    if (readLen1 > readLen2)
                    {
                        readLen = readLen2;
                    }
                    if (readLen == 0)
                    {
                        break;
                    }
                    byte[] outData = new byte[readLen];
                    for (int i = 0; i < readLen; i += 2)
                    {
                        short inData1 = BitConverter.ToInt16(buff1, i);
                        short inData2 = BitConverter.ToInt16(buff2, i);
                        short outData16 = 0;
                        if ((inData1 + inData2) >= Int16.MinValue && (inData1 + inData2) <= Int16.MaxValue)
                        {
                            outData16 = Convert.ToInt16(inData1 + inData2);
                        }
                        byte[] buff = BitConverter.GetBytes(outData16);
                        outData[i] = buff[0];
                        outData[i + 1] = buff[1];
                    }
                    outFile.Write(outData, 0, outData.Length);
                }
                inFile1.Close();
                inFile2.Close();
                long dataLength = outFile.Position - _WAV_HEADER_SIZE; // データ部分の長さ
                outFile.Position = 0;
                outFile.Write(CreateWavHeader(dataLength), 0, _WAV_HEADER_SIZE);
                outFile.Close();
                return new AudioFileInfo(outWavFile, TimeSpan.FromSeconds(dataLength / _BYTE_PER_SEC));
            }
        }

        /// <summary>
        /// Builds the 44-byte RIFF/WAVE PCM header. blockAlign here is bytes per sample, ceil(16 /
        /// 8) = 2, so with the defaults the byte rate is 8000 × 1 × 2 = 16000. The RIFF size field
        /// is the data length plus 36.
        /// </summary>
        private byte[] CreateWavHeader(long dataLength, int formatChunkSize = 16, int formatId = 1, int channel = 1, int sampleRate = 8000, int bitPerSample = 16)
        {
            byte[] buff = new byte[_WAV_HEADER_SIZE];
            ushort blockAlign = (ushort)Math.Ceiling(bitPerSample / (double)8);
            short blockSize = (short)(blockAlign * channel);
            int bytePerSec = sampleRate * channel * blockAlign;
            long fileLength = dataLength + 44; // ヘッダー分を足す


            Array.Copy(ASCIIEncoding.GetBytes("RIFF"), 0, buff, 0, 4);
            Array.Copy(BitConverter.GetBytes((uint)(fileLength - 8)), 0, buff, 4, 4);
            Array.Copy(ASCIIEncoding.GetBytes("WAVE"), 0, buff, 8, 4);
            Array.Copy(ASCIIEncoding.GetBytes("fmt "), 0, buff, 12, 4);
            Array.Copy(BitConverter.GetBytes((uint)formatChunkSize), 0, buff, 16, 4);
            Array.Copy(BitConverter.GetBytes((ushort)formatId), 0, buff, 20, 2); // Format ID。リニアPCMのための値
            Array.Copy(BitConverter.GetBytes((ushort)channel), 0, buff, 22, 2); // チャンネル（1モノラル）
            Array.Copy(BitConverter.GetBytes((uint)sampleRate), 0, buff, 24, 4); // サンプルレート
            Array.Copy(BitConverter.GetBytes((uint)bytePerSec), 0, buff, 28, 4); // バイト数
            Array.Copy(BitConverter.GetBytes((ushort)blockSize), 0, buff, 32, 2); // ブロックサイズ
            Array.Copy(BitConverter.GetBytes((ushort)bitPerSample), 0, buff, 34, 2); // 量子化ビット
            Array.Copy(ASCIIEncoding.GetBytes("data"), 0, buff, 36, 4);
            Array.Copy(BitConverter.GetBytes((uint)dataLength), 0, buff, 40, 4); // audioデータ部分のサイズ(ユーザ送信音声データ長)

            return buff;
        }

        /// <summary>
        /// WriteInAudio feeds _in and WriteOutAudio feeds _out. Both writers are reused across
        /// sessions.
        /// </summary>
        private WavFileWriter _in = new WavFileWriter();
        private WavFileWriter _out = new WavFileWriter();
        private object _syncObj = new object();
    }
}
