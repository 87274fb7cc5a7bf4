// NinjaTrader namespaces...
#region Using declarations
using System;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Design;
using NinjaTrader.Data;
#endregion

namespace NinjaTrader.Indicator {
	/// <summary>
	/// Session/daily Volume Profile indicator for NinjaTrader.
	/// </summary>
	[Description("")]
	public sealed class AcmeVolumeProfile : AcmeVolumeProfileBase	{
	
		#region variable declaration...
		/// <summary>
		/// Default field separator, exposed through FieldSeparatorString.
		/// </summary>
		private string fieldSeparator = AcmeUtils.FIELD_DELIMITER;
		private string exportFile;
		/// <summary>
		/// The export folder is the user's personal documents folder plus a fixed subfolder ending
		/// in a backslash. It is read-only through ExportProfileFolder.
		/// </summary>
		private string exportFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + 
			Path.DirectorySeparatorChar.ToString() + "AcmeVolumeProfile\\";
		
		/// <summary>
		/// These are maximum profile widths in pixels. They are passed to the renderer per profile
		/// and also size the developing profile in GetProfileEndX. For example, 75 × 1.34 = 100.5
		/// pixels past the last bar for an RTH session.
		/// </summary>
		private int		sessionMaxWidthRTH		= 75;
		private int		sessionMaxWidthETH		= 50;
		/// <summary>
		/// These opacity bounds (alpha values) are handed to the renderer. The maximum is also the
		/// alpha of the summary text brush.
		/// </summary>
		private int 	maxSessionOpacity		= 196;
		private int		minSessionOpacity		= 64;
		/// <summary>
		/// Initial balance length handed to every new profile's Initialize call. The IBDuration
		/// setter keeps it at 1 or more.
		/// </summary>
		private int		ibDuration				= 60;
		/// <summary>
		/// Number of sessions passed to CalculateAverages for the long summary. The
		/// SessionAveragesPeriod setter keeps it at 1 or more.
		/// </summary>
		private int		averagesPeriod			= 21;
		
		/// <summary>
		/// Start of the next RTH session. In split mode it is refreshed by ref each time a chart
		/// session opens, and it is compared with the bar time to decide when the RTH profile
		/// begins.
		/// </summary>
		private DateTime 	nextRTHBegin	= DateTime.Now;
		
		/// <summary>
		/// Decided once in OnStartUp. Split builds separate ETH and RTH profiles; Combined builds
		/// one profile per chart session.
		/// </summary>
		private SessionMode	sessionMode 	= SessionMode.Combined;
		
		private bool enableTemplateWarning	= true;
		private bool exportStatistics		= false;
		private bool exportInitialized		= false;
		private bool renderAll				= true;
		/// <summary>
		/// Stays true until the first Plot call finishes, because its finally block clears it.
		/// While true, Plot skips the viewport culling, and the extended open-gap and naked-VPOC
		/// lines and labels are not drawn.
		/// </summary>
		private bool isFirstRendering		= true;
		
		private Color volumeBarColor	= Color.WhiteSmoke;
		private Color valueBarColor		= Color.SteelBlue;
		private Color vahlColor			= Color.SteelBlue;
		private Color	hmlColor		= Color.LightGray;
		private Color vpocColor			= Color.Red;
		private Color	ibColor			= Color.Goldenrod;
		private Color	ibExColor		= Color.Gray;
		private Color	openColor		= Color.OrangeRed;
		private Color	onColor			= Color.SlateBlue;
		private Color ogColor			= Color.DeepSkyBlue;
		private Color	hgColor			= Color.Cyan;
		private Color summaryColor		= Color.White;
		private Color ydayHLColor		= Color.Gainsboro;
		private Color ydayCloseColor	= Color.Gainsboro;
		
		/// <summary>
		/// Profiles in creation order, appended by OnBarUpdate and never removed here. A profile's
		/// position in this list is the key used in nakedVPOCs and openGaps, and Plot relies on the
		/// order to stop at the first profile past the right edge.
		/// </summary>
		private List<AVProfile>	profiles;
		private AVPSummaryStyle 		summaryStyle		= AVPSummaryStyle.Long;
		private AVPFillStyle		fillStyle			= AVPFillStyle.Solid;
		
		private bool		showNextUpdate		= true;
		private bool		showSessionLevels	= true;
		private bool		showOpenGaps		= true;
		private bool		showOpenGapPrices	= true;
		private bool		showNakedVPOCs		= true;
		private bool		showNakedVPOCPrices	= true;
		private bool		showHLodLine		= true;
		private bool		showOvernightHL		= true;
		private bool		showYDAYValueArea	= true;
		private bool		showIBETH			= true;
		private bool		showYDAYHL			= true;
		private bool		showYDAYClose		= true;
		
		private bool 	inSessionAtStartup;	
		private Session 				barSession;
		private Session 				instrumentSession;
		private ProfileTerm				profileTerm 			= ProfileTerm.Session;
		private bool					combineSessionProfiles;
		private bool					isSingleBarSession		= false;
		
		/// <summary>
		/// RTH profiles whose VPOC or closing gap is still untouched, keyed by list index. Both
		/// dictionaries are filled and pruned during Plot, not during bar updates.
		/// </summary>
		private Dictionary<int, AVProfile>	nakedVPOCs;
		private Dictionary<int, AVProfile>	openGaps;
		
		private AVProfileRenderer 			renderer;
		private AVPIBExtensionDrawStyle extensionDrawStyle;
		private AVPVisualStyle	visualStyle;
		
		private AVPValueAreaDrawStyle	showValueAreaMarkers;
		
		private TextPosition	nextUpdatePosition	= TextPosition.BottomLeft;
		private bool showMidLine					= false;
		private bool showValueArea					= false;
		private AVPivotStyle pivotStyleRTH;
		
		private Color ppColor		= Color.White;
		private Color s1Color		= Color.DarkGreen;
		private Color r1Color		= Color.DarkBlue;
		private Color s2Color		= Color.DarkGreen;
		private Color r2Color		= Color.DarkBlue;
		private Color s3Color		= Color.DarkGreen;
		private Color r3Color		= Color.DarkBlue;
		
		private string newHighSound	= "AVP-NewHigh.wav";
		private string newLowSound	= "AVP-NewLow.wav";
		private string vpocShiftSound = "AVP-ShiftInVPOC.wav";
		#endregion
		
