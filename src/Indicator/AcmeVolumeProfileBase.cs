/*
 * Builds volume-at-price profiles from a secondary bar series and draws them on a price chart.
 * Derived studies create the current AVProfile and set subclassed; OnBarUpdate then feeds series 1
 * into it, through AddBar for historical bars or AddPrint for real-time volume deltas. AVProfile
 * keeps per-price volume and derives the VPOC, value area, initial balance extensions, overnight
 * high and low, and pivots from a prior profile. AVProfileRenderer turns one profile into filled
 * or outlined shapes and raises RenderLevel for each price row. The DrawProfileLevel overloads and
 * RenderExtendedLineLabel draw labelled horizontal levels, using the brushes, pens and formats
 * made in Initialize and OnStartUp and freed in OnTermination.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
#endregion

// This namespace holds all indicators and is required. Do not change it.
namespace NinjaTrader.Indicator
{
	/// <summary>
	/// The base class for all Acme Volume Profile studies
	/// </summary>
	[Description("")]
	public abstract class AcmeVolumeProfileBase : Indicator
	{
		#region Public Delegates

		/// <summary>
		/// Raised by AVProfileRenderer.Render once per price row, after that row's own shapes are
		/// drawn; the same args object is reused and overwritten for every row.
		/// </summary>
		protected delegate void RenderLevelHandler(AVPLevelRenderEventArgs e);

		#endregion
		
		#region AVLevel

		/// <summary>
		/// One price row of a profile: the rounded price used as its key in AVProfile.Levels and
		/// the volume summed at that price.
		/// </summary>
		internal sealed class AVLevel : ICloneable
		{
			#region Fields

			internal double Price = 0;
			internal long Volume = 0;

			#endregion

			#region ICloneable

			/// <summary>
			/// Returns a new instance, so AVProfile.Clone can map its VPOC to the copy rather than
			/// to the source level.
			/// </summary>
			public object Clone()
			{
				AVLevel newLevel = new AVLevel();
				newLevel.Price = Price;
				newLevel.Volume = Volume;
				return newLevel;
			}

			#endregion
		}

		#endregion
		
		#region AVProfile

		/// <summary>
		/// Holds one session's volume at each price, along with the levels derived from it.
		/// </summary>
		protected sealed class AVProfile : ICloneable
		{
			#region DataComposition

			/// <summary>
			/// The shown code only stores this value and copies it in Clone.
			/// </summary>
			internal enum DataComposition
			{
				Historical	= 0,
				Live		= 1,
				Blended		= 2
			}

			#endregion

			#region Fields

			/// <summary>
			/// Keys are close prices rounded to tickDecimals, and SortedList orders them ascending,
			/// so Values runs from the lowest price row to the highest, which Render relies on.
			/// </summary>
			internal SortedList<double, AVLevel> Levels;
			internal int AnchorBar;
			internal int EndBar = 0;
			internal DateTime StartTime;
			internal DateTime EndTime;
			internal String TemplateName;

			/// <summary>
			/// MinValue and MaxValue act as unset markers; IsVASet tests for them together with
			/// setValueArea.
			/// </summary>
			internal double VAHigh = double.MinValue;
			internal double VALow = double.MaxValue;
			/// <summary>
			/// The sentinels ensure the first print in AddPrint replaces both values and reports
			/// NewLow, because that check runs last.
			/// </summary>
			internal double High = double.MinValue;
			internal double Low = double.MaxValue;
			/// <summary>
			/// Rounded close of the latest AddPrint call; SetPivots uses it as the prior session's
			/// last price.
			/// </summary>
			internal double Last = double.MaxValue;
			/// <summary>
			/// double.Epsilon serves as the unset value for these fields, and Initialize resets
			/// HalfGap to it.
			/// </summary>
			internal double HalfGap = double.Epsilon;
			internal double LastClose = double.Epsilon;
			internal double LastGap = double.Epsilon;
			internal long TotalVolume = 0;
			internal SessionAverages SessionAverages = null;
			/// <summary>
			/// Points at the level with the most volume; AddPrint switches only on a strictly
			/// larger volume, so a tie keeps the level that reached that volume first.
			/// </summary>
			internal AVLevel VPOC = null;

			internal double Open = 0;
			/// <summary>
			/// True only once SetValueArea's search has stopped on one of its two exit conditions.
			/// </summary>
			private bool setValueArea = false;

			/// <summary>
			/// Length in minutes, counted from StartTime, of the window in which prints widen the
			/// initial balance.
			/// </summary>
			internal int ibDuration = 60;
			internal bool NeedsIB = true;
			/// <summary>
			/// False while prints still land inside the window; the first print after the window
			/// sets it true.
			/// </summary>
			internal bool IsIBSet = false;
			internal double IBHigh = double.MinValue;
			internal double IBLow = double.MaxValue;
			/// <summary>
			/// Extensions beyond the initial balance range at 0.5, 1, 1.5 and 2 times its width,
			/// recomputed on every print inside the window.
			/// </summary>
			internal double IBHighEx1 = double.MinValue;
			internal double IBLowEx1 = double.MaxValue;
			internal double IBHighEx2 = double.MinValue;
			internal double IBLowEx2 = double.MaxValue;
			internal double IBHighEx3 = double.MinValue;
			internal double IBLowEx3 = double.MaxValue;
			internal double IBHighEx4 = double.MinValue;
			internal double IBLowEx4 = double.MaxValue;
			
			/// <summary>
			/// Updated only for profiles that are not RTH, using bar highs and lows.
			/// </summary>
			internal double ETHHigh = double.MinValue;
			internal double ETHLow = double.MaxValue;

			internal bool ArePivotsSet = false;
			/// <summary>
			/// Zero-like Epsilon until SetPivots runs and sets ArePivotsSet.
			/// </summary>
			internal double PP = double.Epsilon;
			internal double S1 = double.Epsilon;
			internal double R1 = double.Epsilon;
			internal double S2 = double.Epsilon;
			internal double R2 = double.Epsilon;
			internal double S3 = double.Epsilon;
			internal double R3 = double.Epsilon;
			
			internal bool IsRTH = false;
			internal bool IsVPOCNaked = true;
			internal bool IsGapOpen = true;
			internal bool IsFirstProfile = true;
			/// <summary>
			/// Fraction of TotalVolume that the value area must hold.
			/// </summary>
			internal double ValueAreaWidth = 0.682d;
			internal DataComposition Composition = DataComposition.Historical;
			/// <summary>
			/// Decimal places used to round prices, so that a price built by repeated tick addition
			/// matches an existing key in Levels.
			/// </summary>
			private int tickDecimals = 2;
			/// <summary>
			/// AddBar, SetValueArea and SetPivots read TickSize or rounding from this, so it must
			/// be supplied by the eight-argument constructor or by Initialize before any of them
			/// runs.
			/// </summary>
			private MasterInstrument instrument;

			#endregion

			#region Constructors

			internal AVProfile(int ab, DateTime st, DateTime et, double op, String tn, int tsd, double vaw,
				MasterInstrument mi) : this(ab, st, et, op, tn, tsd, vaw)
			{
				this.instrument = mi;
			}

			/// <summary>
			/// Levels starts with room for 50 rows and grows as needed.
			/// </summary>
			internal AVProfile(int ab, DateTime st, DateTime et, double op, String tn, int tsd, double vaw)
			{
				AnchorBar = ab;
				StartTime = st;
				EndTime = et;
				Open = op;
				TemplateName = tn;
				this.tickDecimals = tsd;
				// Accepts either a percentage or a fraction: 68.2 becomes 0.682, while 0.7 stays
				// 0.7.
				this.ValueAreaWidth = vaw >= 1d ? vaw / 100d : vaw;
				Levels = new SortedList<double, AVLevel>(50);
			}

			#endregion

			#region Public methods

			/// <summary>
			/// Runs the basic Initialize first and then seeds ETHHigh and ETHLow, so later
			/// overnight prints only extend from these values.
			/// </summary>
			internal void Initialize(MasterInstrument instrument, bool isRTH, int ibd, double open,
				double previousClose, double ethHi, double ethLo)
			{
				this.Initialize(instrument, isRTH, ibd, open, previousClose);
				this.ETHHigh = ethHi;
				this.ETHLow = ethLo;
			}

			/// <summary>
			/// IsGapOpen and IsVPOCNaked start out equal to isRTH, so they are true only for RTH
			/// profiles.
			/// </summary>
			internal void Initialize(MasterInstrument instrument, bool isRTH, int ibd, double open,
				double previousClose)
			{
				IsRTH = isRTH;
				Open = open;
				IsGapOpen = isRTH;
				IsVPOCNaked = isRTH;
				this.ibDuration = ibd;
				this.instrument = instrument;
				HalfGap = double.Epsilon;
			}

			/// <summary>
			/// Adds volume v at the rounded close, then updates the VPOC, the initial balance, the
			/// overnight range and High/Low; it returns NewHigh, NewLow or InRange for this print.
			/// </summary>
			internal AVPPrintType AddPrint(double o, double h, double l, double c, long v, DateTime t)
			{
				var avpPrintType = AVPPrintType.InRange;

				// The level key comes from the close, but High and Low below come from h and l, so
				// the range can include prices that have no level.
				c = Math.Round(c, tickDecimals);
				Last = c;
				AVLevel level = null;
				if (!Levels.TryGetValue(c, out level))
				{
					level = new AVLevel();
					level.Price = c;
					Levels.Add(c, level);
				}
				level.Volume += v;
				TotalVolume += v;

				// A newly created level can become the VPOC right away when the profile is empty.
				if (VPOC == null || level.Volume > VPOC.Volume)
					VPOC = level;

				if (NeedsIB)
				{
					// Inclusive bound: with ibDuration 60, a print exactly 60 minutes after
					// StartTime still counts toward the initial balance.
					if ((t - StartTime).TotalMinutes <= ibDuration)
					{
						// The initial balance is built from rounded closes, not from bar highs and
						// lows.
						IBLow = Math.Min(IBLow, c);
						IBHigh = Math.Max(IBHigh, c);

						// construct extension levels
						double ibSpread = IBHigh - IBLow;
						// Example: an IB of 100 to 104 gives a spread of 4, so Ex1 is 106/98, Ex2
						// 108/96, Ex3 110/94 and Ex4 112/92.
						double ibExt1 = ibSpread * 0.5d;  // 1/2
						IBHighEx1 = IBHigh + ibExt1;
						IBLowEx1  = IBLow - ibExt1;

						double ibExt2 = ibSpread;       // 1/1
						IBHighEx2 = IBHigh + ibExt2;
						IBLowEx2  = IBLow - ibExt2;

						double ibExt3 = ibSpread * 1.5d; // 3/2
						IBHighEx3 = IBHigh + ibExt3;
						IBLowEx3  = IBLow - ibExt3;

						double ibExt4 = ibSpread * 2d;  // 2/1
						IBHighEx4 = IBHigh + ibExt4;
						IBLowEx4  = IBLow - ibExt4;

						// Reset on each in-window print, so IsIBSet becomes true only from the
						// first print past the window.
						IsIBSet = false;
					}
					else if (!IsIBSet)
					{
						IsIBSet = true;
					}
				}

				// there's no need to measure ETH if RTH
				if (!IsRTH)
				{
					// Overnight extremes are taken from the bar's high and low rather than from
					// its close.
					ETHHigh = Math.Max(h, ETHHigh);
					ETHLow = Math.Min(l, ETHLow);
				}

				if (h > High)
				{
					High = h;
					avpPrintType = AVPPrintType.NewHigh;
				}

				// Checked after the high, so when one print sets both a new high and a new low the
				// result is NewLow.
				if (l < Low)
				{
					Low = l;
					avpPrintType = AVPPrintType.NewLow;
				}

				return avpPrintType;
			}

			/// <summary>
			/// Spreads a bar's volume evenly over every tick from lo to hi, then sends a
			/// zero-volume print at the close to set Last and record the close level.
			/// </summary>
			internal void AddBar(DateTime time, double open, double hi, double lo, double close, double volume)
			{
				double tickIncr = instrument.TickSize;
				// Example: lo 100, hi 101 and tick 0.25 give maxTicks 4 and five prices; a volume
				// of 1000 puts 200 at each price.
				int maxTicks = (int)Math.Round((hi - lo) / tickIncr);
				double prc = lo;
				// Integer division: any remainder of volume divided by the tick count goes to no
				// level, so 1003 still puts 200 at each of five prices.
				int prcVol = (int)(volume / (maxTicks + 1));
				// Each step rounds to tickDecimals, so accumulated floating error does not skip
				// the top tick or create keys that are nearly equal.
				while (prc <= hi)
				{
					AddPrint(open, hi, lo, prc, prcVol, time);
					prc = Math.Round(prc + tickIncr, tickDecimals);
				}

				// Zero volume leaves TotalVolume unchanged, but a close that is off the tick grid
				// still creates a new, empty level.
				AddPrint(open, hi, lo, close, 0, time);
			}
			
			/// <summary>
			/// Grows the value area outward from the VPOC one tick at a time, each time taking the
			/// neighbouring row with more volume, until the collected volume reaches TotalVolume
			/// times ValueAreaWidth.
			/// </summary>
			internal void SetValueArea()
			{
				// Cleared first, so returning early with no VPOC leaves IsVASet false.
				setValueArea = false;
				if (VPOC == null)
					return;

				VAHigh = VPOC.Price;
				VALow = VPOC.Price;

				double tickIncr = instrument.TickSize;
				// Example: TotalVolume 1000 and width 0.7 give a target of 700; from a VPOC of 300
				// with 150 above and 200 below, the row below is taken, making 500.
				double targetVol = TotalVolume * ValueAreaWidth;
				long curVol = VPOC.Volume;
				// Caps the loop at the number of ticks from Low to High inclusive: a range of 100
				// to 101 with tick 0.25 allows 5 passes.
				var levelCount = (int)Math.Round((High - Low) / tickIncr) + 1;

				AVLevel avHigh = null;
				AVLevel avLow = null;
				double plusPrice = Math.Round(VPOC.Price + tickIncr, tickDecimals);
				double minPrice = Math.Round(VPOC.Price - tickIncr, tickDecimals);
				// The target is checked at the top of each pass; if the passes run out before
				// either exit, setValueArea stays false.
				for (int l = 0; l < levelCount; l++)
				{
					if (curVol >= targetVol)
					{
						// have enough volume so break out of search
						setValueArea = true;
						break;
					}

					// TryGetValue sets its out argument to null when the price has no level, which
					// drives the branches below.
					Levels.TryGetValue(plusPrice, out avHigh);
					Levels.TryGetValue(minPrice, out avLow);

					// On equal volumes both sides advance together and both volumes are added.
					if (avHigh != null && avLow != null)
					{
						// both price levels exist so choose the bigger one and move it to the VA
						if (avHigh.Volume > avLow.Volume)
						{
							VAHigh = plusPrice;
							curVol += avHigh.Volume;
							plusPrice = Math.Round(plusPrice + tickIncr, tickDecimals);
						}
						else if (avHigh.Volume < avLow.Volume)
						{
							VALow = minPrice;
							curVol += avLow.Volume;
							minPrice = Math.Round(minPrice - tickIncr, tickDecimals);
						}
						else if (avHigh.Volume == avLow.Volume)
						{
							// both volumes are equal
							VAHigh = plusPrice;
							curVol += avHigh.Volume;
							plusPrice = Math.Round(plusPrice + tickIncr, tickDecimals);
							VALow = minPrice;
							curVol += avLow.Volume;
							minPrice = Math.Round(minPrice - tickIncr, tickDecimals);
						}
					}
					else if (avHigh != null && avLow == null)
					{
						VAHigh = plusPrice;
						curVol += avHigh.Volume;
						plusPrice = Math.Round(plusPrice + tickIncr, tickDecimals);
					}
					else if (avHigh == null && avLow != null)
					{
						VALow = minPrice;
						curVol += avLow.Volume;
						minPrice = Math.Round(minPrice - tickIncr, tickDecimals);
					}
					else if (avHigh == null && avLow == null)
					{
						// we've expanded the roof and the floor of the VA
						if (VAHigh < High || VALow > Low)
						{
							if (VAHigh < High)
							{
								VAHigh = plusPrice;
								plusPrice = Math.Round(plusPrice + tickIncr, tickDecimals);
							}
							if (VALow > Low)
							{
								VALow = minPrice;
								minPrice = Math.Round(minPrice - tickIncr, tickDecimals);
							}
							continue;
						}
						// stop our search for the VA, no more opportunity to find VAH and VAL
						setValueArea = true;
						break;
					}
				}
			}

			/// <summary>
			/// Half-open interval: a time equal to EndTime belongs to the next profile.
			/// </summary>
			internal bool HitTest(DateTime ts)
			{
				return ts >= StartTime && ts < EndTime;
			}

			/// <summary>
			/// Sets pivot levels from an earlier RTH profile and does nothing for a null or non-RTH
			/// source.
			/// </summary>
			internal void SetPivots(AVProfile fromProfile)
			{
				if (fromProfile == null || !fromProfile.IsRTH)
					return;

				// Example: High 110, Low 100 and Last 105 give PP 105, S1 100, R1 110, S2 95, R2
				// 115, S3 85 and R3 125.
				PP = (fromProfile.High + fromProfile.Low + fromProfile.Last) / 3d;
				S1 = (2d * PP) - fromProfile.High;
				R1 = (2d * PP) - fromProfile.Low;
				S2 = PP - (fromProfile.High - fromProfile.Low);
				R2 = PP + (fromProfile.High - fromProfile.Low);
				S3 = PP - (2d * (fromProfile.High - fromProfile.Low));
				R3 = PP + (2d * (fromProfile.High - fromProfile.Low));

				// NinjaTrader calculates their values on a per tick basis, so we need to
				// make sure our values round off to the nearest tick so that when we do fetch
				// the scale coordinates they're accurate
				PP = instrument.Round2TickSize(PP);
				// Rounding uses this profile's own instrument, so it must be set.
				S1 = instrument.Round2TickSize(S1);
				R1 = instrument.Round2TickSize(R1);
				S2 = instrument.Round2TickSize(S2);
				R2 = instrument.Round2TickSize(R2);
				S3 = instrument.Round2TickSize(S3);
				R3 = instrument.Round2TickSize(R3);

				ArePivotsSet = true;
			}

			#endregion

			#region ICloneable

			/// <summary>
			/// Makes a deep copy of the levels and SessionAverages; the instrument reference is
			/// shared with the source.
			/// </summary>
			public object Clone()
			{
				AVProfile clone = new AVProfile(AnchorBar, StartTime, EndTime, Open, TemplateName, tickDecimals, ValueAreaWidth);

				AVLevel avLevel = null;
				AVLevel avLevelClone = null;

				foreach (double price in Levels.Keys)
				{
					avLevel = Levels[price];
					avLevelClone = (AVLevel)avLevel.Clone();
					// Matched by reference, so the clone's VPOC points to its own copied level.
					if (avLevel == VPOC)
						clone.VPOC = avLevelClone;
					clone.Levels.Add(price, avLevelClone);
				}

				clone.EndBar = EndBar;
				clone.TotalVolume = TotalVolume;
				clone.SessionAverages = this.SessionAverages != null ? (SessionAverages)this.SessionAverages.Clone() : null;
				clone.VAHigh = this.VAHigh;
				clone.VALow = this.VALow;
				clone.setValueArea = setValueArea;
				// Set again because the constructor divides any width of 1 or more by 100; a width
				// of exactly 1 would otherwise turn into 0.01.
				clone.ValueAreaWidth = this.ValueAreaWidth;
				clone.High = this.High;
				clone.Low = this.Low;
				clone.Last = this.Last;
				clone.HalfGap = this.HalfGap;
				clone.LastClose = this.LastClose;
				clone.LastGap = this.LastGap;
				clone.ibDuration = this.ibDuration;
				clone.NeedsIB = this.NeedsIB;
				clone.IsIBSet = this.IsIBSet;
				clone.IBHigh = this.IBHigh;
				clone.IBLow = this.IBLow;
				clone.IBHighEx1 = this.IBHighEx1;
				clone.IBLowEx1 = this.IBLowEx1;
				clone.IBHighEx2 = this.IBHighEx2;
				clone.IBLowEx2 = this.IBLowEx2;
				clone.IBHighEx3 = this.IBHighEx3;
				clone.IBLowEx3 = this.IBLowEx3;
				clone.IBHighEx4 = this.IBHighEx4;
				clone.IBLowEx4 = this.IBLowEx4;
				clone.ETHHigh = this.ETHHigh;
				clone.ETHLow = this.ETHLow;
				clone.ArePivotsSet = this.ArePivotsSet;
				clone.PP = this.PP;
				clone.S1 = this.S1;
				clone.R1 = this.R1;
				clone.S2 = this.S2;
				clone.R2 = this.R2;
				clone.S3 = this.S3;
				clone.R3 = this.R3;

				clone.IsRTH = this.IsRTH;
				clone.IsVPOCNaked = this.IsVPOCNaked;
				clone.IsGapOpen = this.IsGapOpen;
				clone.IsFirstProfile = this.IsFirstProfile;
				clone.Composition = this.Composition;
				clone.instrument = instrument;

				return clone;
			}

			#endregion

			#region Properties

			/// <summary>
			/// True only after SetValueArea has finished a search and both bounds hold real prices.
			/// </summary>
			internal bool IsVASet
			{
				get { return setValueArea && VAHigh != double.MinValue && VALow != double.MaxValue; }
			}

			#endregion
		}

		#endregion
		
		#region AVPLevelRenderEventArgs

		/// <summary>
		/// One instance is filled anew for each row in Render, so a handler that keeps values must
		/// copy them.
		/// </summary>
		protected sealed class AVPLevelRenderEventArgs
		{
			#region Fields

			internal Graphics Graphics;
			internal System.Drawing.Rectangle Bounds;
			internal AVProfile Profile;
			internal AVLevel Level;
			internal double Price;
			internal float X;
			internal float Y;
			internal float TopY;
			internal float StartX;
			internal float EndX;
			internal float Width;
			internal float Height;
		
			#endregion

			#region Constructors

			internal AVPLevelRenderEventArgs()
			{
			}

			#endregion
		}

		#endregion
		
		#region AVProfileRenderer

		/// <summary>
		/// Draws one profile with the chosen direction, fill and visual style; its brush and pen
		/// are reused across draws and released in Dispose.
		/// </summary>
		protected sealed class AVProfileRenderer : IDisposable
		{
			#region Fields

			/// <summary>
			/// Raised after each row is drawn, with geometry in screen coordinates.
			/// </summary>
			internal event RenderLevelHandler RenderLevel;

			/// <summary>
			/// Left puts the profile's baseline at endX and grows rows leftward; Right puts it at
			/// startX and grows rows rightward.
			/// </summary>
			private AVPDirection direction = AVPDirection.Left;
			private AVPFillStyle fillStyle = AVPFillStyle.Solid;
			private AVPVisualStyle visualStyle;
			private Color barColor = Color.Empty;
			private Color vpocColor = Color.Empty;
			private Color vaColor = Color.Empty;
			/// <summary>
			/// Fill alpha for a row is minOpacity plus the row's volume share times the gap up to
			/// maxOpacity.
			/// </summary>
			private int minOpacity = 0;
			private int maxOpacity = 0;
			/// <summary>
			/// Shared by every fill and line; the color is set again before each use.
			/// </summary>
			private SolidBrush solidBrush;
			private Pen solidPen;
			private float lineWidth = 1f;
			private bool showValueArea = false;
			/// <summary>
			/// When true, hollow styles draw a vertical baseline covering the full price range.
			/// </summary>
			private bool closeOutline = true;
			private double tickSize;
			/// <summary>
			/// Reused buffers for the Modern hollow outline, cleared at the start of each Render.
			/// </summary>
			private List<PointF> outlinePoints;
			private List<PointF> outlineVAPoints;

			#endregion

			#region Constructors

			/// <summary>
			/// Chains to the base constructor, which creates the pen at the default width of 1,
			/// then applies the requested width to that pen.
			/// </summary>
			internal AVProfileRenderer(AVPDirection direction, AVPFillStyle fillStyle, AVPVisualStyle visualStyle,
				Color barColor, Color vpocColor, Color vaColor, bool showValueArea, int minOpacity, int maxOpacity,
				float lineWidth, bool closeOutline, double tickSize) : this(direction, fillStyle, visualStyle, 
				barColor, vpocColor, vaColor, showValueArea, minOpacity, maxOpacity, tickSize)
			{
				this.lineWidth = lineWidth;
				solidPen.Width = lineWidth;
				this.closeOutline = closeOutline;
			}

			internal AVProfileRenderer(AVPDirection direction, AVPFillStyle fillStyle, AVPVisualStyle visualStyle,
				Color barColor, Color vpocColor, Color vaColor, bool showValueArea, int minOpacity, int maxOpacity, double tickSize)
			{
				this.direction = direction;
				this.fillStyle = fillStyle;
				this.visualStyle = visualStyle;

				this.barColor = barColor;
				this.vpocColor = vpocColor;
				this.vaColor = vaColor;

				this.solidBrush = new SolidBrush(barColor);
				this.solidPen = new Pen(barColor, lineWidth);

				this.minOpacity = minOpacity;
				this.maxOpacity = maxOpacity;

				this.showValueArea = showValueArea;
				this.tickSize = tickSize;
				this.outlinePoints = new List<PointF>();
				this.outlineVAPoints = new List<PointF>();
			}

			#endregion

			#region Private methods

			/// <summary>
			/// Walks the rows from low to high price and joins each row's shape to the row below
			/// it. Every row reads profile.VPOC.Volume, so a profile with levels must have its VPOC
			/// set.
			/// </summary>
			internal void Render(AcmeVolumeProfileBase i, ChartControl chart, Graphics graphics, System.Drawing.Rectangle bounds,
				AVProfile profile, float startX, float endX, float maxWidth)
			{
				if (i == null || chart == null || graphics == null || profile == null)
					return;

				// The caller's modes are saved and restored in finally, even when an unsupported
				// style throws.
				SmoothingMode oldMode = graphics.SmoothingMode;
				graphics.SmoothingMode = SmoothingMode.HighQuality;

				System.Drawing.Text.TextRenderingHint oldTextMode = graphics.TextRenderingHint;
				graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				try
				{
                    // State carried over from the previous, lower row, so each polygon or join can
                    // connect the two rows.
                    float prevPow = 0f;
                    float prevXAreaLeft = 0f;
                    float prevLevelY = 0f;
                    float prevXFillWidth = 0f;
                    AVLevel prevAVLevel = null;
					AVPLevelRenderEventArgs levelArgs = new AVPLevelRenderEventArgs();

					float opacityRange = maxOpacity - minOpacity;
					// The lists are kept between calls, so points from the last render must go.
					if (outlinePoints.Count > 0)
						outlinePoints.Clear();
					if (outlineVAPoints.Count > 0)
						outlineVAPoints.Clear();
					
					foreach (AVLevel level in profile.Levels.Values)
					{
                        // get price
                        double price = level.Price;

						float pow = 0f;
						float xAreaLeft = 0f;
						float xFillWidth = 0f;
						GetXValues(profile, level, out xAreaLeft, out xFillWidth, out pow, startX, endX, maxWidth);

						float levelY = 0f;
						float levelTopY = 0f;
						float levelHeight = 0f;
						GetYValues(i, chart, price, out levelY, out levelTopY, out levelHeight);

						if (this.visualStyle == AVPVisualStyle.Modern)
						{
							if (this.fillStyle == AVPFillStyle.Solid)
							{
								// The lower bound is strict here because each Modern polygon spans
								// from the lower row up to this row, so the segment that ends at
								// VALow lies below the value area.
								Color solidColor = showValueArea && profile.IsVASet && price <= profile.VAHigh
									&& price > profile.VALow ? vaColor : barColor;

								// physicalX is the baseline; physicalFillX and physicalPrevFillX
								// are the tips of this row and the previous row.
								float physicalX = this.direction == AVPDirection.Left ? endX : startX;
								float physicalFillX = this.direction == AVPDirection.Left ? xAreaLeft : (startX + xFillWidth);
								float physicalPrevFillX = this.direction == AVPDirection.Left ? prevXAreaLeft : startX + prevXFillWidth;												
								float fillPow = 0f;
								PointF[] points = null;
								
								if (prevAVLevel != null)
								{
                                    // A quadrilateral from the baseline at this row to its tip,
                                    // down to the previous tip and back to the baseline; at the
                                    // top row the baseline corner moves up to the half-tick edge
                                    // to close the shape.
                                    points = new PointF[4] {
                                        new PointF(physicalX,
                                            price < profile.High ? levelY : levelTopY),
                                        new PointF(physicalFillX, levelY), 
                                        new PointF(physicalPrevFillX, prevLevelY),
                                        new PointF(physicalX, prevLevelY)
                                    };
									// Averaging the two rows' shares keeps the opacity of the
									// segment between them.
									fillPow = (pow + prevPow) / 2f; 
								}
								else
								{
									// The lowest row draws a triangle from its centre down to its
									// bottom half-tick edge; the fourth point repeats the third so
									// the array keeps four points.
									points = new PointF[4] {
										new PointF(physicalX, levelY), 
										new PointF(physicalFillX, levelY), 
                                        new PointF(physicalX, levelTopY + levelHeight),
                                        new PointF(physicalX, levelTopY + levelHeight)};
									fillPow = pow;
								}
								solidBrush.Color = AcmeColor.Create(minOpacity + (opacityRange * fillPow), solidColor);
								graphics.FillPolygon(solidBrush, points, FillMode.Winding);

								// overlay the VPOC
								if (prevAVLevel == profile.VPOC)
								{
									solidBrush.Color = AcmeColor.Create(maxOpacity, vpocColor);

									double priorPrice = prevAVLevel != null ? prevAVLevel.Price : level.Price;
									// Example: a VPOC at 100 with tick 0.25 puts the upper edge at
									// about 100.083.
									float vpocTopY = chart.GetYByValue(i, priorPrice + tickSize / 3d);

									// The tip of the mark sits a third of the way from the
									// previous tip toward the current one, matching the
									// third-of-a-tick height.
									float precisionWidth = (physicalFillX - physicalPrevFillX) / 3f;
                                    float precisionX = physicalPrevFillX + precisionWidth;

									points = new PointF[4] {
										new PointF(physicalX, price < profile.High ? vpocTopY : levelTopY),
										new PointF(precisionX, vpocTopY),
										new PointF(physicalPrevFillX, prevLevelY),
										new PointF(physicalX, prevLevelY)
									};

									graphics.FillPolygon(solidBrush, points, FillMode.Winding);
								}
								else if (level == profile.VPOC)
								{
									solidBrush.Color = AcmeColor.Create(maxOpacity, vpocColor);

									float vpocBottomY = chart.GetYByValue(i, price - tickSize / 3d);

									float precisionWidth = (physicalPrevFillX - physicalFillX) / 3f;
									float precisionX = physicalFillX + precisionWidth;

									points = new PointF[4] {
										new PointF(physicalX, price < profile.High ? levelY : levelTopY),
										new PointF(physicalFillX, levelY),
										new PointF(precisionX, vpocBottomY),
										new PointF(physicalX, vpocBottomY)
									};

									graphics.FillPolygon(solidBrush, points, FillMode.Winding);								
								}
							}
							else if (this.fillStyle == AVPFillStyle.Hollow)
							{
								float physicalX = this.direction == AVPDirection.Left ? endX : startX;
								float physicalFillX = this.direction == AVPDirection.Left ? xAreaLeft : (startX + xFillWidth);
								float physicalPrevFillX = this.direction == AVPDirection.Left ? prevXAreaLeft : startX + prevXFillWidth;
								
								// intercept for profile outlines
								if (prevAVLevel != null)
								{
									// attach fill 1/2 way
									outlinePoints.Add(new PointF(physicalFillX, levelY));

									// At the profile's high, the outline goes back to the baseline
									// at the top edge.
									if (price == profile.High)
									{
										// if this is high of the day, join origin
										if (this.direction == AVPDirection.Right)
											outlinePoints.Add(new PointF(startX, levelTopY));
										else if (this.direction == AVPDirection.Left)
											outlinePoints.Add(new PointF(endX, levelTopY));
									}
								}
								else
								{
									// start at origin
									outlinePoints.Add(new PointF(direction == AVPDirection.Left ? endX : startX, levelTopY + levelHeight));
								}
				
								// overlay the VPOC
								if (prevAVLevel == profile.VPOC)
								{
									solidBrush.Color = AcmeColor.Create(maxOpacity, vpocColor);

									double priorPrice = prevAVLevel != null ? prevAVLevel.Price : level.Price;
									float vpocTopY = chart.GetYByValue(i, priorPrice + tickSize / 3d);

									float precisionWidth = (physicalFillX - physicalPrevFillX) / 3f;
									float precisionX = physicalPrevFillX + precisionWidth;

									PointF[] points = new PointF[4] {
										new PointF(physicalX, price < profile.High ? vpocTopY : levelTopY),
										new PointF(precisionX, vpocTopY),
										new PointF(physicalPrevFillX, prevLevelY),
										new PointF(physicalX, prevLevelY)
									};
									graphics.FillPolygon(solidBrush, points, FillMode.Winding);
								}
								else if (level == profile.VPOC)
								{
									solidBrush.Color = AcmeColor.Create(maxOpacity, vpocColor);

									float vpocBottomY = chart.GetYByValue(i, price - tickSize / 3d);

									float precisionWidth = (physicalPrevFillX - physicalFillX) / 3f;
									float precisionX = physicalFillX + precisionWidth;

									PointF[] points = new PointF[4] {
										new PointF(physicalX, price < profile.High ? levelY : levelTopY),
										new PointF(physicalFillX, levelY),
										new PointF(precisionX, vpocBottomY),
										new PointF(physicalX, vpocBottomY)
									};
									graphics.FillPolygon(solidBrush, points, FillMode.Winding);
								}

								// intercept outline for VA
								if (showValueArea && profile.IsVASet &&
									price <= profile.VAHigh && price >= profile.VALow)
								{
									outlineVAPoints.Add(new PointF(physicalFillX, levelY));
								}
							}
						}
						else if (this.visualStyle == AVPVisualStyle.Classic)
						{
							if (this.fillStyle == AVPFillStyle.Solid)
							{
								Color solidColor = Color.Empty;
						
								// The VPOC row takes vpocColor over the value-area and bar
								// colours.
								if (level != profile.VPOC)
									solidColor = (showValueArea && profile.IsVASet && price <= profile.VAHigh
										&& price >= profile.VALow ? vaColor : barColor);
								else
									solidColor = vpocColor;

								solidBrush.Color = AcmeColor.Create(minOpacity + (opacityRange * pow), solidColor);
								graphics.FillRectangle(solidBrush, xAreaLeft, levelTopY, xFillWidth, levelHeight);
							}
							else if (this.fillStyle == AVPFillStyle.Hollow)
							{
								// Draws a stepped outline: a vertical edge at the row's tip, then
								// a horizontal join at its bottom edge to the previous row's tip.
								Color lineColor = Color.Empty;
								if (level != profile.VPOC)
									lineColor = showValueArea && profile.IsVASet && price <= profile.VAHigh
										&& price >= profile.VALow ? vaColor : barColor;
								else
									lineColor = vpocColor;

								Color classicColor = AcmeColor.Create(maxOpacity, lineColor);
								solidPen.Color = classicColor;

								// start at origin
								if (this.direction == AVPDirection.Right)
									graphics.DrawLine(solidPen, xAreaLeft + xFillWidth, levelTopY, xAreaLeft + xFillWidth, levelTopY + levelHeight);
								else if (this.direction == AVPDirection.Left)
									graphics.DrawLine(solidPen, xAreaLeft, levelTopY, xAreaLeft, levelTopY + levelHeight);

								// move up the level
								float offset = levelTopY + levelHeight;
								if (prevAVLevel != null)
								{
									// use special VPOC color if this is the VPOC level
									if (prevAVLevel == profile.VPOC)
										solidPen.Color = AcmeColor.Create(maxOpacity, vpocColor);

									// attach fill 1/2 way
									if (this.direction == AVPDirection.Right)
										graphics.DrawLine(solidPen, xAreaLeft + xFillWidth, offset, prevXAreaLeft + prevXFillWidth, offset);
									else if (this.direction == AVPDirection.Left)
										graphics.DrawLine(solidPen, xAreaLeft, offset, prevXAreaLeft, offset);

									// The top row also closes the outline across its top edge back
									// to the baseline.
									if (price == profile.High)
									{
										// if this is high of the day, join left to tip of triangle
										if (this.direction == AVPDirection.Right)
											graphics.DrawLine(solidPen, startX, levelTopY, xAreaLeft + xFillWidth, levelTopY);
										else if (this.direction == AVPDirection.Left)
											graphics.DrawLine(solidPen, xAreaLeft, levelTopY, endX, levelTopY);
									}
								}
								else if (prevAVLevel == null)
								{
									// start the line from the origin
									if (this.direction == AVPDirection.Right)
										graphics.DrawLine(solidPen, startX, offset, xAreaLeft + xFillWidth, offset);
									else if (this.direction == AVPDirection.Left)
										graphics.DrawLine(solidPen, xAreaLeft, offset, endX, offset);
								}

								// overlay the VPOC
								if (level == profile.VPOC)
								{
									solidBrush.Color = classicColor;
									graphics.FillRectangle(solidBrush, xAreaLeft, levelTopY, xFillWidth, levelHeight);
								}
							}
						}
						else
						{
							throw new InvalidOperationException("Unsupported style profile");
						}

						// The hook runs after the row's own shapes, so a handler can draw over
						// them.
						if (RenderLevel != null)
						{
							levelArgs.Graphics = graphics;
							levelArgs.Bounds = bounds;
							levelArgs.Profile = profile;
							levelArgs.Level = level;
							levelArgs.Price = price;
							levelArgs.X = xAreaLeft;
							levelArgs.Y = levelY;
							levelArgs.TopY = levelTopY;
							levelArgs.StartX = startX;
							levelArgs.EndX = endX;
							levelArgs.Width = xFillWidth;
							levelArgs.Height = levelHeight;

							RenderLevel(levelArgs);
						}
						// Stored after the hook so the next, higher row can join to this one.
						prevAVLevel = level;
						prevXAreaLeft = xAreaLeft;
						prevLevelY = levelY;
						prevXFillWidth = xFillWidth;
						prevPow = pow;
					}

					// finish out the profile
					if (this.fillStyle == AVPFillStyle.Hollow)
					{
						if (this.visualStyle == AVPVisualStyle.Modern)
						{
							PointF[] points = this.outlinePoints.ToArray();
							if (points != null && points.Length > 0)
							{
								Color penColor = AcmeColor.Create(maxOpacity, barColor);

								this.solidPen.Color = penColor;
								// A tension of 0.013 keeps the curve close to straight segments
								// between the tips.
								graphics.DrawCurve(solidPen, points, 0.013f);

								// overlay the VA outline
								if (this.showValueArea && outlineVAPoints.Count > 0)
								{
									this.solidPen.Color = AcmeColor.Create(maxOpacity, vaColor);
									graphics.DrawCurve(solidPen, outlineVAPoints.ToArray(), 0.013f);

									// restore the pen
									this.solidPen.Color = penColor;
								}

								// finish off the look of the silhouette
								if (closeOutline)
								{
									// bring it back home
									float physicalMaxY = chart.GetYByValue(i, profile.High + tickSize / 2d);
									float physicalMinY = chart.GetYByValue(i, profile.Low - tickSize / 2d);
									float physicalX = this.direction == AVPDirection.Left ? endX : startX;
									graphics.DrawLine(solidPen, physicalX, physicalMaxY, physicalX, physicalMinY);
								}
							}
						}
						else if (this.visualStyle == AVPVisualStyle.Classic)
						{
							// finish off the look of the silhouette
							if (closeOutline)
							{
								// bring it back home
								this.solidPen.Color = AcmeColor.Create(maxOpacity, barColor);
								float physicalMaxY = chart.GetYByValue(i, profile.High + tickSize / 2d);
								float physicalMinY = chart.GetYByValue(i, profile.Low - tickSize / 2d);
								float physicalX = this.direction == AVPDirection.Left ? endX : startX;
								graphics.DrawLine(this.solidPen, physicalX, physicalMaxY, physicalX, physicalMinY);
							}
						}
					}
				}
				finally
				{
					graphics.SmoothingMode = oldMode;
					graphics.TextRenderingHint = oldTextMode;
				}
			}

			/// <summary>
			/// pow is the row's volume over the VPOC's volume, between 0 and 1 because the VPOC
			/// holds the most volume. Example: 100 against 400 with maxWidth 200 gives a width of
			/// 50, and for Left a left edge of endX minus 50.
			/// </summary>
			private void GetXValues(AVProfile profile, AVLevel level, out float xAreaLeft, out float xFillWidth, out float pow,
				float startX, float endX, float maxWidth)
			{
				pow = level.Volume / (float)profile.VPOC.Volume;
				xFillWidth = pow * maxWidth;
				xAreaLeft = this.direction == AVPDirection.Left ? endX - xFillWidth : startX;
			}

			/// <summary>
			/// levelY is the price's centre line and the band spans half a tick on each side;
			/// screen y grows downward, so the height comes out positive.
			/// </summary>
			private void GetYValues(AcmeVolumeProfileBase i, ChartControl chart, double price, out float levelY, out float levelTopY, out float levelHeight)
			{
				levelY = chart.GetYByValue(i, price);
				levelTopY = chart.GetYByValue(i, price + tickSize / 2d);
				levelHeight = chart.GetYByValue(i, price - tickSize / 2d) - levelTopY;
			}

			#endregion

			#region Public Properties

			/// <summary>
			/// Only the setters clamp to zero or more; the constructor stores its arguments as
			/// given.
			/// </summary>
			internal int MinOpacity
			{
				get { return this.minOpacity; }
				set { minOpacity = Math.Max(0, value); }
			}

			internal int MaxOpacity
			{
				get { return this.maxOpacity; }
				set	{ maxOpacity = Math.Max(0, value); }
			}

			#endregion

			#region IDisposable

			/// <summary>
			/// Nulls the brush and pen after disposing them, so Render must not run after Dispose.
			/// </summary>
			public void Dispose()
			{
				if (solidBrush != null)
				{
					solidBrush.Dispose();
					solidBrush = null;
				}

				if (solidPen != null)
				{
					solidPen.Dispose();
					solidPen = null;
				}
			}

			#endregion
		}
		#endregion

		#region SessionAverages

		/// <summary>
		/// Stores averages from historical profiles
		/// </summary>
		protected sealed class SessionAverages : ICloneable
		{
			/// <summary>
			/// SessionRange counts levels minus one as CalculateAverages sets it, while IBRange is
			/// a price difference.
			/// </summary>
			internal double SessionRange;
			internal double IBRange;
			internal double Volume;

			internal SessionAverages(double sr, double ibr, double v)
			{
				SessionRange = sr;
				IBRange = ibr;
				Volume = v;
			}

			public object Clone()
			{
				return new SessionAverages(SessionRange, IBRange, Volume);
			}
		}

		#endregion
		
		#region Fields

		/// <summary>
		/// Volume of the forming series-1 bar already added in real time, used to turn cumulative
		/// bar volume into increments.
		/// </summary>
		protected long lastVolume = 0L;
		/// <summary>
		/// The profile that receives data from series 1; it stays null until a derived study
		/// assigns it, and while it is null bars are ignored.
		/// </summary>
		protected AVProfile current;
		/// <summary>
		/// Only Minute feeds data in OnBarUpdate.
		/// </summary>
		protected AVPDataType dataType = AVPDataType.Minute;
		protected AVPPrintType lastPrintType = AVPPrintType.InRange;
		protected AVPLabelDirection labelDirection = AVPLabelDirection.Profile;
		protected AVPLevelPriceStyle levelPriceStyle = AVPLevelPriceStyle.All;
		protected AVPVolumeAtPrice volumeAtPriceStyle = AVPVolumeAtPrice.Centered;        
        protected DashStyle lineStyle = DashStyle.Dash;
		protected bool showVolumeAtPrice = false;

		protected int lineOpacity = 128;
		protected float lineWidth = 1f;
		protected bool ignoreRightMargin = true;

		/// <summary>
		/// Given as a percentage; the AVProfile constructor converts values of 1 or more into
		/// fractions.
		/// </summary>
		protected float vaWidth = 68.2f;
		protected float labelFontSize = 8f;
		protected float summaryFontSize = 8f;
		/// <summary>
		/// RenderExtendedLineLabel reads summaryBrush, vpocGapPen and vpocGapBrush, so they must be
		/// assigned before it runs.
		/// </summary>
		protected SolidBrush summaryBrush;
		private SolidBrush levelBrush;
		private Pen levelPen;

		protected Pen vpocGapPen;
		protected SolidBrush vpocGapBrush;
		protected AVPDirection direction = AVPDirection.Left;

		protected StringFormat formatLeft;
		protected StringFormat formatRight;
		protected StringFormat formatCenter;

		/// <summary>
		/// -1 until OnStartUp derives it from TickSize.
		/// </summary>
		protected int tickDecimals = -1;

		protected Font breakdownFont;
		protected Font labelFont;

		/// <summary>
		/// Derived studies must set this true; otherwise the first bar shows a message and
		/// processing stops.
		/// </summary>
		protected bool subclassed = false;
		
		/// <summary>
		/// Zero makes OnBarUpdate return at once; L1Cache.Try receives it by reference.
		/// </summary>
		protected long refID = 0;
		/// <summary>
		/// Fonts use pixel units at the configured sizes, and all three string formats centre text
		/// vertically on a level's y.
		/// </summary>
		protected override void Initialize()
		{
			breakdownFont = new Font("Segoe UI Symbol", summaryFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
			labelFont = new Font("Segoe UI Symbol", labelFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
		
			formatRight = new StringFormat();
            formatRight.Alignment = StringAlignment.Far;
            formatRight.LineAlignment = StringAlignment.Center;
            formatRight.Trimming = StringTrimming.None;
		
			formatLeft = new StringFormat();
            formatLeft.LineAlignment = StringAlignment.Center;
            formatLeft.Alignment = StringAlignment.Near;
            formatLeft.Trimming = StringTrimming.None;

			formatCenter = new StringFormat();
			formatCenter.LineAlignment = StringAlignment.Center;
            formatCenter.Alignment = StringAlignment.Center;
            formatCenter.Trimming = StringTrimming.None;

			// Zero lets OnBarUpdate process data from the very first bar.
			BarsRequired = 0;

            Overlay = true;
		}
		
		protected override void OnStartUp()
		{
			L1Cache.Try(this, ref refID);

			levelBrush = new SolidBrush(Color.Empty);
			levelPen = new Pen(Color.Empty);
			levelPen.Width = lineWidth;
			levelPen.DashStyle = lineStyle;
			// Used by DrawProfileLevel's callers and profiles to round prices consistently with
			// TickSize.
			tickDecimals = AcmeUtils.DecimalsForTickSize(TickSize);
		}
		
		/// <summary>
		/// Frees only the resources made in OnStartUp; fonts, formats and the other brushes are
		/// left alone here.
		/// </summary>
		protected override void OnTermination()
		{
			if (levelBrush != null) {
				levelBrush.Dispose();
				levelBrush = null;
			}

			if (levelPen != null) {
				levelPen.Dispose();
				levelPen = null;
			}
		}
		
		protected override void OnBarUpdate()
		{
			if (refID == 0) {
				// invalid
				return;
			}
			else if (!this.Historical && CurrentBars[0] % 100 == 0)
			{
				// refresh periodically
				L1Cache.Try(this, ref refID);
			}

			if (BarsInProgress == 0 && CurrentBar == 0 && !subclassed)
			{
				// subclassing is wrong
				string msg = "Please remove the \"AcmeVolumeProfileBase\" study from your chart and add one of the regular Acme Volume Profile studies instead.";				
				DrawTextFixed("!AVBWrongIndicator!", msg, TextPosition.Center);
				Log(msg, Cbi.LogLevel.Alert);
				// forced invalid validation ID
				refID = 0;
				return;
			}

			// Series 1 carries the data; series 0 updates fall through without changing the
			// profile.
			if (BarsInProgress == 1)
			{
				if (this.Historical && current != null) {
					if (dataType == AVPDataType.Minute) {
						// Each finished historical bar is spread across its range by AddBar.
						current.AddBar(Times[1][0], Opens[1][0], Highs[1][0], Lows[1][0], Closes[1][0], Volumes[1][0]);
					}
				} else if (!this.Historical && current != null) {
					if (dataType == AVPDataType.Minute) {
						// Volumes[1][0] is cumulative within the forming bar, so each update adds
						// only the growth: 120 then 150 adds 120 and then 30. The reset on a new
						// bar lets its first update count in full.
						if (FirstTickOfBar)
							lastVolume = 0L;
						
						// calculate the correct volume based on MTF data
						long vol = (long)Volumes[1][0] - lastVolume;
						// lastPrintType is kept for derived studies to react to new highs or lows.
						if (current != null) lastPrintType = current.AddPrint(Opens[1][0], Highs[1][0], Lows[1][0], Closes[1][0], vol, Times[1][0]);
						lastVolume = (long)Volumes[1][0];
					}
				}
			}
		}
		
		/// <summary>
		/// Averages range, IB range and volume over up to period RTH profiles before index, walking
		/// backward. Example: index 5 with period 3 checks profiles 4, 3, 2, 1 and 0 until three
		/// RTH ones are found. profiles[0] must exist.
		/// </summary>
		protected SessionAverages CalculateAverages(IList<AVProfile> profiles, int index, int period)
		{
			// get averages
			if (index < 2)
				return new SessionAverages(profiles[0].Levels.Count - 1,
					profiles[0].IBHigh - profiles[0].IBLow,
					profiles[0].TotalVolume);
			
			double range = 0, ibRange = 0, volume = 0;
			int count = 0;
			AVProfile prof = null;
			int i = index; 
			while (i-- > 0)
			{
				// have we counted enough profiles?
				if (count >= period)
					break;

				prof = profiles[i]; 
				
				// only count RTH
				if (prof.IsRTH)
				{
					// Range is counted in rows, so a contiguous profile from 100 to 101 at tick
					// 0.25 contributes 4.
					range += prof.Levels.Count - 1;

					// Profiles whose IB was never set add nothing to ibRange but still count in
					// the divisor.
					if (prof.IBHigh != double.MinValue && prof.IBLow != double.MaxValue)
						ibRange += prof.IBHigh - prof.IBLow;
					
					volume += prof.TotalVolume;
					count++;
				}
			}

			// no RTH profile before this one: as with no history
			if (count == 0)
				return CalculateAverages(profiles, 0, period);

			return new SessionAverages(range / count, ibRange / count, volume / count);
		}

		#region Level Drawing

		/// <summary>
		/// Same as DrawProfileLevel at the price's own y, but with the alternate glyph arrows.
		/// </summary>
		protected void DrawProfileLevelSpecial(Graphics g, double price, Color color, string label, float sx, float ex, bool isCurrent)
		{
			DrawProfileLevel(g, price, color, label, sx, ex, 0f, ChartControl.GetYByValue(this, price), isCurrent, true, true);
		}

		/// <summary>
		/// The shorter overloads default to no profile width and the price's screen y, then forward
		/// to the full version.
		/// </summary>
		protected void DrawProfileLevel(Graphics g, double price, Color color, string label, float sx, float ex, bool isCurrent)
		{
			DrawProfileLevel(g, price, color, label, sx, ex, 0f, ChartControl.GetYByValue(this, price), isCurrent, true, false);
		}
		
		protected void DrawProfileLevel(Graphics g, double price, Color color, string label, float sx, float ex, bool isCurrent, bool withLine)
		{
			DrawProfileLevel(g, price, color, label, sx, ex, 0f, ChartControl.GetYByValue(this, price), isCurrent, withLine, false);
		}
		
		protected void DrawProfileLevel(Graphics g, double price, Color color, string label, float sx, float ex, float width, float y, bool isCurrent)
		{
			DrawProfileLevel(g, price, color, label, sx, ex, width, y, isCurrent, true, false);
		}
		
		protected void DrawProfileLevel(Graphics g, double price, Color color, string label, float sx, float ex, float width, float y, bool isCurrent, bool withLine)
		{
			DrawProfileLevel(g, price, color, label, sx, ex, width, y, isCurrent, withLine, false);
		}

		/// <summary>
		/// Draws an optional horizontal line from sx to ex, pulled back by width on the profile's
		/// side, then a label with an arrow pointing back at the line.
		/// </summary>
		protected void DrawProfileLevel(Graphics g, double price, Color color, string label, float sx, float ex, float width, float y, bool isCurrent, bool withLine, bool specialGlyph)
		{
			// A fully transparent colour skips the line but still draws the label.
			if (withLine && color.A > 0)
			{
				levelPen.Color = AcmeColor.Create(lineOpacity, color);
				if (direction == AVPDirection.Left)
					g.DrawLine(levelPen, sx, y, ex - width, y);
				else if (direction == AVPDirection.Right)
					g.DrawLine(levelPen, sx + width, y, ex, y);
			}

			string levelPrice = string.Empty;
			// With CurrentOnly, the price text shows only on the current profile's levels.
			if (this.levelPriceStyle == AVPLevelPriceStyle.All || (this.levelPriceStyle == AVPLevelPriceStyle.CurrentOnly && isCurrent == true))
				levelPrice = Instrument.MasterInstrument.FormatPrice(price);

			levelBrush.Color = color;

			AVPDirection dir = AVPDirection.Right;
			// Profile places the label on the side away from the profile's growth, so the text
			// does not cover the bars of the profile.
			if (labelDirection == AVPLabelDirection.Profile)
				dir = direction == AVPDirection.Left ? AVPDirection.Right : AVPDirection.Left;
			else if (labelDirection == AVPLabelDirection.Right)
				dir = AVPDirection.Right;
			else if (labelDirection == AVPLabelDirection.Left)
				dir = AVPDirection.Left;

			// draw label with arrow pointing to level
			if (dir == AVPDirection.Right)
			{
				// Right-side labels start at ex and run left-aligned outward; left-side labels end
				// at sx, aligned right.
				g.DrawString((specialGlyph ? " ❰ " : "◀ ") + label + " " + levelPrice, labelFont, levelBrush, ex, y, formatLeft);
			}
			else if (dir == AVPDirection.Left)
			{
				g.DrawString(levelPrice + " " + label + (specialGlyph ? " ❱ " : " ▶"), labelFont, levelBrush, sx, y, formatRight);
			}
		}

		#endregion
		
		/// <summary>
		/// Draws a price tag at the right edge of the chart, shaped as a pentagon pointing left and
		/// centred on the price's tick band. Its background is painted in the chart's back colour
		/// to hide the line behind it.
		/// </summary>
		protected void RenderExtendedLineLabel(Graphics graphics, System.Drawing.Rectangle bounds, double price, Color color)
		{
			string label = Instrument.MasterInstrument.FormatPrice(price);
			SizeF textLength = graphics.MeasureString(label, labelFont);
			float w = textLength.Width * 1.1f;
			float h = textLength.Height * 1.1f;
			// The left edge sits the tag's width, plus a quarter of the pen width, in from the
			// right bound, and further in by BarMarginRight unless ignoreRightMargin is set; the
			// int cast snaps it to a whole pixel.
			float sx = (int)(bounds.Right - (this.ignoreRightMargin ? 0 : ChartControl.BarMarginRight) - (w + vpocGapPen.Width / 4f));
			float up = ChartControl.GetYByValue(this, price + this.TickSize / 2d);
			float tickHeight = ChartControl.GetYByValue(this, price - TickSize / 2d) - up;

			// Text size is padded by 10%, and the box is centred on the middle of the price's tick
			// band.
			RectangleF rect = new RectangleF(sx, up + tickHeight / 2f - h / 2f, w, h);
            float xoffset = rect.Width * 0.1f;

            // The fifth point pushes out left by 10% of the width at mid-height, forming the
            // arrow.
            PointF[] points = new PointF[5]
            { 
				new PointF(rect.X, rect.Y),
				new PointF(rect.X + rect.Width, rect.Y),
				new PointF(rect.X + rect.Width, rect.Y + rect.Height),
				new PointF(rect.X, rect.Y + rect.Height),
				new PointF(rect.X - xoffset, rect.Y + rect.Height / 2f)
			};

			// erase the line behind the label
			vpocGapBrush.Color = ChartControl.BackColor;
			graphics.FillPolygon(vpocGapBrush, points);

			// draw the label
			vpocGapBrush.Color = summaryBrush.Color;
			graphics.DrawString(label, labelFont, vpocGapBrush, rect, formatCenter);

			// draw the enclosure
			vpocGapPen.Color = AcmeColor.Create(this.lineOpacity, color);
			graphics.DrawPolygon(vpocGapPen, points);
		}

		/// <summary>
		/// Returns a y below the given low price, since screen y grows downward, offset by the font
		/// size times rows but never less than 30 pixels: size 8 with 5 rows gives 40.
		/// </summary>
		protected float GetSummaryYPosition(double low, int rows)
		{
			return ChartControl.GetYByValue(this, low) + Math.Max(this.summaryFontSize * rows, 30);
		}
		#endregion
	}
}
