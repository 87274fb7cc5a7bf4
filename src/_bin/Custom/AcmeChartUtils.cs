/*
 * Maps a horizontal pixel position on a chart to a painted bar index and the x of that bar's
 * centre, which the caller receives through ref parameters. The bool result is true only when x
 * falls within half a bar spacing of a painted bar after the first one.
 */
#region Using declarations
using System;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Strategy;
using NinjaTrader.Indicator;
#endregion

namespace NinjaTrader.Indicator {
	public sealed class AcmeChartUtils {
		/// <summary>
		/// Overload for callers that only need the bar index; the snap position is written to a
		/// local and discarded.
		/// </summary>
		public static bool BarFromX(ChartControl cc, Bars b, int offset, float x, ref int bar) {
			int snapToX = 0; // Scratch
			return BarFromX(cc, b, offset, x, ref bar, ref snapToX);
		}
		public static bool BarFromX(ChartControl cc, Bars b, int offset, float x, ref int bar, ref int snapTo) {
			// Integer division, so a BarSpace of 7 gives 3 and each bar covers its centre x plus
			// or minus 3 pixels.
			int halfPixPerBar = cc.BarSpace / 2;

			int xOfRealBar = cc.GetXByBarIdx(b, cc.FirstBarPainted);
			float firstBarXUpper = xOfRealBar + halfPixPerBar;

			// Anything at or left of the first painted bar's upper edge maps to that bar, but the
			// result is false.
			if (x <= firstBarXUpper) {
				bar = cc.FirstBarPainted;
				snapTo = xOfRealBar;
				return false;
			}

			float barXLower = 0f, barXUpper = 0f;
			// The scan stops at whichever is smaller: CurrentBar plus offset, or the last painted
			// bar.
			int barPaintStart = cc.FirstBarPainted + 1, lbAbsolute = Math.Min(b.CurrentBar+offset, cc.LastBarPainted);
			int derivedBar;
			for (derivedBar = barPaintStart; derivedBar <= lbAbsolute; derivedBar++) {
				xOfRealBar = cc.GetXByBarIdx(b, derivedBar);
				barXLower = xOfRealBar - halfPixPerBar;
				barXUpper = xOfRealBar + halfPixPerBar;
				if (x >= barXLower && x <= barXUpper) {
					bar = derivedBar;
					snapTo = xOfRealBar;
					return true;
				}
			}

			// Couldn't derive a bar
			bar = lbAbsolute;
			// If the loop never ran, bar is lbAbsolute while snapTo still holds the first painted
			// bar's x.
			snapTo = xOfRealBar;
			return false;
		}
	}
}