		#region NinjaTrader methods...
		/// <summary>
		/// Initialize the indicator instance. The Add() method can only be called from the Initialize() method.
		/// </summary>
		protected override void Initialize() {
			// Base initialization runs first. The Add of a 1-minute series of the same instrument
			// creates BarsInProgress 1, which is the series that actually builds the profiles.
			base.Initialize();
			subclassed = true;
			Add(Instrument.FullName, PeriodType.Minute, 1);
			
			// Plot 0 carries the current session VPOC price, which OnBarUpdate sets on the primary
			// series.
			Add(new Plot(Color.DarkRed, PlotStyle.Line, "VPOC"));
			Plots[0].Pen.DashStyle = DashStyle.Dash;
			
			profiles = new List<AVProfile>();
			nakedVPOCs = new Dictionary<int, AVProfile>();
			openGaps = new Dictionary<int, AVProfile>();
			
			// The pen and brush start with an empty color. Every draw assigns a real color to
			// vpocGapPen first, so the initial color is never used for drawing.
			vpocGapPen = new Pen(Color.Empty, lineWidth);
			vpocGapBrush = new SolidBrush(Color.Empty);
			
			// With BarsRequired at 0, updates begin at the first bar. With CalculateOnBarClose
			// false, updates run on every tick, so the developing profile follows live trading.
			BarsRequired				= 0;
			Overlay						= true;
			CalculateOnBarClose			= false;
			ZOrder						= -1;
		}

		protected override void OnStartUp() {
			base.OnStartUp();
			// ProfileTerm has only the Session member, so the profile term is always session
			// based.
			profileTerm = ProfileTerm.Session;
			CalculateOnBarClose		= false;
			// Two session templates are compared: the chart's, from the primary bars, and the
			// instrument's. The instrument session defines where RTH begins and ends.
			barSession				= BarsArray[0].Session;
			instrumentSession		= Instrument.MasterInstrument.Session;
			barSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);
			inSessionAtStartup		= instrumentSession.InSession(Time[0], Bars.Period, true, Bars.BarsType);
			
			// flag single-bar sessions if we're on minute bars...
			//
			if (Bars.BarsType.PeriodType == PeriodType.Minute) {
				// If the next chart session lasts no longer than one bar period, every session is
				// a single bar. For example, a 60-minute session on 60-minute bars gives 60 <= 60.
				// That flag shifts right-facing profiles by one bar space and stops level lines
				// from extending.
				DateTime nextBgn	= DateTime.Now;
				DateTime nextEnd	= DateTime.Now;
				barSession.GetNextBeginEnd(Time[0], ref nextBgn, ref nextEnd);
				if((nextEnd - nextBgn).TotalMinutes <= Bars.BarsType.Period.Value) { 
					isSingleBarSession = true;
				}
			}
			
			// split ETH and RTH profiles when the chart session is longer than the instrument session...
			//
			if (!combineSessionProfiles && !barSession.TemplateName.Equals(instrumentSession.TemplateName)) { 
				// Compares the lengths of the next session blocks. A chart template longer than
				// the instrument template, such as an overnight chart over a day-only instrument
				// session, gives Split. An equal or shorter one gives Combined.
				TimeSpan chartSessionBlock 			= barSession.NextEndTime 	- barSession.NextBeginTime;
				TimeSpan instrumentSessionBlock 	= instrumentSession.NextEndTime 	- instrumentSession.NextBeginTime;
				if (chartSessionBlock > instrumentSessionBlock) {
					sessionMode = SessionMode.Split;
				}
				else if ((chartSessionBlock == instrumentSessionBlock) || (instrumentSessionBlock > chartSessionBlock)) {
					sessionMode = SessionMode.Combined;
				}
			}
			else {
				sessionMode = SessionMode.Combined;
			}

			// A template whose name starts with "Default" triggers a centered warning text.
			// Profiles are still built.
			if (Bars.Session.TemplateName.StartsWith("Default")) { 
				DrawTextFixed("NoDefaultPlease", "Please select an appropriate session template for instrument " + 
					Instrument.FullName + " to view session profiles.\nYour current template (" + Bars.Session.TemplateName 
					+ ") does not provide the needed session start and end times.", TextPosition.Center);
			}
			
			// The renderer must exist before painting, because Plot draws nothing while it is
			// null.
			InitializeRendering();
		}
		
		protected override void OnTermination() {
			// The RenderLevel handler is detached before the renderer is disposed. Setting the
			// field to null makes any later Plot call skip rendering.
			if (renderer != null) {
				renderer.RenderLevel	-= OnRenderLevel;
				renderer.Dispose();
				renderer				= null;
			}
			
			// The summary brush, gap pen and gap brush are GDI+ objects owned by this indicator.
			// They are disposed here and nulled so they are not disposed twice.
			if (summaryBrush != null) {
				summaryBrush.Dispose();
				summaryBrush = null;
			}
			
			if (vpocGapPen != null) {
				vpocGapPen.Dispose();
				vpocGapPen = null;
			}
			
			if (vpocGapBrush != null) {
				vpocGapBrush.Dispose();
				vpocGapBrush = null;
			}
			
			base.OnTermination();
		}
		
