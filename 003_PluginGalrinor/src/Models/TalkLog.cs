/*
 * Record of one talk: its time, a HacchakuKbn value, success flag, mode, number, response flags,
 * duration, session, transcript lines, audio file and caller.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Galrinor.Models;

public class TalkLog
{
	public string Id { get; set; }

	public DateTimeOffset TimePoint { get; set; }

	public HacchakuKbns HacchakuKbn { get; set; }

	public bool IsSuccess { get; set; }

	public TsuuwaModes Mode { get; set; }

	public string No { get; set; }

	/// <summary>
	/// Both start true and stay true unless set.
	/// </summary>
	public bool Responded { get; set; } = true;

	public bool RespondedAll { get; set; } = true;

	public int Duration { get; set; }

	public string SessionId { get; set; } = string.Empty;

	/// <summary>
	/// Starts as an empty list, so lines can be added without a null check unless the list is
	/// replaced.
	/// </summary>
	public List<SpeechText> SpeechTexts { get; set; } = new List<SpeechText>();

	public string AudioFile { get; set; }

	public string FromNo { get; set; }

	public bool IsCompulsion { get; set; }

	public bool Confirmed { get; set; }
}
public class SpeechText
{
	public string Speaker { get; set; }

	public string Text { get; set; }

	/// <summary>
	/// The only constructor needs both parts, so there is no parameterless one.
	/// </summary>
	public SpeechText(string speaker, string text)
	{
		Speaker = speaker;
		Text = text;
	}
}
