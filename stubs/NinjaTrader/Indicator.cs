// Stand-in for NinjaTrader 7 (NinjaTrader.Indicator): the indicator members the project's files call,
// and Host, which does the platform's part of running an indicator on a chart.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader.Indicator
{
	public abstract class IndicatorBase
	{
		private readonly Dictionary<string, KeyValuePair<string, TextPosition>> textFixed = new Dictionary<string, KeyValuePair<string, TextPosition>>();

		protected IndicatorBase()
		{
			LogLines = new List<string>();
			BarsArray = new List<Bars>();
			Plots = new List<Plot>();
			Values = new List<DataSeries>();
		}

		#region Host

		/// <summary>
		/// Runs the indicator on a chart of the instrument's bars as the platform does: Initialize, OnStartUp,
		/// OnBarUpdate for each bar of every series in time order, Plot onto a bitmap of the chart, OnTermination.
		/// An exception is logged with the method's name and ends the run. Returns the chart when Plot ran, else null.
		/// </summary>
		public Bitmap Host(Instrument instrument, Bars bars, ChartControl chart)
		{
			Instrument = instrument;
			ChartControl = chart;
			chart.Bars = bars;
			BarsArray.Add(bars);
			bool running = Call("Initialize", Initialize);

			Times = BarsArray.Select(b => new BarsSeries<DateTime>(b, b.GetTime)).ToArray();
			Opens = BarsArray.Select(b => new BarsSeries<double>(b, b.GetOpen)).ToArray();
			Highs = BarsArray.Select(b => new BarsSeries<double>(b, b.GetHigh)).ToArray();
			Lows = BarsArray.Select(b => new BarsSeries<double>(b, b.GetLow)).ToArray();
			Closes = BarsArray.Select(b => new BarsSeries<double>(b, b.GetClose)).ToArray();
			Volumes = BarsArray.Select(b => new BarsSeries<double>(b, b.GetVolume)).ToArray();
			Historical = true;
			FirstTickOfBar = true;
			running = running && Call("OnStartUp", OnStartUp);

			int[] next = new int[BarsArray.Count];
			while (running)
			{
				int series = -1;
				for (int s = 0; s < BarsArray.Count; s++)
					if (next[s] < BarsArray[s].Count && (series < 0 || BarsArray[s].GetTime(next[s]) < BarsArray[series].GetTime(next[series])))
						series = s;
				if (series < 0)
					break;
				BarsInProgress = series;
				BarsArray[series].CurrentBar = next[series]++;
				running = Call("OnBarUpdate", OnBarUpdate);
			}
			BarsInProgress = 0;

			Bitmap bitmap = null;
			if (running)
			{
				chart.LastBarPainted = bars.Count - 1;
				chart.FirstBarPainted = Math.Max(0, chart.LastBarPainted - (chart.Bounds.Width - chart.BarMarginRight) / chart.BarSpace);
				IEnumerable<int> painted = Enumerable.Range(chart.FirstBarPainted, chart.LastBarPainted - chart.FirstBarPainted + 1);
				chart.MinValue = painted.Min(i => bars.GetLow(i));
				chart.MaxValue = painted.Max(i => bars.GetHigh(i));

				bitmap = new Bitmap(chart.Bounds.Right, chart.Bounds.Bottom);
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(chart.BackColor);
					running = Call("Plot", () => Plot(graphics, chart.Bounds, chart.MinValue, chart.MaxValue));
				}
			}
			Call("OnTermination", OnTermination);
			return running ? bitmap : null;
		}

		private bool Call(string method, Action action)
		{
			try
			{
				action();
				return true;
			}
			catch (Exception ex)
			{
				Log(String.Format("Error on calling '{0}' method for indicator '{1}': {2}: {3}",
					method, GetType().Name, ex.GetType().Name, ex.Message), LogLevel.Error);
				return false;
			}
		}

		/// <summary>
		/// The log lines, each as its level and message.
		/// </summary>
		public List<string> LogLines { get; private set; }

		/// <summary>
		/// This stub keeps the line in LogLines and writes it to the console, whereas NinjaTrader 7
		/// sends it to the Log tab of the Control Center.
		/// </summary>
		public void Log(string message, LogLevel logLevel)
		{
			string line = logLevel + ": " + message;
			LogLines.Add(line);
			Console.WriteLine(line);
		}

		#endregion

		#region Overridables

		protected virtual void Initialize()
		{
		}

		protected virtual void OnStartUp()
		{
		}

		protected virtual void OnBarUpdate()
		{
		}

		protected virtual void OnTermination()
		{
		}

		/// <summary>
		/// Draws each plot as a line through its values on the painted bars, then the fixed texts.
		/// </summary>
		public virtual void Plot(Graphics graphics, Rectangle bounds, double min, double max)
		{
			for (int p = 0; p < Plots.Count; p++)
			{
				double value, previous;
				for (int bar = ChartControl.FirstBarPainted + 1; bar <= ChartControl.LastBarPainted; bar++)
					if (Values[p].TryGet(bar - 1, out previous) && Values[p].TryGet(bar, out value))
						graphics.DrawLine(Plots[p].Pen, ChartControl.GetXByBarIdx(BarsArray[0], bar - 1), ChartControl.GetYByValue(this, previous),
							ChartControl.GetXByBarIdx(BarsArray[0], bar), ChartControl.GetYByValue(this, value));
			}
			using (SolidBrush brush = new SolidBrush(ChartControl.AxisColor))
			using (StringFormat format = new StringFormat())
				foreach (KeyValuePair<string, TextPosition> text in textFixed.Values)
				{
					bool center = text.Value == TextPosition.Center;
					format.Alignment = center ? StringAlignment.Center : StringAlignment.Near;
					format.LineAlignment = center ? StringAlignment.Center : StringAlignment.Far;
					graphics.DrawString(text.Key, ChartControl.Font, brush,
						center ? bounds.Left + bounds.Width / 2f : bounds.Left, center ? bounds.Top + bounds.Height / 2f : bounds.Bottom, format);
				}
		}

		#endregion

		#region Set up

		/// <summary>
		/// The instrumentName argument is ignored in this stub, while NinjaTrader 7 loads bars of
		/// the named instrument for the added series.
		/// </summary>
		protected void Add(string instrumentName, PeriodType periodType, int period)
		{
			// the stand-in holds one instrument's bars: the added series is the chart's bars under its own period
			BarsArray.Add(BarsArray[0].WithPeriod(new Period(periodType, period)));
		}

		protected void Add(Plot plot)
		{
			Plots.Add(plot);
			Values.Add(new DataSeries(BarsArray[0]));
		}

		public List<Plot> Plots { get; private set; }

		public List<DataSeries> Values { get; private set; }

		public DataSeries Value
		{
			get { return Values[0]; }
		}

		public int BarsRequired { get; set; }

		public bool Overlay { get; set; }

		public bool CalculateOnBarClose { get; set; }

		public int ZOrder { get; set; }

		#endregion

		#region Data

		public Instrument Instrument { get; private set; }

		public double TickSize
		{
			get { return Instrument.MasterInstrument.TickSize; }
		}

		public List<Bars> BarsArray { get; private set; }

		public int BarsInProgress { get; private set; }

		public Bars Bars
		{
			get { return BarsArray[BarsInProgress]; }
		}

		public int[] CurrentBars
		{
			get { return BarsArray.Select(b => b.CurrentBar).ToArray(); }
		}

		public int CurrentBar
		{
			get { return Bars.CurrentBar; }
		}

		public BarsSeries<DateTime>[] Times { get; private set; }

		public BarsSeries<double>[] Opens { get; private set; }

		public BarsSeries<double>[] Highs { get; private set; }

		public BarsSeries<double>[] Lows { get; private set; }

		public BarsSeries<double>[] Closes { get; private set; }

		public BarsSeries<double>[] Volumes { get; private set; }

		public BarsSeries<DateTime> Time
		{
			get { return Times[BarsInProgress]; }
		}

		public BarsSeries<double> Open
		{
			get { return Opens[BarsInProgress]; }
		}

		public bool Historical { get; private set; }

		public bool FirstTickOfBar { get; private set; }

		#endregion

		#region Chart

		public ChartControl ChartControl { get; private set; }

		public int LastBarIndexPainted
		{
			get { return ChartControl.LastBarPainted; }
		}

		public void DrawTextFixed(string tag, string text, TextPosition textPosition)
		{
			textFixed[tag] = new KeyValuePair<string, TextPosition>(text, textPosition);
		}

		#endregion
	}

	public partial class Indicator : IndicatorBase
	{
	}
}