		protected override void OnBarUpdate() {
			// The check uses the primary bar index, so it runs on every call, of either series,
			// while that index is a multiple of 100, starting at bar 0. While refID stays zero, no
			// profile is built and Plot draws nothing.
			if (CurrentBars[0] % 100 == 0) {
				L1Cache.Try (this, ref refID);
			}
			if (refID == 0) { 
				return;
			}
			
			// on the primary series, plot the VPOC of the current session profile...
			//
			if (BarsInProgress == 0) { 
				// On the primary series, the plot only mirrors the developing profile's VPOC. It
				// holds no value until the first profile exists.
				if (current != null && profileTerm == ProfileTerm.Session && showSessionLevels) { 
					Value.Set(current.VPOC.Price);
				}
			}
			else if (BarsInProgress == 1) { 
				// Profiles are anchored to the primary bar index even though the 1-minute series
				// drives them, because GetProfileX maps AnchorBar through BarsArray[0].
				int bar = CurrentBars[0];
				
				// separate ETH and RTH profiles...
				//
				if (sessionMode == SessionMode.Split) {
					DateTime time 		= Time[0];
					// A new chart session starts an ETH profile, once per bar thanks to
					// FirstTickOfBar. It ends at the earlier of the chart session end and the next
					// RTH begin. For example, a session from 17:00 to 16:00 with RTH at 08:30 ends
					// the ETH profile at 08:30.
					if (BarsArray[1].FirstBarOfSession && FirstTickOfBar) { 
						DateTime tNextEnd	= DateTime.Now;
						instrumentSession.GetNextBeginEnd(time, ref nextRTHBegin, ref tNextEnd);
						
						DateTime dNextBgn	= DateTime.Now;
						DateTime dNextEnd	= DateTime.Now;
						barSession.GetNextBeginEnd(time, ref dNextBgn, ref dNextEnd);
						
						DateTime next 		= (dNextEnd < nextRTHBegin ? dNextEnd : nextRTHBegin);
						AVProfile ethProfile = new AVProfile(bar, Time[0], next, 
							double.Epsilon, String.Empty, tickDecimals, vaWidth, null);
						ethProfile.Initialize(Instrument.MasterInstrument, false, ibDuration, Open[0], 
							(current != null && current.IsRTH ? current.Last : double.Epsilon));
						profiles.Add(ethProfile);
						
						// Historically, the finished profile gets its value area once here. Live
						// profiles are recalculated on every call further down.
						if (showValueArea && Historical && current != null) {
							current.SetValueArea();
						}
						
						current = ethProfile;
					}
					else if (Time[0] >= nextRTHBegin &&	current != null && !current.IsRTH && current.AnchorBar != bar) {
						DateTime rthBegin = DateTime.Now;
						DateTime nextRTHEnd = DateTime.Now;
						instrumentSession.GetNextBeginEnd(time, ref rthBegin, ref nextRTHEnd);

						AVProfile rthProfile = new AVProfile(bar, rthBegin, nextRTHEnd, 
							Double.Epsilon, String.Empty, tickDecimals, vaWidth, null);
						// This is called before rthProfile is added, so it returns the previous
						// RTH session, whose Last serves as the reference close.
						AVProfile lastRTH = FindLastRTH();
						// The overnight profile's ETH high and low are carried into the RTH
						// profile. Plot later draws them as ONH/ONL.
						rthProfile.Initialize(Instrument.MasterInstrument, true, ibDuration, Open[0], 
							lastRTH != null && lastRTH.IsRTH ? lastRTH.Last : double.Epsilon, current.ETHHigh, current.ETHLow);
						profiles.Add(rthProfile);
						
						if (showValueArea && Historical && current != null) {
							current.SetValueArea();
						}
						
						current	= rthProfile;
					}
					
					// This runs after current is switched, so this update is processed with the
					// new profile already in place.
					base.OnBarUpdate();
				}
				// combined...
				//
				else if (sessionMode == SessionMode.Combined) {
					// FirstBarOfSession stays true for every tick of that bar. The AnchorBar
					// comparison keeps one profile per session instead of one per tick.
					if (Bars.FirstBarOfSession) {
						if (current == null || current.AnchorBar != bar) { 
							DateTime begin		= DateTime.Now;
							DateTime end		= DateTime.Now;
							barSession.GetNextBeginEnd(Time[0], ref begin, ref end);
							AVProfile sessionProfile = new AVProfile(bar, begin, end, 
								Double.Epsilon, String.Empty, tickDecimals, vaWidth, null);
							// In combined mode the reference close is the previous profile's Last,
							// whatever its type.
							sessionProfile.Initialize(Instrument.MasterInstrument, true, ibDuration, Open[0], (current != null ? current.Last : Double.Epsilon));
							profiles.Add(sessionProfile);
							
							// calculate value area...
							//
							if (showValueArea && Historical && current != null) {
								current.SetValueArea();
							}
							
							current	= sessionProfile;
						}
					}
					
					base.OnBarUpdate();
				}
				
				// Value areas are recalculated on every live update. Historically they are
				// calculated only on the last bar of a session, which avoids repeating the work
				// for each bar.
				if (current != null && showValueArea) { 
					if (!Historical || BarsArray[1].LastBarOfSession) { 
						current.SetValueArea();
					}
				}
			}
		}
		
		// always finds the last RTH profile (excluding a developing profile), even if there is an ETH session in between...
		//
		private AVProfile FindLastRTH() {
			// Walks the list from the newest entry backward and stops at the first RTH profile. It
			// returns null when none exists, for example before the first RTH session.
			AVProfile lastRTH	= null;
			int j				= profiles.Count;
			AVProfile p;
			
			while (j-- > 0) { 
				p	= profiles[j];
				if (p.IsRTH) {
					lastRTH	= p;
					break;
				}
			}
			
			return lastRTH;
		}
		
