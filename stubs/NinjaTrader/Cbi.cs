// Stand-in for NinjaTrader 7 (NinjaTrader.Cbi): only the members the project's files call.
using System;
using System.Globalization;
using System.IO;
using NinjaTrader.Data;

namespace NinjaTrader.Cbi
{
	public enum LogLevel
	{
		Information,
		Warning,
		Alert,
		Error
	}

	public static class Core
	{
		/// <summary>
		/// The platform's user data folder, ending in a separator.
		/// </summary>
		public static string UserDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NinjaTrader 7") + Path.DirectorySeparatorChar;
	}

	public class MasterInstrument
	{
		public MasterInstrument(double tickSize, Session session)
		{
			TickSize = tickSize;
			Session = session;
		}

		public double TickSize { get; private set; }

		public Session Session { get; private set; }

		public double Round2TickSize(double price)
		{
			return Math.Round(Math.Round(price / TickSize) * TickSize, Decimals);
		}

		public string FormatPrice(double price)
		{
			return price.ToString("F" + Decimals);
		}

		private int Decimals
		{
			get
			{
				string tick = TickSize.ToString("0.##########", CultureInfo.InvariantCulture);
				return tick.Contains(".") ? tick.Length - tick.IndexOf('.') - 1 : 0;
			}
		}
	}

	public class Instrument
	{
		public Instrument(string fullName, MasterInstrument masterInstrument)
		{
			FullName = fullName;
			MasterInstrument = masterInstrument;
		}

		public string FullName { get; private set; }

		public MasterInstrument MasterInstrument { get; private set; }
	}
}
