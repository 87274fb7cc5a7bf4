/*
 * Tests AVProfile and CalculateAverages from a subclass of AcmeVolumeProfileBase, which reaches
 * their nested types. Profiles, most with a 0.25 tick, are filled by AddBar or AddPrint and
 * checked for levels, print types, initial balance, overnight range, pivots, cloning, value area
 * and averages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Reaches the indicator's nested classes as the indicator does: from a subclass of AcmeVolumeProfileBase.
	/// </summary>
	public abstract class BehindTheCheck : AcmeVolumeProfileBase
	{
		internal static readonly DateTime Start = new DateTime(2026, 3, 2, 8, 30, 0);

		protected static AVProfile NewProfile(bool isRTH, double valueAreaWidth = 68.2)
		{
			AVProfile profile = new AVProfile(0, Start, Start.AddHours(7), double.Epsilon, String.Empty, 2, valueAreaWidth, null);
			// With 60 passed here, prints up to minute 60 build the initial balance, and a print
			// at minute 61 completes it.
			profile.Initialize(new MasterInstrument(0.25, null), isRTH, 60, 100, double.Epsilon);
			return profile;
		}

		/// <summary>
		/// One print of the volume at each price, all within the initial balance.
		/// </summary>
		protected static AVProfile Printed(AVProfile profile, params KeyValuePair<double, long>[] volumeAtPrice)
		{
			// Each print passes the one price for all four prices, so its whole volume lands on
			// that level.
			foreach (KeyValuePair<double, long> print in volumeAtPrice)
				profile.AddPrint(print.Key, print.Key, print.Key, print.Key, print.Value, Start.AddMinutes(1));
			return profile;
		}

		protected static KeyValuePair<double, long> At(double price, long volume)
		{
			return new KeyValuePair<double, long>(price, volume);
		}
	}

	public class ProfileTests : BehindTheCheck
	{
		[Fact]
		public void AddBarSpreadsEachBarsVolumeOverItsTicks()
		{
			AVProfile profile = NewProfile(true);
			// 300 over the three ticks 100 to 100.5 gives 100 each. 401 over 100.5 and 100.75
			// gives 200 each with the remainder dropped, so 100.5 holds 300 and the total is 700.
			profile.AddBar(Start.AddMinutes(1), 100, 100.5, 100, 100.25, 300);
			profile.AddBar(Start.AddMinutes(2), 100.5, 100.75, 100.5, 100.5, 401);

			Assert.Equal(new[] { 100d, 100.25, 100.5, 100.75 }, profile.Levels.Keys.ToArray());
			Assert.Equal(new[] { 100L, 100, 300, 200 }, profile.Levels.Values.Select(l => l.Volume).ToArray());
			Assert.Equal(100.5, profile.VPOC.Price);
			Assert.Equal(700, profile.TotalVolume);
			Assert.Equal(100.5, profile.Last);

			// a tick size that floating point cannot hold: 0.3 / 0.1 is below 3
			AVProfile tenths = new AVProfile(0, Start, Start.AddHours(7), double.Epsilon, String.Empty, 1, 68.2, null);
			tenths.Initialize(new MasterInstrument(0.1, null), true, 60, 100, double.Epsilon);
			tenths.AddBar(Start.AddMinutes(1), 100, 100.3, 100, 100.3, 400);
			// 400 means four levels of 100; had the range counted as three ticks, 400 / 3 = 133
			// each would total 399.
			Assert.Equal(400, tenths.TotalVolume);
		}

		[Fact]
		public void AddPrintTellsNewHighNewLowOrInRange()
		{
			AVProfile profile = NewProfile(true);
			// A profile's first print reports NewLow; after that, NewHigh or NewLow come only from
			// prints past the range so far.
			Assert.Equal(AVPPrintType.NewLow, profile.AddPrint(100, 100.5, 100, 100.25, 10, Start.AddMinutes(1)));
			Assert.Equal(AVPPrintType.InRange, profile.AddPrint(100.25, 100.5, 100, 100.25, 10, Start.AddMinutes(2)));
			Assert.Equal(AVPPrintType.NewHigh, profile.AddPrint(100.25, 101, 100.25, 101, 10, Start.AddMinutes(3)));
			Assert.Equal(AVPPrintType.NewLow, profile.AddPrint(100.25, 100.25, 99, 99, 10, Start.AddMinutes(4)));
			Assert.Equal(101, profile.High);
			Assert.Equal(99, profile.Low);
		}

		[Fact]
		public void InitialBalanceAndExtensionsMoveOnlyWithinItsDuration()
		{
			AVProfile profile = NewProfile(true);
			profile.AddPrint(100, 100, 100, 100, 10, Start.AddMinutes(10));
			profile.AddPrint(101, 101, 101, 101, 10, Start.AddMinutes(60));
			Assert.False(profile.IsIBSet);

			// This print is after minute 60, so its 105 and 98 stay out and the balance keeps 101
			// and 100. Each extension adds half that one-point range: 101.5 to 103 above and 99.5
			// to 98 below.
			profile.AddPrint(105, 105, 98, 105, 10, Start.AddMinutes(61));
			Assert.True(profile.IsIBSet);
			Assert.Equal(new[] { 101, 100, 101.5, 99.5, 102, 99, 102.5, 98.5, 103, 98 }, new[] { profile.IBHigh, profile.IBLow,
				profile.IBHighEx1, profile.IBLowEx1, profile.IBHighEx2, profile.IBLowEx2,
				profile.IBHighEx3, profile.IBLowEx3, profile.IBHighEx4, profile.IBLowEx4 });
		}

		[Fact]
		public void OvernightHighLowMoveOnlyOnAnEthProfile()
		{
			AVProfile eth = NewProfile(false);
			eth.AddPrint(100, 101, 99, 100, 10, Start);
			AVProfile rth = new AVProfile(1, Start, Start.AddHours(7), double.Epsilon, String.Empty, 2, 68.2, null);
			// The RTH profile receives the ETH close, high and low, and its own 103 and 97 print
			// leaves those ETH values unchanged.
			rth.Initialize(new MasterInstrument(0.25, null), true, 60, 100, eth.Last, eth.ETHHigh, eth.ETHLow);
			rth.AddPrint(100, 103, 97, 100, 10, Start.AddMinutes(1));

			Assert.Equal(new[] { 101d, 99 }, new[] { eth.ETHHigh, eth.ETHLow });
			Assert.Equal(new[] { 101d, 99 }, new[] { rth.ETHHigh, rth.ETHLow });
		}

		[Fact]
		public void PivotsComeFromAnRthProfileRoundedToTheTick()
		{
			AVProfile yesterday = NewProfile(true);
			yesterday.AddPrint(100, 102, 98, 101, 10, Start);
			AVProfile profile = NewProfile(true);
			profile.SetPivots(null);
			profile.SetPivots(NewProfile(false));
			Assert.False(profile.ArePivotsSet);

			profile.SetPivots(yesterday);
			Assert.True(profile.ArePivotsSet);
			// High 102, low 98 and close 101 give a pivot of 100.33. Each value is worked from
			// that unrounded pivot and then rounded to the tick: S1 = 2 × 100.33 − 102 = 98.67 →
			// 98.75, S2 = 100.33 − 4, S3 = 100.33 − 8, and R1 to R3 likewise.
			Assert.Equal(new[] { 100.25, 98.75, 96.25, 92.25, 102.75, 104.25, 108.25 },
				new[] { profile.PP, profile.S1, profile.S2, profile.S3, profile.R1, profile.R2, profile.R3 });
		}

		[Fact]
		public void CloneIsDeep()
		{
			AVProfile profile = Printed(NewProfile(true), At(100, 30), At(100.25, 10));
			profile.SessionAverages = new SessionAverages(4, 2, 1000);
			AVProfile clone = (AVProfile)profile.Clone();
			// Only the original gets this print. The clone keeps 30 at 100 and 40 in all, its VPOC
			// is its own level at 100, and its SessionAverages is a separate copy.
			profile.AddPrint(100, 100, 100, 100, 5, Start.AddMinutes(2));

			Assert.NotSame(profile.VPOC, clone.VPOC);
			Assert.Same(clone.Levels[100], clone.VPOC);
			Assert.Equal(30, clone.VPOC.Volume);
			Assert.Equal(40, clone.TotalVolume);
			Assert.NotSame(profile.SessionAverages, clone.SessionAverages);
			Assert.Equal(1000, clone.SessionAverages.Volume);
		}
	}

	public class ValueAreaTests : BehindTheCheck
	{
		[Fact]
		public void GrowsFromTheVpocTowardTheHeavierNeighbour()
		{
			// Widths of 68.2 and 0.682 must give the same area, so both stand for the same share
			// of the volume.
			foreach (double width in new[] { 68.2, 0.682 })
			{
				// Of 100 in all, the VPOC 99.5 holds 40. 99.25's 25 beats 99.75's 20 for 65, still
				// under 68.2; then 99.75's 20 beats 99's 5 for 85.
				AVProfile profile = Printed(NewProfile(true, width), At(99, 5), At(99.25, 25), At(99.5, 40), At(99.75, 20), At(100, 10));
				profile.SetValueArea();

				Assert.True(profile.IsVASet);
				Assert.Equal(new[] { 99.75, 99.25 }, new[] { profile.VAHigh, profile.VALow });
			}
		}

		[Fact]
		public void TakesBothSidesOnEqualVolume()
		{
			// 40 and both neighbours' 20 make 80 of 100, past 68.2.
			AVProfile profile = Printed(NewProfile(true), At(99, 10), At(99.25, 20), At(99.5, 40), At(99.75, 20), At(100, 10));
			profile.SetValueArea();
			Assert.Equal(new[] { 99.75, 99.25 }, new[] { profile.VAHigh, profile.VALow });
		}

		[Fact]
		public void CrossesAPriceGapToTheNextLevel()
		{
			// 100 alone is 100 of 190, under the 129.6 needed, so the area takes the next level
			// with volume, 101, across the empty ticks between.
			AVProfile profile = Printed(NewProfile(true), At(100, 100), At(101, 90));
			profile.SetValueArea();

			Assert.True(profile.IsVASet);
			Assert.Equal(new[] { 101d, 100 }, new[] { profile.VAHigh, profile.VALow });
		}

		[Fact]
		public void NoneWithoutPrints()
		{
			AVProfile profile = NewProfile(true);
			profile.SetValueArea();
			Assert.False(profile.IsVASet);
		}
	}

	public class AveragesTests : BehindTheCheck
	{
		[Fact]
		public void BelowIndexTwoOrWithoutAnRthProfileBeforeTheFirstProfilesOwn()
		{
			AVProfile first = NewProfile(true);
			first.AddPrint(100, 102, 99, 100, 300, Start);
			first.AddPrint(101, 101, 101, 101, 200, Start.AddMinutes(5));

			// Below index 2 the ranges come out as 1, and the volume is the first profile's 300
			// plus 200.
			SessionAverages averages = CalculateAverages(new List<AVProfile> { first, NewProfile(true) }, 1, 21);
			// ranges counted in ticks, as below
			Assert.Equal(new[] { 1d, 1, 500 }, new[] { averages.SessionRange, averages.IBRange, averages.Volume });

			first.IsRTH = false;
			averages = CalculateAverages(new List<AVProfile> { first, NewProfile(false), NewProfile(true) }, 2, 21);
			Assert.Equal(new[] { 1d, 1, 500 }, new[] { averages.SessionRange, averages.IBRange, averages.Volume });
		}

		[Fact]
		public void AverageAtMostPeriodRthProfilesBeforeSkippingEth()
		{
			List<AVProfile> profiles = new List<AVProfile> {
				Printed(NewProfile(true), At(90, 1000)),
				Printed(NewProfile(true), At(100, 10), At(100.25, 10), At(100.5, 10)),
				Printed(NewProfile(false), At(100, 5000), At(105, 5000)),
				Printed(NewProfile(true), At(100, 10), At(100.25, 10), At(100.5, 10), At(100.75, 10), At(101, 10)),
				Printed(NewProfile(false), At(100, 5000)),
				NewProfile(true) };

			// Going back from index 5, the ETH profiles at 4 and 2 are skipped, and period 2 ends
			// at the RTH profiles at 3 and 1, leaving out index 0's 1000. That gives ranges of 4
			// and 2 ticks, IB ranges of 1 and 0.5, and volumes of 50 and 30.
			SessionAverages averages = CalculateAverages(profiles, 5, 2);
			// ranges counted in ticks: (2 + 4) / 2
			Assert.Equal(new[] { 3d, 0.75, 40 }, new[] { averages.SessionRange, averages.IBRange, averages.Volume });

			// the profile just before counts too
			averages = CalculateAverages(profiles, 4, 2);
			Assert.Equal(new[] { 3d, 0.75, 40 }, new[] { averages.SessionRange, averages.IBRange, averages.Volume });
		}
	}
}
