/*
 * Stops an indicator once a fixed evaluation cutoff has passed, by logging a notice and throwing a
 * LicenseException; otherwise it returns the cutoff's tick count through the ref parameter.
 */
using System;
using System.ComponentModel;
using NinjaTrader.Cbi;

namespace NinjaTrader.Indicator {
    internal sealed class L1Cache {
		internal static void Try(IndicatorBase i, ref long r) {
			r = 0;
			long lastEvalDay = new DateTime(2020, 04, 18).Ticks; long nowTicks = DateTime.Now.Ticks;
			// DateTime.Now gives local wall-clock ticks, so the result depends on the machine's
			// clock and time zone.
			if (nowTicks > lastEvalDay) {
				string msg = "Your current evaluation period ended on " + (new DateTime(lastEvalDay).ToShortDateString()) + ". " +
					"If this study is valuable to you, please consider a Example Traders Club membership. More info at http://www.tradersclub.example/join/";
                i.Log(msg, LogLevel.Information);
				// The notice is logged before the throw, so it is recorded even though the caller
				// is stopped.
				throw new LicenseException(i.GetType(), i, msg);
			} else r = lastEvalDay;
		}
	}
}
