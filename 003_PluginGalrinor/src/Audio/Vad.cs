/*
 * Wraps a native voice-activity detector in static methods and keeps a ring of the latest input
 * buffers. The static constructor initialises the native library once. Reset must run before
 * Process, because Reset creates the ring. Process records each buffer and returns a smoothed
 * speaking flag, and TakeTemporaryStorage drains the ring oldest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Plugin.Galrinor.Audio
{
	class Vad
	{
		const string libVad = "libVad.so";
		[DllImport(libVad)]
		static extern void vad_init();
		[DllImport(libVad)]
		static extern void vad_deinit();
		[DllImport(libVad)]
		static extern void vad_reset();
		[DllImport(libVad)]
		static extern int vad_set_mode(int mode);
		[DllImport(libVad)]
		static extern int vad_set_sample_rate(int sample_rate);
		[DllImport(libVad)]
		static extern int vad_process(short[] input, int size);


		static bool _curStatus;
		static DateTime _lastSpeakingTime;
		static short[][] _temporaryStorage;
		static int _temporaryStorageRingIdx;
		static int _temporaryStorageSize;

		static Vad()
		{
			_curStatus = false;
			_lastSpeakingTime = DateTime.MinValue;
			_temporaryStorageRingIdx = 0;
			_temporaryStorageSize = 0;
			vad_init();
			Console.WriteLine($"vad_init()");
		}
		/// <summary>
		/// temporaryStorageCount must be at least 1, because Process writes slot 0 of the new ring.
		/// </summary>
		public static void Reset(int temporaryStorageCount)
		{
			vad_reset();
			_curStatus = false;
			_temporaryStorage =new short[temporaryStorageCount][];
			_temporaryStorageRingIdx = 0;
			_temporaryStorageSize = 0;
		}
		public static void SetMode(int mode)
		{
			var ret = vad_set_mode(mode);

			if (ret < 0)
			{
				throw new Exception($"Vad.SetModeで予期しないエラーが発生しました。ret = {ret}, mode = {mode}");
			}
		}
		public static void SetSampleRate(int sampleRate)
		{
			var ret = vad_set_sample_rate(sampleRate);

			if (ret < 0)
			{
				throw new Exception($"Vad.SetSampleRateで予期しないエラーが発生しました。ret = {ret}, sampleRate = {sampleRate}");
			}
		}
		public static short[] TakeTemporaryStorage()
		{
			List<short> result = new List<short>();
			int id = 0;
			// When the ring is full, reading starts at the write index, which is the oldest slot;
			// for example, capacity 3 after buffers A, B, C, D holds [D, B, C] with index 1, so
			// the result is B, C, D.
			if(_temporaryStorageSize == _temporaryStorage.Length)
			{
				id = _temporaryStorageRingIdx;
				if(id >= _temporaryStorage.Length)
				{
					id =0;
				}
			}
			for(int i = 0; i < _temporaryStorageSize; i++)
			{
				result.AddRange(_temporaryStorage[id]);
				id++;
				if(id >= _temporaryStorage.Length)
				{
					id = 0;
				}
			}
			_temporaryStorageRingIdx = 0;
			_temporaryStorageSize = 0;
			return result.ToArray();
		}
		public static bool Process(short[] input, int gainmb = 0)
		{
			if (_temporaryStorageRingIdx >= _temporaryStorage.Length)
			{
				_temporaryStorageRingIdx = 0;
			}
			// The slot keeps a reference to the caller's array, so refilling that array later
			// changes what TakeTemporaryStorage returns.
			_temporaryStorage[_temporaryStorageRingIdx] = input;
			_temporaryStorageRingIdx++;
			if(_temporaryStorageSize < _temporaryStorage.Length)
			{
				_temporaryStorageSize++;
			}
			var ar = input;
			if (gainmb != 0)
			{
				ar = new short[input.Length];
				// Converts hundredths of a decibel to a linear factor: 600 gives 10^0.3, about
				// 2.0. Each sample is clamped to the short range before rounding.
				var gain = Math.Pow(10, gainmb / 100.0 / 20.0);
				{
					double d;
					for (int i = 0; i < input.Length; i++)
					{
						d = (double)input[i] * gain;
						if (d > 32767)
						{
							d = 32767;
						}
						else if(d < -32768)
						{
							d = -32768;
						}
						ar[i] = Convert.ToInt16(d);
					}
				}
			}
			// The detector gets the amplified copy, while the ring keeps the original samples.
			var ret = vad_process(ar, ar.Length);

			if (ret < 0)
			{
				throw new Exception($"Vad.Processで予期しないエラーが発生しました。ret = {ret}");
			}
			else if (ret == 1)
			{
				_lastSpeakingTime = DateTime.Now;
				_curStatus = true;
			}
			else
			{
				if (_curStatus)
				{
					// Silence clears the flag only after more than 600 ms have passed since the
					// last frame judged as speech, so short pauses still report speaking.
					if ((DateTime.Now - _lastSpeakingTime).TotalMilliseconds > 600)
					{
						_curStatus = false;
					}
				}
			}
			return _curStatus;
		}
	}
}
