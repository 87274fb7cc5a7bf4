using System;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The session profile, reached as the indicator reaches it: from a subclass of AcmeVolumeProfileBase.
	/// </summary>
	public class ProfileTests : AcmeVolumeProfileBase
	{
		internal static readonly DateTime Start = new DateTime(2026, 3, 2, 8, 30, 0);

		private static AVProfile NewProfile(bool isRTH)
		{
			AVProfile profile = new AVProfile(0, Start, Start.AddHours(7), double.Epsilon, String.Empty, 2, 68.2f, null);
			profile.Initialize(new MasterInstrument(0.25, null), isRTH, 60, 100, double.Epsilon);
			return profile;
		}

		[Fact]
		public void AddBarSpreadsEachBarsVolumeOverItsTicks()
		{
			AVProfile profile = NewProfile(true);
			profile.AddBar(Start.AddMinutes(1), 100, 100.5, 100, 100.25, 300);
			profile.AddBar(Start.AddMinutes(2), 100.5, 100.75, 100.5, 100.5, 401);

			Assert.Equal(new[] { 100d, 100.25, 100.5, 100.75 }, profile.Levels.Keys.ToArray());
			Assert.Equal(new[] { 100L, 100, 300, 200 }, profile.Levels.Values.Select(l => l.Volume).ToArray());
			Assert.Equal(100.5, profile.VPOC.Price);
			Assert.Equal(700, profile.TotalVolume);
			Assert.Equal(100.5, profile.Last);
		}
	}
}