		public override void Plot(Graphics graphics, Rectangle bounds, double min, double max) {
			// Nothing is painted until OnBarUpdate has obtained a nonzero refID.
			if (refID == 0) { 
				return;
			}
			if (current != null && renderer != null) {
				// Any exception during painting is logged as a warning instead of being thrown.
				// The finally block still clears isFirstRendering and calls base.Plot.
				try {
					AVProfile profile	= null;
					
					// The loop runs from oldest to newest. Index i is the dictionary key for
					// tracking, and it also defines "earlier" in the pruning tests below.
					for (int i = 0; i < profiles.Count; ++i) {
						float startX = 0, endX = 0;
						profile = profiles[i];
						
						// do not render profiles that are fully scrolled out of view...
						//
						if (!GetProfileX(profile, out startX, out endX)) {
							continue;
						}
						
						// do not render the profile beyond the chart bounds, or anchored to a bar that has not yet been painted, 
						// unless it's the developing profile (otherwise it will show on every new tick)...
						// NOTE: this is usually a repainting issue on the last bar of the chart and does not occur historically.
						//
						if (!isFirstRendering) {
							// Breaking is valid because profiles are chronological: once one
							// starts past the right edge, every later one does too. Profiles
							// anchored at or after the last painted bar also stop the loop, unless
							// the right margin is ignored.
							if (startX > bounds.Right || (!ignoreRightMargin && profile.AnchorBar >= LastBarIndexPainted)) {
								break;
							}
							else if (!renderAll && startX < 0) {
								continue;
							}
						}
						
						// evaluate open gaps and naked vpocs...
						//
						if (profile.IsRTH) {
							// add naked profiles for tracking...
							//
							if (profile.IsVPOCNaked && !nakedVPOCs.ContainsKey(i)) { 
								nakedVPOCs.Add(i, profile);
							}
							
							// add open gaps for tracking...
							//
							if (profile.IsGapOpen && !openGaps.ContainsKey(i)) { 
								openGaps.Add(i, profile);
							}
							
							// remove VPOCs that have now been visited since last RTH...
							//
							AVProfile p;
							// The keys are copied to an array first, because removing entries
							// while enumerating the dictionary's Keys would throw
							// InvalidOperationException.
							int[] keyArray		= new int[nakedVPOCs.Count];
							nakedVPOCs.Keys.CopyTo(keyArray, 0);
							double price;
							foreach (int k in keyArray) { 
								p		= nakedVPOCs[k];
								price	= p.VPOC.Price;
								// Only earlier profiles are cleared by this profile's range, and
								// this includes the developing session. For example, a VPOC at
								// 100.25 at index 3 becomes visited when the RTH profile at index
								// 5 trades from 99.50 to 101.00.
								if (k < i && price >= profile.Low && price <= profile.High) { 
									p.IsVPOCNaked	= false;
									nakedVPOCs.Remove(k);
								}
							}
							
							// remove gaps that have now been traded into...
							//
							AVProfile p2		= null;
							keyArray			= new int[openGaps.Count];
							openGaps.Keys.CopyTo(keyArray, 0);
							foreach (int k in keyArray) { 
								p2		= openGaps[k];
								// A gap closes when a later RTH profile's range contains the
								// earlier profile's closing price (Last). The same index-order
								// rule applies as for VPOCs.
								if (k < i && p2.Last >= profile.Low && p2.Last <= profile.High) { 
									p2.IsGapOpen	= false;
									openGaps.Remove(k);
								}
							}
						}
						// double.MinValue and double.MaxValue are sentinels meaning no overnight
						// high or low was recorded. In that case the ONH/ONL lines are skipped.
						if (showSessionLevels && showOvernightHL && profile.IsRTH && profile.ETHHigh != double.MinValue && profile.ETHLow != double.MaxValue) { 
							DrawProfileLevel(graphics, profile.ETHHigh, onColor, "ONH", startX, endX, (profile == current));
							DrawProfileLevel(graphics, profile.ETHLow, onColor, "ONL", startX, endX, (profile == current));
						}
						// render the profile at the current index...
						//
						renderer.Render(this, ChartControl, graphics, bounds, profile, startX, endX, (profile.IsRTH ? sessionMaxWidthRTH : sessionMaxWidthETH));
						
						// draw Current Session Open Gap line if enabled...
						//
						if (profile.IsRTH && showOpenGaps && profile.IsGapOpen && profile != current && !isFirstRendering) {
							float gapY = ChartControl.GetYByValue(this, profile.Last);
							vpocGapPen.Color = AcmeColor.Create(lineOpacity, ogColor);
							graphics.DrawLine(vpocGapPen, endX, gapY, bounds.Right - (ignoreRightMargin ? 0 : ChartControl.BarMarginRight), gapY);
							
							// for open gaps, print the center...
							//
							if (showOpenGapPrices) { 
								RenderExtendedLineLabel(graphics, bounds, profile.Last, ogColor);
							}
						}
						// overlay the volume breakdown and summary
						
						
						if (summaryStyle != AVPSummaryStyle.None) {
							DrawSummary(graphics, i, profile, startX, endX, bounds);
						}
					}
					
					// display a noncommercial message figuring up days left...
					//
					using (SolidBrush textBrush = new SolidBrush(ChartControl.AxisColor)) { 
						// refID is used as DateTime ticks. The days remaining are truncated toward
						// zero, and the message is measured so it sits right-aligned in the
						// bottom-right corner.
						TimeSpan remaining 	= new DateTime(refID) - DateTime.Now;
						int days 			= (int)remaining.TotalDays;
						string message 		= "Evaluation Edition - © " + DateTime.Now.Year + " Contoso Charting (" + days + " days remaining)";
						SizeF size			= graphics.MeasureString(message, ChartControl.Font);
						graphics.DrawString(message, ChartControl.Font, textBrush, bounds.Right - size.Width, bounds.Bottom - size.Height);
					}
				}
				catch (Exception ex) { 
					Log(ex.Message, LogLevel.Warning);
				}
				finally { 
					isFirstRendering = false;
					base.Plot(graphics, bounds, min, max);
				}
			}
		}
		
		private void InitializeRendering() {
				// Settings are passed to the renderer once, at startup, together with the tick
				// size used for its price levels.
				renderer = new AVProfileRenderer(
								direction, fillStyle, visualStyle, 
								volumeBarColor,
								vpocColor,
								valueBarColor,
								showValueArea,
								minSessionOpacity, maxSessionOpacity,
								lineWidth, true,
								TickSize);
				renderer.RenderLevel	+= OnRenderLevel;
				
				// The summary brush uses the maximum session opacity as its alpha.
				summaryBrush		= new SolidBrush(AcmeColor.Create(maxSessionOpacity, summaryColor));
		}
		
