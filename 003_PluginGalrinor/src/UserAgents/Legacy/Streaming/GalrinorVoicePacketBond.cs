/*
 * Buffers incoming voice packets and hands them out as combined payload chunks. Add queues each
 * packet under a lock and, until a first-buffer threshold is met, sums payload bytes against
 * AudioBufferSize1; Build releases nothing until that threshold is reached or AudioBufferSize1
 * milliseconds have passed since the first packet. Decoding sorts the queue by sequence and block
 * number, pairs block 0 with block 1 of the same sequence and interleaves their bytes in 10-byte
 * slices, and Build returns one chunk per call. Start sets the thresholds and clears, Flush drains
 * every pair and restarts the first-buffer phase, Clear discards everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// 通話音声データ管理クラス
    /// </summary>
    internal class GalrinorVoicePacketBond
    {
        /// <summary>
        /// 音声バッファ 待ち時間(ms) *上りバッファ
        /// </summary>
        internal int AudioBufferSize1 { get; private set; } = 600;
        /// <summary>
        /// 音声バッファ 待ち時間(ms) *UA-VPS間バッファ
        /// </summary>
        internal int AudioBufferSize2 { get; private set; } = 600;
        /// <summary>
        /// 音声バッファ 待ち時間(ms) *下りバッファ
        /// </summary>
        internal int AudioBufferSize3 { get; private set; } = 600;


        /// <summary>
        /// デコードデータ
        /// </summary>
        internal class G729Voice
        {
            /// <summary>
            /// Taken from the first packet of the last pair combined into this chunk; GetUaCd
            /// yields 0 unless that packet starts with 0x03.
            /// </summary>
            internal ushort UaCd;
            internal byte[] DataBuf;
            /// <summary>
            /// Always equals DataBuf.Length, as set in DecodeFromVoicePacketDatas.
            /// </summary>
            internal int DataSize;
        }

        #region 個別プロパティ
        /// <summary>
        /// 戻り値：バッファ中の場合、TRUEを返す。
        /// </summary>
        public bool IsBuffering
        {
            get
            {
                // Stays true while one unpaired packet is left, because decoding always leaves a
                // lone last packet queued; only Clear removes it.
                if (_voicePacketDatas.Count > 0 || _g729Voice.Count > 0)
                    return true;
                else
                    return false;
            }
        }
        #endregion

        #region 個別クラス変数
        /// <summary>
        /// バッファ数のカウンタ
        /// </summary>
        private int         _audioBuffer1stCounter          = 0;
        /// <summary>
        /// 1st バッファ数参照可能 フラグ
        /// </summary>
        private bool        _audioBuffer1stCompleted        = false;
        /// <summary>
        /// 1st 音声ブロック生成_開始日時
        /// </summary>
        private DateTime    _audioBuffer1stStartDT          = DateTime.MaxValue;
        /// <summary>
        /// 1st 音声ブロック生成_タイムアウト有効時間
        /// </summary>
        
        private TimeSpan    _audioBuffer1stFlushTS          = TimeSpan.FromMilliseconds(600);
        

        /// <summary>
        /// 音声データセットのコレクション
        /// </summary>
        private Queue<byte[]>    _voicePacketDatas       = new Queue<byte[]>();
        /// <summary>
        /// PCMデータセットのコレクション
        /// </summary>
        private Queue<G729Voice> _g729Voice = new Queue<G729Voice>();

        /// <summary>
        /// 音声データ取扱_同期化オブジェクト
        /// </summary>
        private object _voicePacketDataSync = new object();
        #endregion

        /// <summary>
        /// 構成
        /// </summary>
        public GalrinorVoicePacketBond()
        {
        }

        #region バッファ制御メソッド
        /// <summary>
        /// バッファ情報の初期化。
        /// </summary>
        /// <param name="bufferSize1">音声バッファ 待ち時間(ms) *上りバッファ</param>
        /// <param name="bufferSize2">音声バッファ 待ち時間(ms) *UA-VPS間バッファ</param>
        /// <param name="bufferSize3">音声バッファ 待ち時間(ms) *下りバッファ</param>
        public void Start(int bufferSize1, int bufferSize2, int bufferSize3)
        {
            AudioBufferSize1 = bufferSize1;
            AudioBufferSize2 = bufferSize2;
            AudioBufferSize3 = bufferSize3;
            // Build forces the first buffer out after this many milliseconds even if the byte
            // count is still short; with 600 it waits 600 ms.
            _audioBuffer1stFlushTS = TimeSpan.FromMilliseconds(AudioBufferSize1);

            // Clear resets both queues and the first-buffer state, so Start also drops packets
            // from a previous call.
            Clear();
        }

        /// <summary>
        /// 音声データを追加する。
        /// </summary>
        /// <param name="block">音声データ</param>
        public void Add(byte[] block)
        {
            //ヘッダーに満たないブロックは扱わない
            if (block == null || block.Length == 0 ||
                block.Length < GalrinorAudioUtil.GetVoiceBlockHeaderSize(block))
            {
                // Null and short blocks are dropped silently; the empty check must run before
                // GetVoiceBlockHeaderSize, which reads block[0].
                return;
            }

            //音声データ取扱_LOCK
            lock (_voicePacketDataSync)
            {
                _voicePacketDatas.Enqueue(block);

                if (!_audioBuffer1stCompleted)
                {
                    if (_audioBuffer1stCounter == 0)
                    {
                        // The clock starts with the first packet after Start, Clear or Flush;
                        // Build measures its timeout from here.
                        _audioBuffer1stStartDT = DateTime.Now;
                    }

                    // Only payload counts: a 25-byte block whose first byte is neither 0x02 nor
                    // 0x99 adds 25 - 5 = 20, so with a threshold of 600 it takes 30 such blocks.
                    _audioBuffer1stCounter += block.Length - GalrinorAudioUtil.GetVoiceBlockHeaderSize(block);
                    // Once set, the flag stays true until Flush or Clear, and later packets are no
                    // longer counted.
                    if (_audioBuffer1stCounter >= AudioBufferSize1)
                    {
                        //1st バッファ受信完了
                        _audioBuffer1stCompleted = true;

                        //PMonRecord
                        PMonLog.ReceiveVoiceBufferInitialized();
                    }
                }
            }
        }

        /// <summary>
        /// 音声データを強制的に処理させる。
        /// </summary>
        public void Flush()
        {
            //音声データ取扱_LOCK
            lock (_voicePacketDataSync)
            {
                //全ブロックデコード
                var g729Voice = DecodeFromVoicePacketDatas(true);
                // Combines every pair now queued into one chunk; null means nothing was produced,
                // for example when fewer than two packets were queued.
                if (g729Voice != null)
                {
                    _g729Voice.Enqueue(g729Voice);
                }
                
                // Resetting the first-buffer state makes the next Add restart the count and the
                // clock, so later packets are held back again until the threshold or timeout.
                _audioBuffer1stCounter = 0;
                _audioBuffer1stCompleted = false;
                _audioBuffer1stStartDT = DateTime.MaxValue;

            }
        }

        /// <summary>
        /// バッファ情報の初期化。
        /// </summary>
        public void Clear()
        {
            //音声データ取扱_LOCK
            lock (_voicePacketDataSync)
            {
                // Drops both raw packets and built chunks that Build has not yet returned.
                _voicePacketDatas.Clear();
                _g729Voice.Clear();

                _audioBuffer1stCounter = 0;
                _audioBuffer1stCompleted = false;
                _audioBuffer1stStartDT = DateTime.MaxValue;

            }
        }

        /// <summary>
        /// 音声データからPCMバッファを生成する。
        /// </summary>
        public bool Build(out byte[] encodeVoiceBuf, out int encodeVoiceSize, out ushort uaCd)
        {
            //音声データ取扱_LOCK
            lock (_voicePacketDataSync)
            {
                //1stバッファ閾値_強制実施
                if ( (!_audioBuffer1stCompleted) &&
                    (_audioBuffer1stStartDT != DateTime.MaxValue) &&
                    ((DateTime.Now - _audioBuffer1stStartDT) >= _audioBuffer1stFlushTS) )
                {
                    // Forced path: the first packet came at least _audioBuffer1stFlushTS ago but
                    // too few bytes arrived; with 600 ms, a call at 650 ms marks the buffer
                    // complete and combines everything queued into one chunk.
                    _audioBuffer1stCompleted = true;

                    var g729Voice = DecodeFromVoicePacketDatas(true);
                    if (g729Voice != null)
                    {
                        _g729Voice.Enqueue(g729Voice);
                    }

                }
                
                // Normal path: only when no chunk is waiting, one pair is combined, so each call
                // moves at most one pair out of the raw queue.
                if (_audioBuffer1stCompleted && _g729Voice.Count == 0) { 
                    var g729Voice = DecodeFromVoicePacketDatas(false);

                    if (g729Voice != null)
                    {
                        _g729Voice.Enqueue(g729Voice);
                    }
                }

                // Chunks leave in the order built; right after the forced path the whole backlog
                // comes out as one chunk.
                if (_g729Voice.Count > 0)
                {
                    //音声ブロック取得
                    var g729Voice = _g729Voice.Dequeue();
                    encodeVoiceBuf = g729Voice.DataBuf;
                    encodeVoiceSize = g729Voice.DataSize;
                    uaCd = g729Voice.UaCd;

                    return true;
                }
                else
                {
                    //音声ブロック生成失敗
                    encodeVoiceBuf = null;
                    // On false the out values are null, 0 and 0, so callers must check the return
                    // before using them.
                    encodeVoiceSize = 0;
                    uaCd = 0;

                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// 音声データセット群からデコードされた音声データを生成する。
        /// </summary>
        private G729Voice DecodeFromVoicePacketDatas(bool all)
        {
            //PCMバッファ
            List<byte> streamOfPcmBytes = new List<byte>();
            
            int encodeVoiceSize = 0;
            byte[] encodeVoiceBuf = new byte[0];

            ushort uaCd = 0;

            // The queue is re-sorted on every decode before any pair is taken; an exception while
            // sorting is swallowed and decoding goes on with the queue as it stands.
            try
            {
                //シーケンスの補正
                if (_voicePacketDatas.Count > 1)
                {
                    // If the sequence bytes span 200 or more, the queue is split at 128 and the
                    // high half is placed first: 254, 255, 0, 1 keeps that order instead of
                    // sorting to 0, 1, 254, 255.
                    var voicePacketDataAry = _voicePacketDatas.ToArray();
                    //シーケンス番号補正前チェック
                    if (voicePacketDataAry.Max(p => GetSeqNo(p)) - voicePacketDataAry.Min(p => GetSeqNo(p)) >= 200)
                    {
                        //中継波誤り対応
                        var under128 = voicePacketDataAry.Where(p => GetSeqNo(p) < 128)
                                                .OrderBy(p => GetSeqNo(p))
                                                .ThenBy(p => GetBlockNo(p));

                        var over128 = voicePacketDataAry.Where(p => GetSeqNo(p) >= 128)
                                                .OrderBy(p => GetSeqNo(p))
                                                .ThenBy(p => GetBlockNo(p));

                        // The queue is rebuilt from the sorted sequences; within one sequence
                        // number block 0 precedes block 1, which CreatePcmFromVoicePacketDatas
                        // relies on to pair them.
                        _voicePacketDatas.Clear();
                        foreach (var item in over128)
                        {
                            _voicePacketDatas.Enqueue(item);
                        }

                        foreach (var item in under128)
                        {
                            _voicePacketDatas.Enqueue(item);
                        }

                    } 
                    else
                    {
                        //標準補正
                        var voicePacketDataSorted = voicePacketDataAry
                            .OrderBy(p => GetSeqNo(p))
                            .ThenBy(p => GetBlockNo(p));

                        // Plain case: ascending sequence, then block number, so (5,1), (4,0),
                        // (5,0) becomes (4,0), (5,0), (5,1).
                        _voicePacketDatas.Clear();
                        foreach (var item in voicePacketDataSorted)
                        {
                            _voicePacketDatas.Enqueue(item);
                        }

                    }
                }
            }
            catch
            {
            }

            //PCMバッファにデータを追加する。
            do
            {
                // A pass never starts with fewer than two packets, so a lone packet waits for a
                // partner; with all false the body runs at most once, with all true it repeats
                // until fewer than two remain.
                if (_voicePacketDatas.Count < 2)
                {
                    break;
                }

                //デコード
                var pcmBuf = CreatePcmFromVoicePacketDatas(out uaCd);

                //PCMバッファへの書込
                streamOfPcmBytes.AddRange(pcmBuf);
            } while (all == true);

            encodeVoiceBuf = streamOfPcmBytes.ToArray();
            encodeVoiceSize = encodeVoiceBuf.Length;

            // An empty result gives null, so callers enqueue nothing.
            if (encodeVoiceSize > 0)
            {
                return new G729Voice
                {
                    UaCd = uaCd,
                    DataBuf = encodeVoiceBuf,
                    DataSize = encodeVoiceSize
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 1つの音声ブロック相当分のPCMを生成する。
        /// </summary>
        private byte[] CreatePcmFromVoicePacketDatas(out ushort uaCd)
        {
            // Precondition: at least one packet is queued (the caller checks for two). The head
            // packet D is removed; the next one, E, is only looked at unless it pairs with D.
            uaCd = 0;

            List<byte> samplesOfOnePcmBlock = new List<byte>();

            byte currentBlockSN;
            byte[] currentBlockA = null;
            byte[] currentBlockB = null;
            byte[] voiceBlockD = null;
            byte[] voiceBlockE = null;

            voiceBlockD = _voicePacketDatas.Dequeue();
            byte currentBlockNo = GetBlockNo(voiceBlockD);
            currentBlockSN = GetSeqNo(voiceBlockD);
            uaCd = GetUaCd(voiceBlockD);

            if (_voicePacketDatas.Count < 1)
            {
                voiceBlockE = null;
            }
            else
            {
                voiceBlockE = _voicePacketDatas.Peek();
            }

            //ブロック選択
            if (currentBlockNo == 0)
            {
                // Block 0 followed by block 1 of the same sequence forms a pair: both are removed,
                // A is block 0 and B is block 1.
                if (voiceBlockE != null && GetBlockNo(voiceBlockE) == 1)
                {
                    if (GetSeqNo(voiceBlockE) == currentBlockSN)
                    {
                        voiceBlockE = _voicePacketDatas.Dequeue();

                        currentBlockA = voiceBlockD;
                        currentBlockB = voiceBlockE;
                    }
                    else
                    {
                        // No matching partner: D fills both halves, so its payload is doubled, and
                        // E stays queued for the next pass.
                        currentBlockA = voiceBlockD;
                        currentBlockB = voiceBlockD;
                    }
                }
                else
                {
                    currentBlockA = voiceBlockD;
                    currentBlockB = voiceBlockD;
                }
            }
            else
            {
                // D is block 1 and E is block 0 of the same sequence: still paired, but swapped so
                // A is always block 0.
                if (voiceBlockE != null && GetBlockNo(voiceBlockE) == 0)
                {
                    if (GetSeqNo(voiceBlockE) == currentBlockSN)
                    {
                        voiceBlockE = _voicePacketDatas.Dequeue();

                        currentBlockA = voiceBlockE;
                        currentBlockB = voiceBlockD;
                    }
                    else
                    {
                        currentBlockA = voiceBlockD;
                        currentBlockB = voiceBlockD;
                    }
                }
                else
                {
                    currentBlockA = voiceBlockD;
                    currentBlockB = voiceBlockD;
                }
            }

            //デコード処理
            var blockOfPcm = CombineVoiceBlockData(currentBlockA, currentBlockB);

            samplesOfOnePcmBlock.AddRange(blockOfPcm);

            //配列領域クリア
            var headerBufferBytes = currentBlockA[0];
            // Zeroes both consumed packet arrays, which are the arrays given to Add, then writes
            // A's first byte back into both; when A and B are one array it is cleared once.
            Array.Clear(currentBlockA, 0, currentBlockA.Length);
            Array.Clear(currentBlockB, 0, currentBlockB.Length);
            currentBlockA[0] = headerBufferBytes;
            currentBlockB[0] = headerBufferBytes;

            return samplesOfOnePcmBlock.ToArray();
        }

        /// <summary>
        /// パケット解析（パケットシーケンスプロパティ）
        /// </summary>
        private byte GetSeqNo(byte[] recvVoiceData)
        {
            // The sequence byte sits two bytes before the end of the header: index 1, 9 or 3 for
            // header lengths 3, 11 or 5 from GetVoiceBlockHeaderSize.
            var headerSize = 3;
            if (recvVoiceData[0] == 0x02)
            {
                headerSize = 1;
            }
            else if (recvVoiceData[0] == 0x99)
            {
                headerSize = 9;
            }

            return recvVoiceData[headerSize];
        }

        /// <summary>
        /// パケット解析（パケットブロック情報プロパティ）
        /// </summary>
        private byte GetBlockNo(byte[] recvVoiceData)
        {
            // Block number is bit 6 of the last header byte (index 2, 10 or 4): 0x40 or 0xC0 gives
            // 1, 0x80 gives 0.
            var headerSize = 4;
            if (recvVoiceData[0] == 0x02)
            {
                headerSize = 2;
            }
            else if (recvVoiceData[0] == 0x99)
            {
                headerSize = 10;
            }

            return (byte)((recvVoiceData[headerSize] >> 6) & 0x01);
        }
        
        /// <summary>
        /// パケット解析（パケットUA_CD）
        /// </summary>
        private ushort GetUaCd(byte[] recvVoiceData)
        {
            // Only packets whose first byte is 0x03 carry a code; all others give 0.
            if (recvVoiceData[0] != 0x03)
            {
                return 0;
            }

            // Bytes 1 and 2 are swapped before BitConverter, so on a little-endian platform byte 1
            // becomes the high byte: 0x12, 0x34 gives 0x1234.
            var uaCd = new byte[] {
                        recvVoiceData[2],
                        recvVoiceData[1],
                    };

            return BitConverter.ToUInt16(uaCd, 0);
        }

        /// <summary>
        /// 音声データ合成。
        /// </summary>
        /// <param name="blockA">音声データブロック</param>
        /// <param name="blockB">音声データブロック</param>
        /// <returns>合成後データ(データ数：blockA.size + blockB.size - ヘッダー分セット数 * 2)</returns>
        private byte[] CombineVoiceBlockData(byte[] blockA, byte[] blockB)
        {
            // The header length comes from A alone and is also used to skip B's header.
            int headerSize = GalrinorAudioUtil.GetVoiceBlockHeaderSize(blockA);

            // Output size is both payloads together: two 25-byte blocks with a 5-byte header give
            // 20 + 20 = 40 bytes.
            byte[] combinedData = new byte[Math.Max(0, blockA.Length - headerSize) + Math.Max(0, blockB.Length - headerSize)];

            var count = 0;
            var dataCount = 0;
            var pos = 0;
            // Walks A in 10-byte steps after the header, copying each A slice and then B's slice
            // at the same offset: in the example A[5..14], B[5..14], A[15..24], B[15..24].
            for (int i = headerSize; i < blockA.Length; i += 10)
            {
                // A's last slice is shorter than 10 when its payload is not a multiple of 10.
                count = i + 10 > blockA.Length ? blockA.Length - i : 10;
                Buffer.BlockCopy(blockA, i, combinedData, pos, count);
                pos += count;

                // B's slice shrinks to what B still holds at this offset and is 0 once B runs out;
                // the loop length depends on A only.
                dataCount = i + 10 > blockB.Length ? Math.Max(0, blockB.Length - i) : 10;
                Buffer.BlockCopy(blockB, i, combinedData, pos, dataCount);
                pos += dataCount;
            }
            return combinedData;
        }



    }
}
