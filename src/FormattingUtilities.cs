/*
 * Turns numbers and durations into display text: full numbers with group separators, amounts
 * shortened with a thousand-step suffix, signed percents, and clock-style or friendly times.
 * Suffix names, and the text shown for amounts past the last suffix, come from DataManager's
 * currency format settings and are cached in static fields on first use. GetFormattedNumber
 * divides by 1000 until the value is 999 or less and picks the suffix by how many divisions that
 * took.
 */
using System;
using ElriNix;
using UnityEngine;
public static class FormattingUtilities
{
	/// <summary>
	/// Suffix tables filled lazily by GetSymbol; index k is the suffix for 1000^k, and
	/// GetFormattedNumber only asks for k of 1 or more.
	/// </summary>
	private static string[] _symbols = null;
	private static string[] _longSymbols;
	/// <summary>
	/// Shown in place of the number when limitAmount is set and the amount needs more steps than
	/// the suffix table has; cached on first need.
	/// </summary>
	private static string _amountLimitedText;
	public static string GetFullNumberWithComma(double amount, bool includeDecimals = false)
	{
		string text = string.Empty;
		if (double.IsInfinity(amount))
		{
			text = "INF";
		}
		else
		{
			// "N" uses the current culture's group separator and its default decimal count; "N0"
			// rounds to a whole number, e.g. 1234567.8 gives 1,234,568 under an English culture.
			text = (includeDecimals ? amount.ToString("N") : amount.ToString("N0"));
		}
		return text;
	}
	public static string GetFormattedNumber(double amount, bool isUserValue = false, bool includeSymbol = true, bool longForm = false, bool limitAmount = false, bool limitDigits = false, int maxDigits = 12)
	{
		string text = string.Empty;
		string suffix = string.Empty;
		if (double.IsInfinity(amount))
		{
			text = "INF";
		}
		else
		{
			// User values round down and others round up, so 999.5 shows as 999 for a user value
			// but becomes 1000 otherwise and takes the suffix path.
			amount = isUserValue ? Math.Floor(amount) : Math.Ceiling(amount);
			if (amount < 1000.0)
			{
				text = amount.ToString("F0");
			}
			else
			{
				int suffixIndex = 0;
				// Example: 1,234,567 divides twice to 1.234567, suffixIndex 2, and prints as 1.23
				// followed by the suffix at index 2.
				while (amount > 999.0)
				{
					amount /= 1000.0;
					suffixIndex++;
				}
				suffix = FormattingUtilities.GetSymbol(suffixIndex, longForm, false);
				// A null suffix means the table ran out. With limitAmount the number is replaced
				// by the configured text plus the last suffix; without it, the large remaining
				// value prints with no suffix.
				if (limitAmount && suffix == null)
				{
					if (FormattingUtilities._amountLimitedText == null)
					{
						FormattingUtilities._amountLimitedText = Singleton<DataManager>.Instance.currencyFormatSettings.amountLimitedText;
					}
					text = FormattingUtilities._amountLimitedText;
					suffix = FormattingUtilities.GetLastSymbol(longForm, true);
				}
				else
				{
					if (limitDigits)
					{
						text = FormattingUtilities.GetLimitedDecimals(amount, maxDigits);
					}
					else
					{
						text = amount.ToString("F2");
					}
				}
			}
		}
		// suffix stays empty below 1000, so small amounts never get a suffix.
		return includeSymbol ? (text + suffix) : text;
	}
	/// <summary>
	/// Below 10, the value keeps two decimals and non-negative values get a plus sign. From 10
	/// upward, and at -10 or below, "####" rounds to a whole number, e.g. 12.6 gives +13%.
	/// </summary>
	public static string GetFormattedPercents(double amount)
	{
		if (double.IsInfinity(amount))
		{
			return "+INF %";
		}
		if (amount < 10.0)
		{
			if (amount >= 0.0)
			{
				return "+" + amount.ToString("F2") + "%";
			}
			if (amount > -10.0)
			{
				return amount.ToString("F2") + "%";
			}
			return string.Format("{0:####}%", amount);
		}
		else
		{
			return string.Format("+{0:####}%", amount);
		}
	}
	public static string GetFormattedDigitalTime(TimeSpan timeSpan, bool showMillisec = false)
	{
		// The day form is d.hh:mm:ss, e.g. 1 day 2 h 3 m 4 s gives 01.02:03:04. Under a day, hours
		// come from TotalHours, e.g. 90 minutes gives 01:30:00.
		bool hasDays = (int)timeSpan.TotalDays != 0;
		if (hasDays)
		{
			if (showMillisec)
			{
				return string.Format("{0:00}.{1:00}:{2:00}:{3:00}.{4:000}", new object[]
				{
					(int)timeSpan.TotalDays,
					timeSpan.Hours,
					timeSpan.Minutes,
					timeSpan.Seconds,
					timeSpan.Milliseconds
				});
			}
			return string.Format("{0:00}.{1:00}:{2:00}:{3:00}", new object[]
			{
				(int)timeSpan.TotalDays,
				timeSpan.Hours,
				timeSpan.Minutes,
				timeSpan.Seconds
			});
		}
		else
		{
			if (showMillisec)
			{
				return string.Format("{0:00}:{1:00}:{2:00}.{3:000}", new object[]
				{
					(int)timeSpan.TotalHours,
					timeSpan.Minutes,
					timeSpan.Seconds,
					timeSpan.Milliseconds
				});
			}
			return string.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
		}
	}
	public static string GetFormattedDigitalTime(float seconds)
	{
		return FormattingUtilities.GetFormattedDigitalTime(TimeSpan.FromSeconds(seconds), false);
	}
	public static string GetFormattedFriendlyTime(TimeSpan timeSpan, bool showSeconds = true, bool showDaysIfAvailable = false)
	{
		// Without showDays, hours come from TotalHours, so a 2-day span prints as 48h.
		bool showDays = showDaysIfAvailable && (int)timeSpan.TotalDays != 0;
		bool hasHours = (int)timeSpan.TotalHours != 0;
		bool hasMinutes = timeSpan.Minutes != 0;
		// Seconds round up with their millisecond part, so 4.2 s shows as 5s; 59.5 s gives 60 and
		// is not carried into minutes.
		int roundedSeconds = Mathf.CeilToInt((float)timeSpan.Seconds + (float)timeSpan.Milliseconds * 0.001f);
		if (showDays)
		{
			if (showSeconds)
			{
				return string.Format("{0:#0}d {1:#0}h {2:#0}m {3:#0}s", new object[]
				{
					(int)timeSpan.TotalDays,
					timeSpan.Hours,
					timeSpan.Minutes,
					roundedSeconds
				});
			}
			return string.Format("{0:#0}d {1:#0}h {2:#0}m", (int)timeSpan.TotalDays, timeSpan.Hours, timeSpan.Minutes);
		}
		else
		{
			if (hasHours)
			{
				if (showSeconds)
				{
					return string.Format("{0:#0}h {1:#0}m {2:#0}s", (int)timeSpan.TotalHours, timeSpan.Minutes, roundedSeconds);
				}
				return string.Format("{0:#0}h {1:#0}m", (int)timeSpan.TotalHours, timeSpan.Minutes);
			}
			else
			{
				if (hasMinutes)
				{
					if (showSeconds)
					{
						return string.Format("{0:#0}m {1:#0}s", timeSpan.Minutes, roundedSeconds);
					}
					return string.Format("{0:#0}m", timeSpan.Minutes);
				}
				else
				{
					if (showSeconds)
					{
						return string.Format("{0:#0}s", roundedSeconds);
					}
					// A span under one minute with showSeconds off gives an empty string.
					return string.Empty;
				}
			}
		}
	}
	public static string GetFormattedFriendlyTime(float seconds)
	{
		return FormattingUtilities.GetFormattedFriendlyTime(TimeSpan.FromSeconds(seconds), true, false);
	}
	public static string FormatTime(float pSeconds)
	{
		return FormattingUtilities.FormatTime(TimeSpan.FromSeconds(pSeconds));
	}
	public static string FormatTime(TimeSpan totalTime)
	{
		// Any positive minute total is also true when hours are positive, so the first branch
		// needs only hours; "#0" keeps a zero, e.g. 1 h 0 m prints "1h0m".
		bool hasHours = (int)totalTime.TotalHours > 0;
		bool hasMinutes = (int)totalTime.TotalMinutes > 0;
		if (hasHours && hasMinutes)
		{
			return string.Format("{0:#0}h{1:#0}m", (int)totalTime.TotalHours, totalTime.Minutes);
		}
		if (hasMinutes)
		{
			// Reached only for spans under an hour; seconds round up, e.g. 90.3 s gives 1m31s.
			return string.Format("{0:#0}m{1:#0}s", totalTime.Minutes, Mathf.CeilToInt((float)totalTime.Seconds + (float)totalTime.Milliseconds * 0.001f));
		}
		return string.Format("{0:#0}s", Mathf.CeilToInt((float)totalTime.Seconds + (float)totalTime.Milliseconds * 0.001f));
	}
	/// <summary>
	/// Counts the characters before the decimal point in the default ToString and spends what is
	/// left of maxDigits on decimals, e.g. 12.3456 with 6 uses F4. A minus sign counts as a digit,
	/// and text with no point counts its full length.
	/// </summary>
	public static string GetLimitedDecimals(double amount, int maxDigits)
	{
		string text = amount.ToString();
		int pointIndex = text.IndexOf(".");
		int integerDigits = text.Length;
		if (pointIndex >= 0)
		{
			integerDigits = text.Substring(0, pointIndex).Length;
		}
		return amount.ToString("F" + Math.Max(0, maxDigits - integerDigits));
	}
	/// <summary>
	/// Always yields the last entry of the chosen table; the tables must already be cached by an
	/// earlier GetSymbol call, as GetFormattedNumber ensures.
	/// </summary>
	public static string GetLastSymbol(bool longForm, bool useLastSymbolIfOver)
	{
		if (longForm)
		{
			return FormattingUtilities.GetSymbol(FormattingUtilities._longSymbols.Length - 1, longForm, useLastSymbolIfOver);
		}
		return FormattingUtilities.GetSymbol(FormattingUtilities._symbols.Length - 1, longForm, useLastSymbolIfOver);
	}
	/// <summary>
	/// Uses the same thousand-step count as GetFormattedNumber, e.g. 2,500,000 gives index 2, and
	/// 999 or less gives index 0.
	/// </summary>
	public static string GetSymbol(double amount, bool longForm, bool useLastSymbolIfOver)
	{
		int suffixIndex = 0;
		while (amount > 999.0)
		{
			amount /= 1000.0;
			suffixIndex++;
		}
		return FormattingUtilities.GetSymbol(suffixIndex, longForm, useLastSymbolIfOver);
	}
	public static string GetSymbol(int index, bool longForm, bool useLastSymbolIfOver)
	{
		if (FormattingUtilities._symbols == null)
		{
			FormattingUtilities._symbols = Singleton<DataManager>.Instance.currencyFormatSettings.currencyAmountShortNames;
		}
		if (FormattingUtilities._longSymbols == null)
		{
			FormattingUtilities._longSymbols = Singleton<DataManager>.Instance.currencyFormatSettings.currencyAmountLongNames;
		}
		// With useLastSymbolIfOver, an index past the end clamps to the last suffix; without it,
		// the caller gets null and must handle it.
		if (useLastSymbolIfOver)
		{
			if (longForm)
			{
				return FormattingUtilities._longSymbols[Mathf.Min(index, FormattingUtilities._longSymbols.Length - 1)];
			}
			return FormattingUtilities._symbols[Mathf.Min(index, FormattingUtilities._symbols.Length - 1)];
		}
		else
		{
			if (longForm)
			{
				if (index > FormattingUtilities._longSymbols.Length - 1)
				{
					return null;
				}
				return FormattingUtilities._longSymbols[index];
			}
			else
			{
				if (index > FormattingUtilities._symbols.Length - 1)
				{
					return null;
				}
				return FormattingUtilities._symbols[index];
			}
		}
	}
}