		private void OnRenderLevel(AVPLevelRenderEventArgs e) {
			AVProfile profile	= e.Profile;
			
			// draw the PoC...
			//
			if (e.Level == profile.VPOC && vpocColor.A > 0) {
				vpocGapPen.Color = AcmeColor.Create(lineOpacity, vpocColor);
				int rightAdj	= (ignoreRightMargin ? 0 : ChartControl.BarMarginRight);
				
				if (direction == AVPDirection.Left) {
					e.Graphics.DrawLine(vpocGapPen, e.StartX, e.Y, (showNakedVPOCs && profile.IsVPOCNaked && !isFirstRendering ? e.Bounds.Right - rightAdj : e.X), e.Y);
				}
				else if (direction == AVPDirection.Right) {
					e.Graphics.DrawLine(vpocGapPen, e.StartX, e.Y, (showNakedVPOCs && profile.IsVPOCNaked && !isFirstRendering? e.Bounds.Right - rightAdj : e.EndX), e.Y);
				}

				// show the price label only for extended naked VPOC lines...
				//
				if (showNakedVPOCPrices && showNakedVPOCs && !isFirstRendering && profile.IsVPOCNaked) { 
					RenderExtendedLineLabel(e.Graphics, e.Bounds, e.Price, vpocColor);
				}
			}
			
			if (showSessionLevels) {
				// VPOC...
				//
				if (e.Level == profile.VPOC) {
					// This condition reduces to "not drawn as a naked extension", so a VPOC is
					// labelled only once.
					if (!showNakedVPOCs || (showNakedVPOCs && !profile.IsVPOCNaked)) {
						DrawProfileLevel(e.Graphics, e.Price, vpocColor, "VPOC", e.StartX, e.EndX, e.Width, e.Y, 
							profile == current, false);
					}
				}
				
				// IBH/IBL...
				//
				if (profile.IsRTH || (!profile.IsRTH && showIBETH)) {
					// Levels are matched by exact price equality against the level currently being
					// rendered. A level is therefore drawn only when its price lands exactly on a
					// rendered price.
					if (e.Price == profile.IBHigh || e.Price == profile.IBLow) {
						string level			= (e.Price == e.Profile.IBHigh ? "H" : "L");
						DrawProfileLevel(e.Graphics, e.Price, ibColor, "IB" + level, e.StartX, e.EndX, e.Width, e.Y, 
							e.Profile == current, !isSingleBarSession);
					}
				}
				
				// VAH/VAL...
				//
				if (showValueArea && (showValueAreaMarkers != AVPValueAreaDrawStyle.None) && profile.IsVASet) {
					if (e.Price == profile.VAHigh || e.Price == profile.VALow) {
						// 'All' marks every profile. 'CurrentOnly' marks only the developing one.
						if (showValueAreaMarkers == AVPValueAreaDrawStyle.All
							|| (profile == current && showValueAreaMarkers == AVPValueAreaDrawStyle.CurrentOnly)) {
							string level	= (e.Price == e.Profile.VAHigh ? "H" : "L");
							DrawProfileLevel(e.Graphics, e.Price, valueBarColor, 
								"VA" + level, e.StartX, e.EndX, e.Width, e.Y, 
								e.Profile == current, !isSingleBarSession);
						}
					}
				}
				
				// Open...
				//
				if (e.Price == e.Profile.Open) {
					DrawProfileLevel(e.Graphics, e.Price, openColor, "Open", e.StartX, e.EndX, e.Width, e.Y, 
						e.Profile == current, !isSingleBarSession);
				}
				
				// HoD...
				//
				if (e.Price == profile.High && profile.IsRTH && profile.IsIBSet) {
					DrawProfileLevel(e.Graphics, e.Price, hmlColor, "HoD", e.StartX, e.EndX, e.Width, e.Y, 
						profile == current, showHLodLine && !isSingleBarSession);
				}
				
				// Mid...
				//
				double mid	= Instrument.MasterInstrument.Round2TickSize((profile.High + profile.Low) / 2);
				if (e.Price == mid) {
					DrawProfileLevel(e.Graphics, mid, hmlColor, "Mid", e.StartX, e.EndX, e.Width, e.Y, 
						profile == current, showMidLine && !isSingleBarSession);
				}
				
				// LoD...
				//
				if (e.Price == profile.Low && profile.IsRTH && profile.IsIBSet) {
					DrawProfileLevel(e.Graphics, e.Price, hmlColor, "LoD", e.StartX, e.EndX, e.Width, e.Y, 
						profile == current, showHLodLine && !isSingleBarSession);
				}
				
				// Closing print of RTH profile that is not the current session...
				//
				if (profile != current && profile.IsRTH && e.Price == profile.Last) {
					// A past RTH close already drawn as an open gap is not labelled again as
					// "Close".
					if (!showOpenGaps || (showOpenGaps && !profile.IsGapOpen)) {
						DrawProfileLevel(e.Graphics, profile.Last, ogColor, "Close", e.StartX, e.EndX, e.Width, e.Y, 
							false, false);
					}
				}
			}
		}
		
		private void DrawSummary(Graphics graphics, int index, AVProfile profile, 
			float startX, float endX, Rectangle bounds) {
			
			// Text is aligned toward the profile body. Left-facing profiles get right-aligned text
			// at their end x; right-facing ones get left-aligned text at their start x.
			StringFormat sf		= (direction == AVPDirection.Left ? formatRight : formatLeft);
			float x				= (direction == AVPDirection.Left ? endX : startX);
			string labelLong, labelShort;
			
			// ETH profiles always get the short summary, even when the Long style is chosen.
			if (summaryStyle == AVPSummaryStyle.Short || !profile.IsRTH) {
				labelShort			= String.Format("∑ {0}K\n↕{1:##0.00##}pts", 
					profile.TotalVolume / 1000, profile.High - profile.Low);
				graphics.DrawString(labelShort, breakdownFont, summaryBrush, x, GetSummaryYPosition(profile.Low, 2), sf);
				
				if (profileTerm != ProfileTerm.Session) {
					graphics.DrawString(GetLongTermLabel(profile), breakdownFont, summaryBrush, 
						x, ChartControl.GetYByValue(this, profile.High) - 30, sf);
				}
			}
			else if (summaryStyle == AVPSummaryStyle.Long && profile.IsRTH) {
				SessionAverages averages	= profile.SessionAverages;
				// Averages are cached on each finished profile. The developing profile recomputes
				// them on every paint because its own statistics are still changing.
				if (averages == null || profile == current) { 
					averages	= CalculateAverages(profiles, index, averagesPeriod);
					profile.SessionAverages	= averages;
				}
				// Dividing SessionRange by 1/TickSize multiplies it by the tick size, so the
				// average range is converted from ticks to points. For example, 40 ticks × 0.25 =
				// 10.00 points, and a 12.50-point session shows 125%.
				labelLong	= String.Format("∑ {0:#####} v {1:#####}K ({2:###}%)\n↕ {3:###.00##} v {4:###.00##}pts ({5:###}%)", 
								profile.TotalVolume / 1000,	
								averages.Volume / 1000, 
								profile.TotalVolume / averages.Volume * 100, 
								(profile.High - profile.Low), 
								Instrument.MasterInstrument.Round2TickSize(averages.SessionRange / (1 / TickSize)), 
								(profile.High - profile.Low) / (averages.SessionRange / (1 / TickSize)) * 100);
				// The IB line is added only when the IB high and low are no longer at their
				// sentinel values.
				if (profile.IBHigh != double.MinValue && profile.IBLow != double.MaxValue) { 				
					labelLong 	+= String.Format("\nIB {0:####.00##} v {1:####.00##}pts ({2:###}%)", 
									profile.IBHigh - profile.IBLow, 
									Instrument.MasterInstrument.Round2TickSize(averages.IBRange), 
									(profile.IBHigh - profile.IBLow) / averages.IBRange * 100);
				}
				graphics.DrawString(labelLong, breakdownFont, summaryBrush, x, GetSummaryYPosition(profile.Low, 4), sf);
				
				// label term profiles according to start/end date...
				//
				if (profileTerm != ProfileTerm.Session) {
					graphics.DrawString(GetLongTermLabel(profile), breakdownFont, summaryBrush, 
						x, ChartControl.GetYByValue(this, profile.High) - 30, sf);
				}
			}
		}
		
		/// <summary>
		/// "d" is the short date pattern of the current culture.
		/// </summary>
		private string GetLongTermLabel(AVProfile profile) { 
			return profile.StartTime.ToString("d") + " - " + profile.EndTime.ToString("d");
		}
		
		/// <summary>
		/// Walks backward from the entry before index and returns the nearest RTH profile that is
		/// not the developing one. It returns null if none exists.
		/// </summary>
		private AVProfile GetLastRTH(int index) {
			AVProfile ap	= null;
			int j			= index;
			
			while (j-- > 0) {
				ap	= profiles[j];
				if (ap.IsRTH && ap != current) { 
					return ap;
				}
			}

			return null;
		}
		
