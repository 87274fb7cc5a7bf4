// The host's part, as NinjaTrader 7 does it: AcmeVolumeProfile on a chart of one instrument's 1-minute bars read from a CSV file.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;

namespace Example
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine("Usage: Example.exe <1-minute bars.csv> <chart.png>");
				return 1;
			}

			// The chart's bars are built on a session from 17:00 to 16:00, while the instrument
			// carries a session from 8:30 to 15:15, so the indicator can tell the chart's session
			// and the instrument's session apart.
			Session chartSession = new Session("CME US Index Futures ETH", new TimeSpan(17, 0, 0), new TimeSpan(16, 0, 0));
			Session instrumentSession = new Session("CME US Index Futures RTH", new TimeSpan(8, 30, 0), new TimeSpan(15, 15, 0));
			// The 0.25 given here is what the indicator reads as TickSize, through
			// Instrument.MasterInstrument.
			Instrument instrument = new Instrument("ES 03-27", new MasterInstrument(0.25, instrumentSession));
			Bars bars = new Bars(new Period(PeriodType.Minute, 1), chartSession);
			try
			{
				// yyyy-MM-dd HH:mm,open,high,low,close,volume
				foreach (string line in File.ReadAllLines(args[0]))
				{
					// A line with fewer than six fields, a date not in this exact format or a bad
					// number throws, and the catch below then ends the run with exit code 1, so
					// the file must not have a header line.
					string[] fields = line.Split(',');
					bars.Add(DateTime.ParseExact(fields[0], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
						double.Parse(fields[1], CultureInfo.InvariantCulture), double.Parse(fields[2], CultureInfo.InvariantCulture),
						double.Parse(fields[3], CultureInfo.InvariantCulture), double.Parse(fields[4], CultureInfo.InvariantCulture),
						long.Parse(fields[5], CultureInfo.InvariantCulture));
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Cannot read 1-minute bars from '" + args[0] + "': " + ex.Message);
				return 1;
			}

			// Host paints as many bars as fit in the width less the right margin, here (800 - 8) /
			// 8 = 99 spaces after the first, so the image shows the last 100 bars.
			ChartControl chart = new ChartControl { Bounds = new Rectangle(0, 0, 800, 500) };
			using (Bitmap bitmap = new AcmeVolumeProfile().Host(instrument, bars, chart))
			{
				// Host gives null when one of the indicator's methods threw; the error line has
				// then already been written to the console, and the program still returns 0.
				if (bitmap != null)
					bitmap.Save(args[1], ImageFormat.Png);
			}
			return 0;
		}
	}
}
