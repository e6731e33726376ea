/*
 * Holds a calendar timeline's colour, sign-in state and calendar id as named entries in the base
 * Timeline's Properties bag. Each property reads its value through GetPropertyValueOrDefault and
 * writes it back under a key that is the same as the property's name.
 */
using System.Collections.Concurrent;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarTimeline : Timeline
	{
		public int Color
		{
			get { return GetPropertyValueOrDefault<int>("Color"); }
			set { Properties["Color"] = value; }
		}

		public string AccessToken
		{
			get { return GetPropertyValueOrDefault<string>("AccessToken"); }
			set { Properties["AccessToken"] = value; }
		}

		/// <summary>
		/// Token cache contents are kept as an int array rather than bytes, and
		/// SerializedTokenCacheFormat is stored beside them as a separate entry.
		/// </summary>
		public int[] SerializedTokenCache
		{
			get { return GetPropertyValueOrDefault<int[]>("SerializedTokenCache"); }
			set { Properties["SerializedTokenCache"] = value; }
		}

		/// <summary>
		/// Kept as a string, so callers must parse it to compare times.
		/// </summary>
		public string ValidUntilUtc
		{
			get { return GetPropertyValueOrDefault<string>("ValidUntilUtc"); }
			set { Properties["ValidUntilUtc"] = value; }
		}

		public string SerializedTokenCacheFormat
		{
			get { return GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat"); }
			set { Properties["SerializedTokenCacheFormat"] = value; }
		}

		public string ExchangeCalendarId
		{
			get { return GetPropertyValueOrDefault<string>("ExchangeCalendarId"); }
			set { Properties["ExchangeCalendarId"] = value; }
		}

		/// <summary>
		/// All arguments pass unchanged to Timeline, and the class keeps no fields of its own.
		/// </summary>
		public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
			System.Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
		{
		}
	}
}
