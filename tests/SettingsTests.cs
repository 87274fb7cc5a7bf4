/*
 * Checks that ValueAreaWidth clamps to 1..99, that colors, alpha included, carry through their
 * Serialize strings into a fresh indicator, and that Version gives the assembly's version.
 */
using System.Drawing;
using NinjaTrader.Indicator;
using Xunit;

namespace Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SettersClampAndColorsRoundTripAsStrings()
		{
			AcmeVolumeProfile indicator = new AcmeVolumeProfile();
			indicator.ValueAreaWidth = 150;
			Assert.Equal(99, indicator.ValueAreaWidth);
			indicator.ValueAreaWidth = 0;
			Assert.Equal(1, indicator.ValueAreaWidth);

			indicator.VPOCColor = Color.FromArgb(128, 10, 20, 30);
			AcmeVolumeProfile loaded = new AcmeVolumeProfile();
			// Alpha 128 survives the string form.
			loaded.VPOCColorSerialize = indicator.VPOCColorSerialize;
			loaded.OpenColorSerialize = new AcmeVolumeProfile { OpenColor = Color.OrangeRed }.OpenColorSerialize;
			Assert.Equal(Color.FromArgb(128, 10, 20, 30), loaded.VPOCColor);
			Assert.Equal(Color.OrangeRed, loaded.OpenColor);

			Assert.Equal(typeof(AcmeVolumeProfile).Assembly.GetName().Version.ToString(), indicator.Version);
		}
	}
}
