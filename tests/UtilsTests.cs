/*
 * Checks the helpers. BarFromX maps an x to a painted bar and its centre, DecimalsForTickSize
 * counts a tick's decimals, and file names get slashes replaced. Sound files are listed from the
 * acme/sound folder under Core.UserDataDir, with the .wav listed and the .txt left out.
 */
using System;
using System.IO;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;
using Xunit;

namespace Tests
{
	public class UtilsTests
	{
		[Fact]
		public void BarFromXFindsThePaintedBarUnderX()
		{
			// bars 5 to 20 painted 10 pixels apart, bar 5 at x 5
			ChartControl chart = new ChartControl { BarSpace = 10, FirstBarPainted = 5, LastBarPainted = 20 };
			Bars bars = new Bars(new Period(PeriodType.Minute, 1), null);
			int bar = -1, snapTo = -1;

			// x 3 gives false, with bar and snap at the first painted bar 5 and its x of 5.
			Assert.False(AcmeChartUtils.BarFromX(chart, bars, 20, 3, ref bar, ref snapTo));
			Assert.Equal(new[] { 5, 5 }, new[] { bar, snapTo });
			// x 42 gives true with bar 9, which is centred at 45 and is the nearest bar to 42.
			Assert.True(AcmeChartUtils.BarFromX(chart, bars, 20, 42, ref bar, ref snapTo));
			Assert.Equal(new[] { 9, 45 }, new[] { bar, snapTo });
			// x 500 is past the last painted bar, so the result is false with bar 20; this
			// overload returns no snap x.
			Assert.False(AcmeChartUtils.BarFromX(chart, bars, 20, 500, ref bar));
			Assert.Equal(20, bar);
		}

		[Fact]
		public void DecimalsForTickSize()
		{
			Assert.Equal(2, AcmeUtils.DecimalsForTickSize(0.25));
			Assert.Equal(5, AcmeUtils.DecimalsForTickSize(0.03125));
			Assert.Equal(0, AcmeUtils.DecimalsForTickSize(1));
		}

		[Fact]
		public void FileNamesHaveInvalidCharactersReplaced()
		{
			// A slash becomes a space. The full name joins instrument, period and session template
			// with dashes, and a suffix goes before .csv after one more dash.
			Assert.Equal("ES 03-27", AcmeUtils.GetCleanFileName("ES/03-27"));
			Period minute = new Period(PeriodType.Minute, 1);
			Assert.Equal("ES 03-27-1 Minute-CME ETH.csv", AcmeUtils.FileNameFor("ES/03-27", "CME/ETH", minute));
			Assert.Equal("ES 03-27-1 Minute-CME ETH-stats.csv", AcmeUtils.FileNameFor("ES/03-27", "CME/ETH", minute, "stats"));
		}

		[Fact]
		public void SoundsComeFromTheSoundFolder()
		{
			Assert.False(AcmeUtils.CanSoundOff(""));
			Assert.False(AcmeUtils.CanSoundOff("None"));
			Assert.True(AcmeUtils.CanSoundOff("AVP-NewHigh.wav"));

			string userData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			// UserDataDir is a static field, so the test points it at a fresh temp folder; with no
			// acme/sound folder there, SoundFiles is null.
			Core.UserDataDir = userData + Path.DirectorySeparatorChar;
			Assert.Null(AcmeUtils.SoundFiles);

			string soundFolder = Path.Combine(userData, "acme", "sound");
			Directory.CreateDirectory(soundFolder);
			File.WriteAllText(Path.Combine(soundFolder, "readme.txt"), "not a sound");
			using (BinaryWriter wav = new BinaryWriter(File.Create(Path.Combine(soundFolder, "AVP-NewHigh.wav"))))
			{
				// 8 kHz 8-bit mono PCM, four samples of silence
				wav.Write("RIFF".ToCharArray()); wav.Write(40); wav.Write("WAVEfmt ".ToCharArray()); wav.Write(16);
				wav.Write((short)1); wav.Write((short)1); wav.Write(8000); wav.Write(8000); wav.Write((short)1); wav.Write((short)8);
				wav.Write("data".ToCharArray()); wav.Write(4); wav.Write(new byte[] { 128, 128, 128, 128 });
			}

			Assert.Equal(new[] { "AVP-NewHigh.wav" }, AcmeUtils.SoundFiles);
			Assert.True(AcmeUtils.SoundOff("AVP-NewHigh.wav"));
			Assert.False(AcmeUtils.SoundOff("AVP-NewLow.wav"));
			Directory.Delete(userData, true);
		}
	}
}