		private bool GetProfileX(AVProfile profile, out float startX, out float endX) {
			startX	= 0;
			endX	= 0;
			if (profile == null) {
				return false;
			}
			try { 
				// The chart throws ArgumentException for bar indexes it cannot map. That is
				// treated as off-chart, and the profile is skipped.
				startX = ChartControl.GetXByBarIdx(BarsArray[0], profile.AnchorBar);
			}
			catch (ArgumentException) { 
				return false;
			}
				
			// With one bar per session, a right-facing profile starts one bar space to the right.
			if (isSingleBarSession && profileTerm == ProfileTerm.Session && direction == AVPDirection.Right) { 
				startX = startX + ChartControl.BarSpace;
			}
			endX = GetProfileEndX(profile);
			return true;
		}
		
		private float GetProfileEndX(AVProfile profile) {
			// A finished profile ends at its session end time. The developing profile ends 1.34 ×
			// its maximum width past the latest bar, but never beyond its session end.
			return (current != profile ? ChartControl.GetXByTime(profile.EndTime) : 
				Math.Min(ChartControl.GetXByTime(Time[0]) + (profile.IsRTH ? sessionMaxWidthRTH : sessionMaxWidthETH) * 1.34f, 
					ChartControl.GetXByTime(current.EndTime)));
		}
		#endregion

		#region Properties

