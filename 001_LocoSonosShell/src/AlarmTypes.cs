using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>Pure alarm helpers; clock and zone data are supplied by the caller.</summary>
public static class AlarmTypes
{
	/// <summary>The sleep-timer presets offered, in seconds.</summary>
	public static readonly uint[] SleepPresets = [900, 1800, 2700, 3600, 5400]; // 15 30 45 60 90 min

	/// <summary>The days of the week in display order.</summary>
	public static readonly Weekday[] OrderedDays =
		[Weekday.Mon, Weekday.Tue, Weekday.Wed, Weekday.Thu, Weekday.Fri, Weekday.Sat, Weekday.Sun];

	/// <summary>The countdown to show for a group's sleep timer at the given wall-clock instant: the last reported
	/// value minus the time elapsed since it was sampled, never below zero. The player counts the sleep timer down
	/// between samples, so showing the raw sample goes stale. Null when no timer is running.</summary>
	public static uint? DisplayedSleepRemainingS(this Group g, ulong nowMs)
	{
		// No reported value means no running timer; zero stays a valid countdown.
		if (g.SleepTimerRemainingS is not { } reported) return null;
		// A sample time ahead of the clock counts as no elapsed time, so the unsigned subtraction
		// cannot wrap.
		var elapsedS = nowMs > g.SleepTimerSampledAtMs ? (nowMs - g.SleepTimerSampledAtMs) / 1000 : 0;
		// Clamping to the reported value stops at zero: 120 s reported, 150 s elapsed shows 0.
		return reported - (uint)Math.Min(reported, elapsedS);
	}

	/// <summary>"m:ss" or "h:mm:ss" for a sleep timer's remaining seconds.</summary>
	public static string FormatCountdown(uint seconds)
	{
		// 3725 s gives h=1, m=2, s=5, shown as "1:02:05"; 125 s shows "2:05".
		var h = seconds / 3600;
		var m = seconds / 60 % 60;
		var s = seconds % 60;
		return h > 0 ? $"{h}:{m:00}:{s:00}" : $"{m}:{s:00}";
	}

	public static string ShortName(this Weekday d) => d.ToString();

	/// <summary>How often the alarm rings, for its row: the named patterns, or the chosen days in display order.</summary>
	public static string Label(this Recurrence r) => r switch
	{
		Recurrence.Once => "Once",
		Recurrence.Daily => "Every day",
		Recurrence.Weekdays => "Weekdays",
		Recurrence.Weekends => "Weekends",
		Recurrence.Custom c => string.Join(", ", OrderedDays.Where(c.Days.Contains).Select(ShortName)),
		_ => "",
	};

	/// <summary>A new alarm with the form defaults; <paramref name="roomId"/> is the room it rings in.</summary>
	public static Alarm NewAlarm(string roomId) => new(
		Id: "",
		RoomId: roomId,
		StartTime: "07:00:00",
		Duration: "01:00:00",
		Recurrence: new Recurrence.Daily(),
		Enabled: true,
		ProgramUri: null,
		ProgramTitle: null,
		ProgramMetadata: null,
		PlayMode: new PlayMode(Shuffle: false, Repeat: RepeatMode.Off),
		Volume: 20,
		IncludeLinkedZones: false);

	/// <summary>Minutes since midnight, tolerating both HH:MM and HH:MM:SS.</summary>
	private static int Minutes(string hms)
	{
		// Only the first two parts are read, so seconds are ignored; anything that fails to parse
		// yields -1.
		var parts = hms.Split(':');
		return parts.Length >= 2 && int.TryParse(parts[0], out var h) && int.TryParse(parts[1], out var m) ? h * 60 + m : -1;
	}

	/// <summary>The alarm's start as minutes since midnight.</summary>
	public static int StartMinutes(this Alarm a) => Math.Max(0, Minutes(a.StartTime));

	/// <summary>The alarm's duration in minutes, with a 60-minute default when the field doesn't parse.</summary>
	public static int DurationMinutes(this Alarm a) => Minutes(a.Duration) is var m and >= 0 ? m : 60;

	/// <summary>Buckets alarms by room, ordered by room name; each room's alarms by start time, then id.</summary>
	public static List<(string Room, Alarm[] Alarms)> ByRoom(IEnumerable<Alarm> alarms, Func<string, string> roomName)
		=> alarms.GroupBy(a => roomName(a.RoomId))
			.OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
			.Select(g => (g.Key, g.OrderBy(StartMinutes).ThenBy(a => a.Id, StringComparer.Ordinal).ToArray()))
			.ToList();

	/// <summary>Sonos HH:MM:SS time string for the given minutes since midnight.</summary>
	public static string Hms(int minutes) => $"{minutes / 60:00}:{minutes % 60:00}:00";

	/// <summary>The alarm's clock time for display, in the system's own time format.</summary>
	public static string DisplayTime(this Alarm a)
		=> DateTime.Today.AddMinutes(a.StartMinutes()).ToString("t", System.Globalization.CultureInfo.CurrentCulture);

	/// <summary>Null when the speakers' UTC offset equals the local one; otherwise a note saying how far the speakers'
	/// clock is ahead of or behind <paramref name="device"/>, with the speakers' local time.</summary>
	public static string? ClockNote(SpeakerClock clock, TimeSpan localOffset, string device = "this PC")
	{
		// Positive drift means the speakers are ahead: a +60 offset against local +0 is "1 hour
		// ahead of".
		var drift = clock.UtcOffsetMinutes - (int)localOffset.TotalMinutes;
		if (drift == 0) return null;
		var mag = Math.Abs(drift);
		// Whole hours read as hours, with the plural dropped only at exactly 60; 90 minutes reads
		// "90 minutes".
		var amount = mag % 60 == 0 ? $"{mag / 60} hour{(mag == 60 ? "" : "s")}" : $"{mag} minutes";
		// Keeps the first five characters of the last space-separated token, e.g. "12:34"; shorter
		// text is shown whole.
		var local = clock.LocalTime.Split(' ').LastOrDefault() is { Length: >= 5 } t ? t[..5] : clock.LocalTime;
		return $"Your speakers' clock is {amount} {(drift < 0 ? "behind" : "ahead of")} {device} (speakers: {local}). " +
			"Alarms ring on the speakers' time; set the time zone in the Sonos app.";
	}
}
