/*
 * Renders one five-level profile onto a 200-pixel white bitmap and checks pixels and the
 * RenderLevel event. Render builds the renderer with fixed colors, subscribes a list to
 * RenderLevel and draws into the chart bounds; the caller disposes the bitmap it returns. The
 * tests cover Classic solid rows in both directions, that Modern and Hollow styles paint something
 * and report each level, and that an unknown style throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NinjaTrader.Gui.Chart;
using Xunit;

namespace Tests
{
	public class RendererTests : BehindTheCheck
	{
		/// <summary>
		/// All four colors are opaque, so the pixel checks compare full ARGB values.
		/// </summary>
		private static readonly Color Background = Color.FromArgb(255, 255, 255);
		private static readonly Color Bar = Color.FromArgb(128, 128, 128);
		private static readonly Color Vpoc = Color.FromArgb(255, 0, 0);
		private static readonly Color ValueArea = Color.FromArgb(0, 0, 255);

		// 100 pixels a point: price 100 at y 100, a tick 25 pixels high
		private readonly ChartControl chart = new ChartControl { Bounds = new Rectangle(0, 0, 200, 200), MinValue = 99, MaxValue = 101 };

		private AVProfile Profile()
		{
			// value area 99.75 to 100.25 around the VPOC at 100
			AVProfile profile = Printed(NewProfile(true), At(99.5, 10), At(99.75, 30), At(100, 50), At(100.25, 20), At(100.5, 10));
			profile.SetValueArea();
			return profile;
		}

		private Bitmap Render(AVPDirection direction, AVPFillStyle fillStyle, AVPVisualStyle visualStyle, List<double> renderedPrices)
		{
			Bitmap bitmap = new Bitmap(200, 200);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (AVProfileRenderer renderer = new AVProfileRenderer(direction, fillStyle, visualStyle,
				Bar, Vpoc, ValueArea, true, 255, 255, 1f, true, 0.25))
			{
				graphics.Clear(Background);
				// The handler records each level's price in the order the renderer reports the
				// levels.
				renderer.RenderLevel += e => renderedPrices.Add(e.Price);
				renderer.Render(this, chart, graphics, chart.Bounds, Profile(), 0, 100, 100);
			}
			return bitmap;
		}

		[Fact]
		public void ClassicSolidPaintsVpocAndValueAreaRowsAgainstTheProfileSide()
		{
			using (Bitmap left = Render(AVPDirection.Left, AVPFillStyle.Solid, AVPVisualStyle.Classic, new List<double>()))
			using (Bitmap right = Render(AVPDirection.Right, AVPFillStyle.Solid, AVPVisualStyle.Classic, new List<double>()))
			{
				// rows at y 100 (VPOC), 125 (value area, 60 pixels wide) and 150 (outside, 20 pixels wide)
				Assert.Equal(Vpoc.ToArgb(), left.GetPixel(95, 100).ToArgb());
				// With Left the 60-pixel value-area row reaches x 95 but not x 10. With Right it
				// covers x 5 but not x 95, so the two directions grow from opposite sides.
				Assert.Equal(ValueArea.ToArgb(), left.GetPixel(95, 125).ToArgb());
				Assert.Equal(Background.ToArgb(), left.GetPixel(10, 125).ToArgb());
				Assert.Equal(Bar.ToArgb(), left.GetPixel(95, 150).ToArgb());

				Assert.Equal(ValueArea.ToArgb(), right.GetPixel(5, 125).ToArgb());
				Assert.Equal(Background.ToArgb(), right.GetPixel(95, 125).ToArgb());
			}
		}

		[Fact]
		public void ModernAndHollowDrawAndRaiseRenderLevelForEachLevel()
		{
			foreach (KeyValuePair<AVPVisualStyle, AVPFillStyle> style in new[] {
				new KeyValuePair<AVPVisualStyle, AVPFillStyle>(AVPVisualStyle.Modern, AVPFillStyle.Solid),
				new KeyValuePair<AVPVisualStyle, AVPFillStyle>(AVPVisualStyle.Modern, AVPFillStyle.Hollow),
				new KeyValuePair<AVPVisualStyle, AVPFillStyle>(AVPVisualStyle.Classic, AVPFillStyle.Hollow) })
			{
				List<double> prices = new List<double>();
				using (Bitmap bitmap = Render(AVPDirection.Left, style.Value, style.Key, prices))
				{
					// At least one pixel differs from the background, so each style drew
					// something.
					Assert.Contains(Enumerable.Range(0, 200), x => Enumerable.Range(0, 200).Any(y => bitmap.GetPixel(x, y).ToArgb() != Background.ToArgb()));
				}
				// One event per level, lowest price first, whatever the style.
				Assert.Equal(new[] { 99.5, 99.75, 100, 100.25, 100.5 }, prices);
			}
		}

		[Fact]
		public void AnUnknownVisualStyleThrows()
		{
			// Visual style 2 is outside the styles these tests name, and Render throws
			// InvalidOperationException for it.
			Assert.Throws<InvalidOperationException>(() => Render(AVPDirection.Left, AVPFillStyle.Solid, (AVPVisualStyle)2, new List<double>()));
		}
	}
}
