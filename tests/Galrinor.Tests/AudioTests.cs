using Plugin.Galrinor;
using Plugin.Galrinor.Audio.Codecs;
using Plugin.Galrinor.Audio.Signals;
using Plugin.Galrinor.UserAgents.Legacy.Streaming;

namespace Galrinor.Tests;

// The voice path writes to EventLogger (PMonLog), whose state the logging tests read.
[Collection("EventLogger")]
public class AudioTests
{
	[Fact]
	public void RecordedVoicePacketsPlayBackWithTheirSpeaker()
	{
		var record = new AudioRecordBuffer(new G729c(), 1234, SendVoicePacketFormatVersion.Fmt2);
		record.VoicePacketFormat = SendVoicePacketFormatVersion.Fmt3;
		record.Restart();
		// 1 s of a 430 Hz tone and 350 samples more, read from the microphone 160 samples at a time.
		var tone = Enumerable.Range(0, 8350).Select(i => (short)(12000 * Math.Sin(2 * Math.PI * 430 * i / 8000))).ToArray();
		for (int i = 0; i < tone.Length; i += 160)
			record.Add(DiscreteSignal.From(8000, tone.Skip(i).Take(160).ToArray()));
		record.Stop();
		var packets = new List<byte[]>();
		for (var p = record.Take(); p.Length > 0; p = record.Take())
			packets.Add(p);

		// 10 whole blocks of 100 ms and the shorter last one, each as half-blocks 0 and 1.
		Assert.Equal(22, packets.Count);
		Assert.All(packets.Take(20), p => Assert.Equal(5 + 50, p.Length));
		Assert.All(packets, p => Assert.Equal(new byte[] { 0x03, 0x04, 0xD2 }, p.Take(3)));
		Assert.Equal(new byte[] { 7, 0x00, 7, 0x40 }, new[] { packets[14][3], packets[14][4], packets[15][3], packets[15][4] });

		var play = new AudioPlayBuffer(new G729c());
		var speakers = new List<string>();
		play.SpeakerChanged += (s, e) => speakers.Add(e.No);
		play.Start(100, 600, 600, 600);
		packets.ForEach(play.Add);
		var takes = new List<DiscreteSignal>();
		for (var signal = play.Take(); signal.Length > 0; signal = play.Take())
			takes.Add(signal);

		Assert.Equal(new[] { "1234" }, speakers);
		// Whole blocks, then the end of the utterance: 350 samples make 5 frames.
		Assert.Equal(8400, takes.Sum(t => t.Length));
		Assert.NotEqual(0, takes.Last().Length % play.DefaultTakeSizeInShorts);
		var heard = takes.SelectMany(t => t.Samples).ToArray();
		Assert.InRange(Math.Sqrt(heard.Average(x => x * x)), 0.15, 0.5);
		// The tone comes back: close in level and in shape.
		var heardTone = Enumerable.Range(0, 8000).Sum(i => heard[i] * tone[i] / 32767.0);
		var correlation = heardTone / Math.Sqrt(heard.Take(8000).Sum(x => (double)x * x) * tone.Take(8000).Sum(x => x / 32767.0 * x / 32767.0));
		Assert.True(correlation > 0.8, $"correlation {correlation}");
		Assert.False(play.IsBuffering);
	}
}