		[Category("Parameters"), Gui.Design.DisplayName("1. Profile - Session Averages Period"),
		Description(	"The number of RTH day sessions used to calculate the averages displayed in the session summary.")]
		public int SessionAveragesPeriod {
			get { return averagesPeriod; }
			// Every numeric setter below clamps to a lower bound, so persisted or typed values
			// below it are raised.
			set { averagesPeriod = Math.Max(1, value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("1. Profile - Max Width, ETH"),
		Description("Maximum width (in pixels) of the ETH session profile.")]
		public int SessionMaxWidthETH {
			get { return sessionMaxWidthETH; }
			set { sessionMaxWidthETH = Math.Max(1, value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("1. Profile - Max Width, RTH"),
		Description("Maximum width (in pixels) of the RTH session profile.")]
		public int SessionMaxWidthRTH {
			get { return sessionMaxWidthRTH; }
			set { sessionMaxWidthRTH = Math.Max(1, value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("1. Profile - Opacity, Maximum"),
		Description("Maximum opacity of a volume bar. Valid range is 0 to 255.")]
		public int SessionOpacityMax {
			get { return maxSessionOpacity; }
			set { maxSessionOpacity = Math.Max(0, value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("1. Profile - Opacity, Minimum"),
		Description("Minumum opacity of a volume bar. Valid range is 0 to 255.")]
		public int SessionOpacityMin {
			get { return minSessionOpacity; }
			set { minSessionOpacity = Math.Max(0, value); }
		}

		[Category("Parameters"), Gui.Design.DisplayName("1. Profile - Render All"),
		Description("This is an optimization setting. If true, all sessions that are loaded on a chart are rendered whether "
						+ "showing or scrolled out of view. If false, only the sessions in the "
						+ "visible chart area are drawn. This can impact the open gap and naked VPOC lines. If a profile has a "
						+ "gap or naked VPOC and it is off screen, the extended line won't be drawn. Set to true if open gaps and "
						+ "naked VPOCs are important to you.")]
		public bool RenderAll {
			get { return renderAll; }
			set { renderAll = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("1. Profile - Style, Visual"),
		Description("Set to 'Classic' to display a regular histogram or 'Modern' to display a sleeker, crisper profile "
						+ "with no loss of resolution.")]
		public AVPVisualStyle VisualStyle {
			get { return visualStyle; }
			set { visualStyle = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("1. Profile - Style, Fill"),
		Description("The style of the profile, filled or outlined.")]
		public AVPFillStyle FillStyle {
			get { return fillStyle; }
			set { fillStyle = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("1. Profile - Combine ETH + RTH"),
		Description("If true, this will combine the ETH and RTH profiles if using an ETH session template on your chart. Set to "
						+ "false to allow separate ETH and RTH profiles.")]
		public bool CombineSessionProfiles {
			get { return combineSessionProfiles; }
			set { combineSessionProfiles = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Levels, Session"),
		Description("Set true show all session profile levels, false to hide all.")]
		public bool ShowSessionLevels {
			get { return showSessionLevels; }
			set { showSessionLevels = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Open Gaps"),
		Description("Set true to show open gaps, based on the RTH close. Note that this "
						+ "parameter is affected by the 'Render All' setting.")]
		public bool ShowOpenGaps {
			get { return showOpenGaps; }
			set { showOpenGaps = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Open Gaps, Price Labels"),
		Description("Set true to show open gap price labels, if open gaps are shown.")]
		public bool ShowOpenGapPrices {
			get { return showOpenGapPrices; }
			set { showOpenGapPrices = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Naked VPOCs"),
		Description("Set true to show naked VPOCs, based on the RTH "
						+ "session. Note that this parameter is affected by the 'Render All' setting.")]
		public bool ShowNakedVPOCs {
			get { return showNakedVPOCs; }
			set { showNakedVPOCs = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Naked VPOCs, Price Labels"),
		Description("Set true to show naked VPOCs price labels, if naked VPOCs are shown.")]
		public bool ShowNakedVPOCPrices {
			get { return showNakedVPOCPrices; }
			set { showNakedVPOCPrices = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Profile Midline"),
		Description("Set true to draw a session level line at the profile midpoint, false to hide.")]
		public bool ShowMidLine {
			get { return showMidLine; }
			set { showMidLine = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Profile HoD/LoD Lines"),
		Description("Set true to draw a session level lines at the profile high and low, false to hide.")]
		public bool ShowHLoDLine {
			get { return showHLodLine; }
			set { showHLodLine = value; }
		}

		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Value Area"),
		Description("Set to true to show the profile value area, false to hide.")]
		public bool ShowValueArea {
			get { return showValueArea; }
			set { showValueArea = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Value Area, Level Lines"),
		Description("Set to 'All' to display the value area level lines on all profiles, 'CurrentOnly' to display only "
						+ "on the developing profile or 'None' to hide altogether. This setting is ignored if value "
						+ "areas are not shown.")]
		public AVPValueAreaDrawStyle ShowValueAreaMarker {
			get { return showValueAreaMarkers; }
			set { showValueAreaMarkers = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("3. Show - Overnight H/L"),
		Description("Set to true to show the overnight (ETH) high and low on the next RTH session.")]
		public bool ShowOvernightHL {
			get { return showOvernightHL; }
			set { showOvernightHL = value; }
		}
		
		[Browsable(false)]
		public bool ShowYDAYHL {
			get { return showYDAYHL; }
			set { showYDAYHL = value; }
		}
		
		[Browsable(false)]
		public bool ShowYDAYClose {
			get { return showYDAYClose; }
			set { showYDAYClose = value; }
		}
		
		[Browsable(false)]
		public bool ShowYDAYValueArea {
			get { return showYDAYValueArea; }
			set { showYDAYValueArea = value; }
		}
		
		[Browsable(false)]
		public bool ShowIBETH {
			get { return showIBETH; }
			set { showIBETH = value; }
		}
		
		[Browsable(false)]
		public AVPIBExtensionDrawStyle ExtensionDrawStyle {
			get { return extensionDrawStyle; }
			set { extensionDrawStyle = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Ignore Right Margin"),
		Description("Set to true to allow extended price levels such as naked VPOCs and open gaps to extend "
						+ "all the way to the right side of the chart, even if the right margin value is "
						+ "set to a value greater than zero.")]
		public bool IgnoreRightMargin {
			get { return ignoreRightMargin; }
			set { ignoreRightMargin = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Labels, Level Prices"),
		Description("Set to 'All' to display the prices next to the level markers such as IBH, IBL, ONL, etc. "
						+ "Set to 'CurrentOnly' to display prices only on the current profile and None for no prices at all.")]
		public AVPLevelPriceStyle LevelPriceStyle {
			get { return levelPriceStyle; }
			set { levelPriceStyle = value; }
		}
		
		[Browsable(false)]
		public AVPVolumeAtPrice VolumeAtPriceStyle {
			get { return volumeAtPriceStyle; }
			set { volumeAtPriceStyle = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Labels, Font Size"),
		Description("Sets the size (in pixels) of the font used to create the session level labels.")]
		public float LabelFontSize {
			get { return labelFontSize; }
			set { labelFontSize = Math.Max(1, value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Profile, Labels, Attach To"),
		Description("When set to 'SameAsProfile', the labels will follow the profile direction. However, "
						+ "the attachment can be controlled independently. By setting to 'Left', session "
						+ "level labels will be anchored to the left or session open, when 'Right' they "
						+ "will be anchored at the session end. ")]
		public AVPLabelDirection LabelDirection {
			get { return labelDirection; }
			set { labelDirection = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Profile, Summary, Font Size"),
		Description("Sets the size (in pixels) of the font used to create the profile summaries")]
		public float SummaryFontSize {
			get { return summaryFontSize; }
			set { summaryFontSize = Math.Max(1, value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Profile, Summary"),
		Description("Set to 'Long' to display the long summary (RTH session only), 'Short' to display "
						+ "short sumnmary on all session and 'None' to hide all summaries.")]
		public AVPSummaryStyle SummaryStyle {
			get { return summaryStyle; }
			set { summaryStyle = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Profile, Direction"),
		Description("When set to 'Left' profiles will be anchored to the close of the session and "
						+ "face the open, when 'Right' they will be anchored at the open and face the close. ")]
		public AVPDirection Direction {
			get { return direction; }
			set { direction = value; }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Line Width"),
		Description("This sets the width (in pixels) of the profile level lines.")]
		public float SessionLineWidth {
			get { return lineWidth; }
			set { lineWidth = Math.Max(1, value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Line Opacity"),
		Description("Opacity of a session level lines such as IBH, IBL, Open, etc. Valid range is 0 to 255.")]
		public int SessionLineOpacity {
			get { return lineOpacity; }
			set { lineOpacity = Math.Max(0, value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("2. Style - Line Style"),
		Description("The style of the session level lines, such as IB, Open, Value Area, etc.")]
		public DashStyle LineStyle {
			get { return lineStyle; }
			set { lineStyle = value; }
		}

		[Category("Parameters"), Gui.Design.DisplayName("0. Color - Profile Summary"),
		Description("The color of the session profile summary.")]
		public Color SummaryColorColor {
			get { return summaryColor; }
			set { summaryColor = value; }
		}
		/// <summary>
		/// Each hidden string property mirrors a color as text for settings persistence. The
		/// visible Color property is the one edited in the grid.
		/// </summary>
		[Browsable(false)]
		public string SummaryColorSerialize {
			get { return SerializableColor.ToString(summaryColor); }
			set { summaryColor = SerializableColor.FromString(value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("0. Color - Volume Bar"),
		Description("The color of a regular profile volume bar.")]
		public Color VolumeBarColor {
			get { return volumeBarColor; }
			set { volumeBarColor = value; }
		}
		[Browsable(false)]
		public string VolumeBarColorSerialize {
			get { return SerializableColor.ToString(volumeBarColor); }
			set { volumeBarColor = SerializableColor.FromString(value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("0. Color - VPOC Bar"),
		Description("The color of the VPOC profile volume bar.")]
		public Color VPOCColor {
			get { return vpocColor; }
			set { vpocColor = value; }
		}
		[Browsable(false)]
		public string VPOCColorSerialize {
			get { return SerializableColor.ToString(vpocColor); }
			set { vpocColor = SerializableColor.FromString(value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("0. Color - Initial Balance"),
		Description("The color of the initial balance high (IBH) and low (IBL) levels.")]
		public Color InitialBalanceColor {
			get { return ibColor; }
			set { ibColor = value; }
		}
		[Browsable(false)]
		public string InitialBalanceColorSerialize {
			get { return SerializableColor.ToString(ibColor); }
			set { ibColor = SerializableColor.FromString(value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("0. Color - Opening Print"),
		Description("The color of the opening print level.")]
		public Color OpenColor {
			get { return openColor; }
			set { openColor = value; }
		}
		[Browsable(false)]
		public string OpenColorSerialize {
			get { return SerializableColor.ToString(openColor); }
			set { openColor = SerializableColor.FromString(value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("0. Color - Overnight H/L"),
		Description("The color of the overnight (ON) high and low levels.")]
		public Color OvernightColor {
			get { return onColor; }
			set { onColor = value; }
		}
		[Browsable(false)]
		public string OvernightColorSerialize {
			get { return SerializableColor.ToString(onColor); }
			set { onColor = SerializableColor.FromString(value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("0. Color - Closing Print/Open Gap"),
		Description("The color of the session closing price and open gap lines.")]
		public Color OpenGapColor {
			get { return ogColor; }
			set { ogColor = value; }
		}
		[Browsable(false)]
		public string OpenGapColorSerialize {
			get { return SerializableColor.ToString(ogColor); }
			set { ogColor = SerializableColor.FromString(value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("0. Color - HoD/Mid/LoD"),
		Description("The color high, midpoint and low-of-day session levels.")]
		public Color HiMidLoColor {
			get { return hmlColor; }
			set { hmlColor = value; }
		}
		[Browsable(false)]
		public string HiMidLoColorSerialize {
			get { return SerializableColor.ToString(hmlColor); }
			set { hmlColor = SerializableColor.FromString(value); }
		}
		
		[Category("Parameters"), Gui.Design.DisplayName("0. Color - Initial Balance Extensions"),
		Description("The color of the initial balance extensions, if displayed.")]
		public Color IBExColor {
			get { return ibExColor; }
			set { ibExColor = value; }
		}
		[Browsable(false)]
		public string IBExColorSerialize {
			get { return SerializableColor.ToString(ibExColor); }
			set { ibExColor = SerializableColor.FromString(value); }
		}
				
		[Category("Parameters"), Gui.Design.DisplayName("0. Color - Value Area"),
		Description("The color of the profile value area.")]
		public Color ValueAreaColor {
			get { return valueBarColor; }
			set { valueBarColor = value; }
		}
		[Browsable(false)]
		public string ValueAreaColorSerialize {
			get { return SerializableColor.ToString(valueBarColor); }
			set { valueBarColor = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color YdayHLColor  {
			get { return ydayHLColor;}
			set { ydayHLColor = value;}
		}
		[Browsable(false)]
		public string YdayHLColorSerialize  {
			get { return SerializableColor.ToString(ydayHLColor); }
			set { ydayHLColor = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color YdayCloseColor  {
			get { return ydayCloseColor;}
			set { ydayCloseColor = value;}
		}
		[Browsable(false)]
		public string YdayCloseColorSerialize  {
			get { return SerializableColor.ToString(ydayCloseColor); }
			set { ydayCloseColor = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color ValueAreaYdayHiLoColor  {
			get { return vahlColor;}
			set { vahlColor = value;}
		}
		[Browsable(false)]
		public string ValueAreaYdayHiLoColorSerialize  {
			get { return SerializableColor.ToString(vahlColor); }
			set { vahlColor = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color HalfGapColor  {
			get { return hgColor;}
			set { hgColor = value;}
		}
		[Browsable(false)]
		public string HalfGapColorSerialize  {
			get { return SerializableColor.ToString(hgColor); }
			set { hgColor = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public int IBDuration {
			get { return ibDuration; }
			set { ibDuration = Math.Max(1, value); }
		}
		
		[Browsable(false)]
		public AVPDataType ProfileDataType {
			get { return dataType; }
			set { dataType = value; }
		}
		
		[Browsable(false)]
		public float ValueAreaWidth {
			get { return vaWidth; }
			// Clamped to the range 1 to 99. For example, 120 becomes 99 and 0 becomes 1.
			set { vaWidth = Math.Min(Math.Max(1, value), 99); }
		}
		
		[Browsable(false)]
		public AVPivotStyle RTHPivotStyle {
			get { return pivotStyleRTH; }
			set { pivotStyleRTH	= value; }
		}
		
		[Browsable(false)]
		public Color PPColor {
			get { return ppColor; }
			set { ppColor = value; }
		}
		[Browsable(false)]
		public string PPColorSerialize {
			get { return SerializableColor.ToString(ppColor); }
			set { ppColor = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color S1Color {
			get { return s1Color; }
			set { s1Color = value; }
		}
		[Browsable(false)]
		public string S1ColorSerialize {
			get { return SerializableColor.ToString(s1Color); }
			set { s1Color = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color R1Color {
			get { return r1Color; }
			set { r1Color = value; }
		}
		[Browsable(false)]
		public string R1ColorSerialize {
			get { return SerializableColor.ToString(r1Color); }
			set { r1Color = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color S2Color {
			get { return s2Color; }
			set { s2Color = value; }
		}
		[Browsable(false)]
		public string S2ColorSerialize {
			get { return SerializableColor.ToString(s2Color); }
			set { s2Color = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color R2Color {
			get { return r2Color; }
			set { r2Color = value; }
		}
		[Browsable(false)]
		public string R2ColorSerialize {
			get { return SerializableColor.ToString(r2Color); }
			set { r2Color = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color S3Color {
			get { return s3Color; }
			set { s3Color = value; }
		}
		[Browsable(false)]
		public string S3ColorSerialize {
			get { return SerializableColor.ToString(s3Color); }
			set { s3Color = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public Color R3Color {
			get { return r3Color; }
			set { r3Color = value; }
		}
		[Browsable(false)]
		public string R3ColorSerialize {
			get { return SerializableColor.ToString(r3Color); }
			set { r3Color = SerializableColor.FromString(value); }
		}
	
		[Browsable(false)]
		public string NewHighSound {
			get { return newHighSound; }
			set { newHighSound = value; }
		}
		
		[Browsable(false)]
		public string NewLowSound {
			get { return newLowSound; }
			set { newLowSound = value; }
		}
		
		[Browsable(false)]
		public string VPOCShiftSound {
			get { return vpocShiftSound; }
			set { vpocShiftSound = value; }
		}
		
		[Browsable(false)]
		public bool ShowNextUpdate {
			get { return showNextUpdate; }
			set { showNextUpdate = value; }
		}
		
		[Browsable(false)]
		public TextPosition NextUpdatePosition {
			get { return nextUpdatePosition; }
			set { nextUpdatePosition = value; }
		}
		
		[Browsable(false)]
		public bool EnableTemplateWarning {
			get { return enableTemplateWarning; }
			set { enableTemplateWarning	= value; }
		}
		
		[Browsable(false)]
		public bool ExportProfileStatistics {
			get { return exportStatistics; }
			set { exportStatistics = value; }
		}
		
		[Browsable(false)]
		public string ExportProfileFolder {
			get { return exportFolder; }
		}
		
		[Browsable(false)]
		public string FieldSeparatorString {
			get { return fieldSeparator; }
			set { fieldSeparator = value; }
		}
		#endregion
		
		/// <summary>
		/// XmlIgnore keeps this computed value out of saved settings.
		/// </summary>
		[XmlIgnore()]
		[Category("Contoso Charting")]
		[Description("The version of this indicator or study.")]
		public string Version { get { return AcmeVersion.ForType(GetType()); } }
		
		private enum ProfileTerm {
			Session = 0
		}
		
		/// <summary>
		/// Chosen in OnStartUp and read on every secondary-series update.
		/// </summary>
		private enum SessionMode {
			Split = 0,
			Combined = 1
		}
	}
}
