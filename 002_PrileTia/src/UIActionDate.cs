/*
 * Holds a working date _now, seeded at init from CurrentYear, CurrentMonth and CurrentDay or from
 * a DATASET datetime, and steps it by day, month or year on request. _ori_now keeps the starting
 * date, so backward steps can be capped by NoLaterDate and MaxLaterDayDiff and forward steps by
 * NoFutureDate and MaxFutureDayDiff. The getters pass their results to _onDeferredCallback. The
 * step methods and IsSystemNow set OutputParameter and fire their own delegate lists. The static
 * helpers read the system clock directly and never touch _now.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionDate : UICommands
{
	[HideInInspector]
	public List<UIEventDelegate>	CompareDoneDelegateList	= new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate>	DateChangeDelegateList	= new List<UIEventDelegate>();
	
	public bool						NoFutureDate;
	public int						MaxFutureDayDiff;
	public bool						NoLaterDate;
	public int						MaxLaterDayDiff;
	
	public string					DateTimeKey				= "datetime";
	public string					OutKey					= "result";
	public int						CurrentDay				= 1;
	public int						CurrentMonth			= 1;
	public int						CurrentYear				= 2015;
	
	private System.DateTime			_now;
	private System.DateTime			_ori_now;
	
	// Static Functions
	public static System.DateTime GetCurrentDateTime()
	{
		return System.DateTime.Now;
	}
	/// <summary>
	/// A negative offset goes back in time, and the result keeps the current time of day.
	/// </summary>
	public static System.DateTime OffsetDays(int offset)
	{
		return System.DateTime.Now.AddDays(offset);	
	}
	public static System.DateTime OffsetMonths(int offset)
	{
		return System.DateTime.Now.AddMonths(offset);	
	}
	public static int GetCurrentYear()
	{
		return System.DateTime.Now.Year;	
	}
	public static string GetCurrentYearAsString()
	{
		return GetCurrentYear().ToString();	
	}
	public static int GetCurrentMonth()
	{
		return System.DateTime.Now.Month;	
	}
	public static string GetCurrentMonthAsString()
	{
		return GetCurrentMonth().ToString();	
	}
	public static int GetCurrentDay()
	{
		return System.DateTime.Now.Day;	
	}
	public static string GetCurrentDayAsString()
	{
		return GetCurrentDay().ToString();	
	}
	public static int GetDayWithOffset(int offset)
	{
		return OffsetDays(offset).Day;	
	}
	public static string GetDayWithOffsetAsString(int offset)
	{
		return OffsetDays(offset).Day.ToString();	
	}
	public static int GetMonthWithOffset(int offset)
	{
		return OffsetMonths(offset).Month;	
	}
	public static string GetMonthWithOffsetAsString(int offset)
	{
		return OffsetMonths(offset).Month.ToString();	
	}
	/// <summary>
	/// The year comes from a month offset, so an offset of 1 in December returns next year.
	/// </summary>
	public static int GetYearWithMonthOffset(int offset)
	{
		return OffsetMonths(offset).Year;	
	}
	public static string GetYearWithMonthOffsetAsString(int offset)
	{
		return OffsetMonths(offset).Year.ToString();	
	}
	
	////////////////////////////////////////////////////////////////////////////////
	// Action Functions
	////////////////////////////////////////////////////////////////////////////////
	protected override bool	_onInit (object parm)
	{
		// The DateTime constructor throws if the inspector fields form an invalid date, such as
		// month 0 or day 31 in a 30-day month.
		_ori_now = _now = new System.DateTime(CurrentYear, CurrentMonth, CurrentDay);
		
		if(parm != null && parm is DATASET)
		{
			DATASET param = (DATASET) parm;
			
			if(param.ContainsKey(DateTimeKey))
			{
				bool success = false;
				// Only a successful conversion replaces both dates; otherwise the inspector date
				// stays as the origin.
				System.DateTime dt = Helper.ConvertDatasetToDateTime(DateTimeKey, param, out success);
				
				if(success)
				{				
					Debug.Log(dt.ToLongTimeString());
					_ori_now = _now = dt;
				}
			}
		}
		
		return true;
	}
	
	public void GetNow()
	{
		DATASET ret = new DATASET();
		ret.Add("year", _now.Year);
		ret.Add("month", _now.Month);
		ret.Add("day", _now.Day);
		ret.Add("hour", _now.Hour);
		ret.Add("minute", _now.Minute);
		ret.Add("second", _now.Second);
		ret.Add("milisecond", _now.Millisecond);
		ret.Add("shorttimestring", _now.ToShortTimeString());
		// The full DateTime also goes under DateTimeKey, the same key _onInit reads.
		ret.Add(DateTimeKey, _now);
	
		_onDeferredCallback(ret);
	}
	
	public void IsSystemNow()
	{
		DATASET ret = new DATASET();
		// TimeSpan.Days truncates toward zero, so any gap under 24 hours in either direction
		// counts as today; e.g. _now at 20:00 yesterday with the clock at 10:00 today is 14 hours
		// apart, Days 0, result true.
		System.TimeSpan diff = GetCurrentDateTime() - _now;
		bool valid = diff.Days == 0;
		ret.Add(OutKey, valid);
		
		OutputParameter = ret;
		UIEventDelegate.Execute(CompareDoneDelegateList);
	}
	
	public void GetDay()
	{
		DATASET ret = new DATASET();
		ret.Add(OutKey, _now.Day);
		
		_onDeferredCallback(ret);
	}
	
	public void GetMonth()
	{
		DATASET ret = new DATASET();
		ret.Add(OutKey, _now.Month);
		
		_onDeferredCallback(ret);
	}
	
	public void GetYear()
	{
		DATASET ret = new DATASET();
		ret.Add(OutKey, _now.Year);
		
		_onDeferredCallback(ret);
	}
	
	public void GetPreviousDay()
	{
		DATASET ret = new DATASET();
		ret.Add(OutKey, _getDayByOffset(true));
		
		OutputParameter = ret;
		UIEventDelegate.Execute(DateChangeDelegateList);
	}
	public void GetNextDay()
	{
		DATASET ret = new DATASET();
		ret.Add(OutKey, _getDayByOffset(false));
		
		OutputParameter = ret;
		UIEventDelegate.Execute(DateChangeDelegateList);
	}
	public void GetPreviousMonth()
	{
		DATASET ret = new DATASET();
		ret.Add(OutKey, _getMonthByOffset(true));
		
		OutputParameter = ret;
		UIEventDelegate.Execute(DateChangeDelegateList);
	}
	public void GetNextMonth()
	{
		DATASET ret = new DATASET();
		ret.Add(OutKey, _getMonthByOffset(false));
		
		OutputParameter = ret;
		UIEventDelegate.Execute(DateChangeDelegateList);
	}
	public void GetPreviousYear()
	{
		DATASET ret = new DATASET();
		ret.Add(OutKey, _getYearByOffset(true));
		
		OutputParameter = ret;
		UIEventDelegate.Execute(DateChangeDelegateList);
	}
	public void GetNextYear()
	{
		DATASET ret = new DATASET();
		ret.Add(OutKey, _getYearByOffset(false));
		
		OutputParameter = ret;
		UIEventDelegate.Execute(DateChangeDelegateList);
	}
	
	/// <summary>
	/// Moves _now one day only if the new date stays within the allowed span from _ori_now, and
	/// returns the resulting day either way; e.g. with NoFutureDate, MaxFutureDayDiff 2 and origin
	/// the 10th, repeated next steps return 11, 12, then 12 again.
	/// </summary>
	private int _getDayByOffset(bool prev)
	{
		if(prev)
		{
			System.DateTime prevDt = _now.AddDays(-1);
			
			System.TimeSpan diff = _ori_now - prevDt;
			// The limit applies only when NoLaterDate is set, and the gap is measured from the
			// origin, not from the previous step.
			if(!NoLaterDate || diff.Days <= MaxLaterDayDiff)
				_now = prevDt;
		}
		else
		{
			System.DateTime nextDt = _now.AddDays(1);
			
			System.TimeSpan diff = nextDt - _ori_now;
			if(!NoFutureDate || diff.Days <= MaxFutureDayDiff)
				_now = nextDt;
		}
		
		return _now.Day;	
	}
	/// <summary>
	/// Month steps use the same day-count limits, so with MaxFutureDayDiff 30 and origin January
	/// 15, the step to February 15 (31 days ahead) is refused.
	/// </summary>
	private int _getMonthByOffset(bool prev)
	{
		if(prev)
		{
			System.DateTime prevDt = _now.AddMonths(-1);
			
			System.TimeSpan diff = _ori_now - prevDt;
			if(!NoLaterDate || diff.Days <= MaxLaterDayDiff)
				_now = prevDt;
		}
		else
		{
			System.DateTime nextDt = _now.AddMonths(1);
			
			System.TimeSpan diff = nextDt - _ori_now;
			if(!NoFutureDate || diff.Days <= MaxFutureDayDiff)
				_now = nextDt;
		}
		
		return _now.Month;	
	}
	/// <summary>
	/// Year steps are measured in days too, so a single year step needs a limit of at least 365, or
	/// 366 across a leap day.
	/// </summary>
	private int _getYearByOffset(bool prev)
	{
		if(prev)
		{
			System.DateTime prevDt = _now.AddYears(-1);
			
			System.TimeSpan diff = _ori_now - prevDt;
			if(!NoLaterDate || diff.Days <= MaxLaterDayDiff)
				_now = prevDt;
		}
		else
		{
			System.DateTime nextDt = _now.AddYears(1);
			
			System.TimeSpan diff = nextDt - _ori_now;
			if(!NoFutureDate || diff.Days <= MaxFutureDayDiff)
				_now = nextDt;
		}
		
		return _now.Year;	
	}
}
