// Stand-in for NinjaTrader 7 (NinjaTrader.Gui.Chart): only the members the project's files call.
using System;
using System.Drawing;
using NinjaTrader.Data;
using NinjaTrader.Indicator;

namespace NinjaTrader.Gui.Chart
{
	public enum PlotStyle
	{
		Line
	}

	public enum TextPosition
	{
		BottomLeft,
		Center
	}

	public class Plot
	{
		public Plot(Color color, PlotStyle plotStyle, string name)
		{
			Pen = new Pen(color);
		}

		public Pen Pen { get; private set; }
	}

	/// <summary>
	/// The chart: bars side by side BarSpace pixels apart from the first painted bar, prices linear
	/// from MinValue at the bottom of Bounds to MaxValue at its top.
	/// </summary>
	public class ChartControl
	{
		public ChartControl()
		{
			BarSpace = 8;
			BarMarginRight = 8;
			BackColor = Color.White;
			AxisColor = Color.Black;
			Font = new Font(FontFamily.GenericSansSerif, 8f);
		}

		public Rectangle Bounds { get; set; }

		public double MinValue { get; set; }

		public double MaxValue { get; set; }

		public int BarSpace { get; set; }

		public int BarMarginRight { get; set; }

		public int FirstBarPainted { get; set; }

		public int LastBarPainted { get; set; }

		public Color BackColor { get; set; }

		public Color AxisColor { get; set; }

		public Font Font { get; set; }

		/// <summary>
		/// The chart's bars, which GetXByTime places a time among.
		/// </summary>
		internal Bars Bars { get; set; }

		public int GetYByValue(IndicatorBase indicator, double value)
		{
			return (int)Math.Round(Bounds.Bottom - (value - MinValue) / (MaxValue - MinValue) * Bounds.Height);
		}

		public int GetXByBarIdx(Bars bars, int barIndex)
		{
			return Bounds.Left + (barIndex - FirstBarPainted) * BarSpace + BarSpace / 2;
		}

		/// <summary>
		/// The x of the first bar at or after the time; past the last bar, as many bar spaces on as bar periods.
		/// </summary>
		public int GetXByTime(DateTime time)
		{
			int index = 0;
			while (index < Bars.Count && Bars.GetTime(index) < time)
				index++;
			if (index == Bars.Count && index > 0)
				index += (int)Math.Ceiling((time - Bars.GetTime(index - 1)).TotalMinutes / Bars.Period.Value) - 1;
			return GetXByBarIdx(Bars, index);
		}
	}
}
