/*
 * Runs countdown timers and answers server-time questions for the UI node system, putting each
 * result in OutputParameter and then firing a list of delegates set in the inspector. StartTimer
 * builds a Timer from TimerLength and Repeat, where TimerLength may come from the init dataset
 * under TimerKey. On each tick, _onTimerUpdate writes the time left into one shared dataset,
 * either as whole seconds or as a zero-padded day/hour/minute/second string, then fires the update
 * delegates and, once per start, the warning delegates. A separator may be a language id: _onAwake
 * keeps the inspector values so they can be looked up again on init and after each language
 * change. The server-time methods read a DateTime from a dataset to convert it, test it or measure
 * the time left to it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIActionTimer : UIAction
{
	//_onInput input parm 
	//dataset
	public string TimerKey = "timerlength";
	//used by _onInput.
	private int _lastKnownLanguageIndex = ConfigManager.GAME_LANGUAGE;
	//--------------

	//_onInit input param/output param. output may not be the same as input but IS used in another component’s input. type: dataset
	public float TimerLength;
	/// <summary>
	/// When false, a finished timer is destroyed and removed from _timerList in _onTimerComplete;
	/// when true, it stays until StopTimer.
	/// </summary>
	public bool Repeat;
	/// <summary>
	/// When true, each tick outputs a formatted string instead of an int of whole seconds.
	/// </summary>
	public bool ConvertToHrMinSecs = false;
	/// <summary>
	/// Threshold in seconds. The warning delegates fire on the first update tick whose time left is
	/// at or below it.
	/// </summary>
	public float TimerWarning;
	public string TimerValueKey = "timervalue";
	//string separators
	public string DaySeparator = ":";
	public string HourSeparator = ":";
	public string MinuteSeparator = ":";
	public string SecondSeparator = string.Empty;
	//used by _onInit.
	private string _originalDaySeparator;
	private string _originalHourSeparator;
	private string _originalMinuteSeparator;
	private string _originalSecondSeparator;
	/// <summary>
	/// Reset by StartTimer, so the warning fires at most once per start.
	/// </summary>
	private bool _doneTimerWarning;
	/// <summary>
	/// One instance is reused on every tick and handed out as OutputParameter, so listeners holding
	/// it see it change.
	/// </summary>
	private DATASET _outputData;
	//---------------

	//other ouput param
	public string DateTimeKey = "datetime";
	public string TimeRemainingKey = "timeremaining";
	//------------------

	//ouput event delegate
	[HideInInspector]
	public List<UIEventDelegate> TimerWarningDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> TimerUpdateDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> TimerDoneDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> ServerTimeDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> ToLocalTimeDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> ServerTimeRemainingDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> IsDateTimePassedDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> NotDateTimePassedDelegateList = new List<UIEventDelegate>();

	/// <summary>
	/// Holds every started timer so StopTimer can destroy them all; calling StartTimer twice runs
	/// two timers side by side.
	/// </summary>
	private List<Timer> _timerList = new List<Timer>();
	
	/// <summary>
	/// Must run before _onInit, because _initSeparatorValues resolves from these copies.
	/// </summary>
	protected override void _onAwake ()
	{
		_originalDaySeparator = DaySeparator;
		_originalHourSeparator = HourSeparator;
		_originalMinuteSeparator = MinuteSeparator;
		_originalSecondSeparator = SecondSeparator;
	}

	/// <summary>
	/// The dataset is optional. A value such as "30" becomes 30f, but a non-numeric string makes
	/// Convert.ToSingle throw a FormatException.
	/// </summary>
	protected override bool _onInit (object parm)
	{
		if(parm != null && parm is DATASET)
		{
			DATASET data = (DATASET)parm;
			if(data.ContainsKey(TimerKey))
			{
				TimerLength = Convert.ToSingle(data[TimerKey]);
			}
		}

		// Resolves the separators again on every init, using the current language.
		_initSeparatorValues();

		return true;
	}

	protected override void _onDestroy ()
	{
		// Destroys every timer this component started before the base teardown runs.
		StopTimer();

		base._onDestroy();
	}

	public void StartTimer()
	{
		// A fresh dataset is made per start and seeded with the full length, so anyone reading it
		// before the first tick sees the starting value.
		_doneTimerWarning = false;
		_outputData = new DATASET();
		_outputData.Add(TimerValueKey, TimerLength);
		// With no update or warning listeners the timer gets no update callback, so no formatting
		// work is done per tick.
		Action<float> updateDelegate = _onTimerUpdate;
		if(TimerUpdateDelegateList.Count <= 0 && TimerWarningDelegateList.Count <= 0)
			updateDelegate = null;
		Timer timer = new Timer(TimerLength, Repeat, 0.0f, true, _onTimerComplete, updateDelegate);
		_timerList.Add(timer);
		timer.Start();
	}

	public void StopTimer()
	{
		for(int i=0; i<_timerList.Count; ++i)
		{
			_timerList[i].Destroy();
		}

		_timerList.Clear();
	}

	/// <summary>
	/// Splits the server time into separate fields and also stores the DateTime itself under
	/// DateTimeKey. That dataset can then be passed to ConvertToLocalTime, ServerTimeRemaining or
	/// IsDateTimePassed.
	/// </summary>
	public void GetServerTime()
	{
		DateTime serverTime = GameClientMgr.GetServerTime();
		DATASET outputData = new DATASET();
		outputData.Add("year", serverTime.Year);
		outputData.Add("month", serverTime.Month);
		outputData.Add("day", serverTime.Day);
		outputData.Add("hour", serverTime.Hour);
		outputData.Add("minute", serverTime.Minute);
		outputData.Add("second", serverTime.Second);
		outputData.Add("milisecond", serverTime.Millisecond);
		outputData.Add("shorttimestring", serverTime.ToShortTimeString());
		outputData.Add(DateTimeKey, serverTime);

		OutputParameter = outputData;
		UIEventDelegate.Execute(ServerTimeDelegateList);
	}

	/// <summary>
	/// Shifts a server DateTime by Helper.ServerTimeDifference. If the key is missing or null, the
	/// output is an empty dataset, but the delegates still fire.
	/// </summary>
	public void ConvertToLocalTime(object parm)
	{
		DATASET outputData = new DATASET();

		if(parm != null && parm is DATASET)
		{
			DATASET data = (DATASET)parm;
			if(data.ContainsKey(DateTimeKey) && data[DateTimeKey] != null)
			{				
				// The value must be a DateTime; the unboxing cast throws InvalidCastException for
				// any other type.
				DateTime serverTime = (DateTime)data[DateTimeKey];
				DateTime localTime = serverTime.Add(Helper.ServerTimeDifference);
				outputData.Add("year", localTime.Year);
				outputData.Add("month", localTime.Month);
				outputData.Add("day", localTime.Day);
				outputData.Add("hour", localTime.Hour);
				outputData.Add("minute", localTime.Minute);
				outputData.Add("second", localTime.Second);
				outputData.Add("milisecond", localTime.Millisecond);
				outputData.Add("shorttimestring", localTime.ToShortTimeString());
				outputData.Add(DateTimeKey, localTime);
			}
		}

		OutputParameter = outputData;
		UIEventDelegate.Execute(ToLocalTimeDelegateList);
	}

	/// <summary>
	/// Returns false when there is no usable DateTime; otherwise the answer comes from
	/// Helper.ServerTimeExpired.
	/// </summary>
	public bool ServerTimeExpired(object parm)
	{
		if(parm != null && parm is DATASET)
		{
			DATASET data = (DATASET)parm;
			if(data.ContainsKey(DateTimeKey) && data[DateTimeKey] != null)
			{				
				DateTime inputTime = (DateTime)data[DateTimeKey];
				return Helper.ServerTimeExpired(inputTime);
			}
		}

		return false;
	}

	/// <summary>
	/// Outputs whole seconds under TimeRemainingKey, negative once the time has passed. An input
	/// without a DateTime still fires the delegates, with an empty dataset.
	/// </summary>
	public void ServerTimeRemaining(object parm)
	{
		DATASET outputData = new DATASET();

		if(parm != null && parm is DATASET)
		{
			DATASET data = (DATASET)parm;
			if(data.ContainsKey(DateTimeKey) && data[DateTimeKey] != null)
			{
				int timeRemaining = _getSecondsRemaining((DateTime)data[DateTimeKey]);				
				outputData.Add(TimeRemainingKey, timeRemaining);
			}
		}
		
		OutputParameter = outputData;
		UIEventDelegate.Execute(ServerTimeRemainingDelegateList);
	}

	/// <summary>
	/// Passes the input through unchanged as output and only picks which delegate list fires. A
	/// missing or null DateTime counts as not passed.
	/// </summary>
	public void IsDateTimePassed(object parm)
	{
		bool dateTimePassed = false;

		if(parm != null && parm is DATASET)
		{			
			DATASET data = (DATASET)parm;
			if(data.ContainsKey(DateTimeKey) && data[DateTimeKey] != null)
			{
				int sc = _getSecondsRemaining((DateTime)data[DateTimeKey]);
				// Because the seconds are rounded up, a target 0.5 s in the past gives 0 and
				// counts as not passed, while 1.2 s in the past gives -1 and counts as passed.
				dateTimePassed = (sc < 0);
			}
		}

		OutputParameter = parm;

		if(dateTimePassed)
			UIEventDelegate.Execute(IsDateTimePassedDelegateList);
		else
			UIEventDelegate.Execute(NotDateTimePassedDelegateList);
	}

	/// <summary>
	/// Worked example: 93784.7 floors to 93784, which is 1 day (86400), 2 hours (7200), 3 minutes
	/// (180) and 4 seconds, giving "01:02:03:04" with the default separators. With zero days that
	/// part is left out, so 65 gives "00:01:05".
	/// </summary>
	private void _onTimerUpdate(float timeLeft)
	{
		if(!ConvertToHrMinSecs)
		{
			// Stores an int, replacing the float seeded by StartTimer.
			_outputData[TimerValueKey] = Mathf.FloorToInt(timeLeft);
		}
		else
		{
			int totalSecs = Mathf.FloorToInt(timeLeft);
			int days = totalSecs / (24 * 3600); // 1 Day = 24 hour
			totalSecs = totalSecs - (days * 24 * 3600);
			int hours = totalSecs / 3600; // 1 hour = 3600 seconds
			totalSecs = totalSecs - (hours * 3600);
			int mins = totalSecs / 60; // 1 min = 60 seconds
			totalSecs = totalSecs - (mins * 60);
			int secs = totalSecs; // 1 sec = 1 second

			string timeValue = string.Empty;

			if(days > 0)
			{
				timeValue = ((days < 10 ? "0" : string.Empty) + days + DaySeparator);
			}

			timeValue = timeValue + (hours < 10 ? "0" : string.Empty) + hours + HourSeparator +
						(mins < 10 ? "0" : string.Empty) + mins + MinuteSeparator +
						(secs < 10 ? "0" : string.Empty) + secs + SecondSeparator;
			_outputData[TimerValueKey] = timeValue;
		}

		OutputParameter = _outputData;
		UIEventDelegate.Execute(TimerUpdateDelegateList);

		// Checked only inside update ticks, after the update delegates have run.
		if(!_doneTimerWarning && timeLeft <= TimerWarning)
		{
			_doneTimerWarning = true;
			UIEventDelegate.Execute(TimerWarningDelegateList);
		}
	}

	/// <summary>
	/// A repeating timer stays in _timerList. The done delegates fire on every completion in both
	/// cases.
	/// </summary>
	private void _onTimerComplete(Timer timer)
	{
		if(!Repeat)
		{
			timer.Destroy();
			_timerList.Remove(timer);
		}

		UIEventDelegate.Execute(TimerDoneDelegateList);
	}
		
	/// <summary>
	/// The subscription only lives while enabled, so a change made while disabled is applied here
	/// instead.
	/// </summary>
	protected override void _onEnable ()
	{
		if(_lastKnownLanguageIndex != ConfigManager.GAME_LANGUAGE)
		{
			_onLanguageChange();
		}

		ConfigManager.LanguageChange += _onLanguageChange;
	}
	
	protected override void _onDisable ()
	{
		ConfigManager.LanguageChange -= _onLanguageChange;
	}
	
	protected void _onLanguageChange()
	{
		_lastKnownLanguageIndex = ConfigManager.GAME_LANGUAGE;

		_initSeparatorValues();
	}

	private void _initSeparatorValues()
	{
		DaySeparator = _getSeparatorValue(_originalDaySeparator);
		HourSeparator = _getSeparatorValue(_originalHourSeparator);
		MinuteSeparator = _getSeparatorValue(_originalMinuteSeparator);
		SecondSeparator = _getSeparatorValue(_originalSecondSeparator);
	}

	/// <summary>
	/// A numeric string is treated as a language id, so "12" becomes LanguageManager.GetString(12).
	/// Text such as ":" or an empty string fails to parse and is returned as it is.
	/// </summary>
	private string _getSeparatorValue(string separator)
	{
		int id = -1;
		if(int.TryParse(separator, out id))
		{
			return LanguageManager.GetString(id);
		}

		return separator;
	}

	/// <summary>
	/// Both times are converted to UTC before subtracting, so they are compared in one frame.
	/// Math.Ceiling rounds up, so 2.1 s left gives 3.
	/// </summary>
	private int _getSecondsRemaining(DateTime inputTime)
	{
		double timeDiff;
		int seconds;

		DateTime inputUniversalTime = inputTime.ToUniversalTime();		

		timeDiff = inputUniversalTime.Subtract(GameClientMgr.GetServerTime().ToUniversalTime()).TotalSeconds;

		seconds = (int)Math.Ceiling(timeDiff);

		return seconds;
	}
}
