/*
 * Hosts the indicator on three one-minute bars and checks that start-up ends at the evaluation
 * check. Host returns null and exactly two lines are logged: first an information line that the
 * evaluation period ended, then an error naming OnStartUp and a LicenseException.
 */
using System;
using System.Drawing;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;
using Xunit;

namespace Tests
{
	public class HostTests
	{
		[Fact]
		public void HostingEndsAtTheEvaluationCheck()
		{
			Bars bars = new Bars(new Period(PeriodType.Minute, 1), new Session("ETH", new TimeSpan(17, 0, 0), new TimeSpan(16, 0, 0)));
			// The bars fall one to three minutes after BehindTheCheck.Start, inside the ETH
			// session that runs across midnight from 17:00 to 16:00.
			for (int minute = 1; minute <= 3; minute++)
				bars.Add(BehindTheCheck.Start.AddMinutes(minute), 100, 100.5, 99.75, 100.25, 500);
			Instrument instrument = new Instrument("ES 03-27", new MasterInstrument(0.25, new Session("RTH", new TimeSpan(8, 30, 0), new TimeSpan(15, 15, 0))));
			AcmeVolumeProfile indicator = new AcmeVolumeProfile();

			Assert.Null(indicator.Host(instrument, bars, new ChartControl { Bounds = new Rectangle(0, 0, 400, 300) }));
			Assert.Equal(2, indicator.LogLines.Count);
			Assert.StartsWith("Information: Your current evaluation period ended on ", indicator.LogLines[0]);
			Assert.StartsWith("Error: Error on calling 'OnStartUp' method for indicator 'AcmeVolumeProfile': LicenseException: ", indicator.LogLines[1]);
		}
	}
}
