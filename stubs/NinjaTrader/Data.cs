// Stand-in for NinjaTrader 7 (NinjaTrader.Data): only the members the project's files call.
using System;
using System.Collections.Generic;

namespace NinjaTrader.Data
{
	public enum PeriodType
	{
		Minute
	}

	public class Period
	{
		public Period(PeriodType id, int value)
		{
			Id = id;
			Value = value;
		}

		public PeriodType Id { get; private set; }

		public int Value { get; private set; }

		public override string ToString()
		{
			return Value + " " + Id;
		}
	}

	public class BarsType
	{
		public BarsType(Period period)
		{
			Period = period;
		}

		public Period Period { get; private set; }

		public PeriodType PeriodType
		{
			get { return Period.Id; }
		}
	}

	/// <summary>
	/// A session template: one session a day from a begin to an end time of day, across midnight when the end comes first.
	/// A bar belongs to the session when its time stamp is after the begin and at or before the end.
	/// </summary>
	public class Session
	{
		private readonly TimeSpan begin;
		private readonly TimeSpan end;

		public Session(string templateName, TimeSpan begin, TimeSpan end)
		{
			TemplateName = templateName;
			this.begin = begin;
			this.end = end;
		}

		public string TemplateName { get; private set; }

		public DateTime NextBeginTime { get; private set; }

		public DateTime NextEndTime { get; private set; }

		/// <summary>
		/// The begin and end of the session that holds the time, or else of the next one.
		/// </summary>
		public void GetNextBeginEnd(DateTime time, ref DateTime sessionBegin, ref DateTime sessionEnd)
		{
			sessionBegin = time.Date + begin;
			if (sessionBegin >= time)
				sessionBegin = sessionBegin.AddDays(-1);
			sessionEnd = sessionBegin.Date + end;
			if (sessionEnd <= sessionBegin)
				sessionEnd = sessionEnd.AddDays(1);
			if (time > sessionEnd)
			{
				sessionBegin = sessionBegin.AddDays(1);
				sessionEnd = sessionEnd.AddDays(1);
			}
			NextBeginTime = sessionBegin;
			NextEndTime = sessionEnd;
		}

		public bool InSession(DateTime time, Period period, bool includesEndTimeStamp, BarsType barsType)
		{
			DateTime sessionBegin = time, sessionEnd = time;
			GetNextBeginEnd(time, ref sessionBegin, ref sessionEnd);
			return time > sessionBegin && (time < sessionEnd || (includesEndTimeStamp && time == sessionEnd));
		}
	}

	internal sealed class Bar
	{
		internal DateTime Time;
		internal double Open, High, Low, Close, Volume;
	}

	/// <summary>
	/// A series of bars in time order; CurrentBar is the bar being processed.
	/// </summary>
	public class Bars
	{
		private readonly List<Bar> bars;

		public Bars(Period period, Session session) : this(period, session, new List<Bar>())
		{
		}

		private Bars(Period period, Session session, List<Bar> bars)
		{
			Period = period;
			BarsType = new BarsType(period);
			Session = session;
			this.bars = bars;
		}

		public Period Period { get; private set; }

		public BarsType BarsType { get; private set; }

		public Session Session { get; private set; }

		public int CurrentBar { get; internal set; }

		public int Count
		{
			get { return bars.Count; }
		}

		public bool FirstBarOfSession
		{
			get
			{
				DateTime sessionBegin = DateTime.MinValue, sessionEnd = DateTime.MinValue;
				Session.GetNextBeginEnd(GetTime(CurrentBar), ref sessionBegin, ref sessionEnd);
				return CurrentBar == 0 || GetTime(CurrentBar - 1) <= sessionBegin;
			}
		}

		public bool LastBarOfSession
		{
			get
			{
				DateTime sessionBegin = DateTime.MinValue, sessionEnd = DateTime.MinValue;
				Session.GetNextBeginEnd(GetTime(CurrentBar), ref sessionBegin, ref sessionEnd);
				return CurrentBar + 1 < Count ? GetTime(CurrentBar + 1) > sessionEnd : GetTime(CurrentBar) >= sessionEnd;
			}
		}

		public void Add(DateTime time, double open, double high, double low, double close, long volume)
		{
			bars.Add(new Bar { Time = time, Open = open, High = high, Low = low, Close = close, Volume = volume });
		}

		/// <summary>
		/// The same bars under another period, as a series added on the chart's bars.
		/// </summary>
		internal Bars WithPeriod(Period period)
		{
			return new Bars(period, Session, bars);
		}

		internal DateTime GetTime(int index) { return bars[index].Time; }
		internal double GetOpen(int index) { return bars[index].Open; }
		internal double GetHigh(int index) { return bars[index].High; }
		internal double GetLow(int index) { return bars[index].Low; }
		internal double GetClose(int index) { return bars[index].Close; }
		internal double GetVolume(int index) { return bars[index].Volume; }
	}

	/// <summary>
	/// A bar value of a series, indexed by bars ago from its current bar.
	/// </summary>
	public class BarsSeries<T>
	{
		private readonly Bars bars;
		private readonly Func<int, T> value;

		internal BarsSeries(Bars bars, Func<int, T> value)
		{
			this.bars = bars;
			this.value = value;
		}

		public T this[int barsAgo]
		{
			get { return value(bars.CurrentBar - barsAgo); }
		}
	}

	/// <summary>
	/// A plot's values, one for each bar of the series it is set on.
	/// </summary>
	public class DataSeries
	{
		private readonly Bars bars;
		private readonly Dictionary<int, double> values = new Dictionary<int, double>();

		internal DataSeries(Bars bars)
		{
			this.bars = bars;
		}

		public void Set(double value)
		{
			values[bars.CurrentBar] = value;
		}

		internal bool TryGet(int index, out double value)
		{
			return values.TryGetValue(index, out value);
		}
	}
}
