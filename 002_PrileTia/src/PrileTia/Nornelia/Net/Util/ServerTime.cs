/*
 * Keeps a clock aligned to the server: SetServerTime stores local UTC minus server time, and Now
 * subtracts that offset, so a local clock 10s ahead gives a Now 10s earlier.
 */
using System;
using UnityEngine;

namespace PrileTia.Nornelia.Net.Util
{
	public class ServerTime : MonoBehaviour
	{
		private TimeSpan TimeDiff
        {
            get;
            set;
        }
        
		public ServerTime()
		{
            TimeDiff = new TimeSpan();
		}

		public void SetServerTime(DateTime date)
		{
            TimeDiff = System.DateTime.UtcNow.Subtract(date);
		}

		public DateTime Now 
		{
			// Subtracts the stored difference from local UTC.
			get { return System.DateTime.UtcNow.Subtract(TimeDiff); }
		}
	}

}
