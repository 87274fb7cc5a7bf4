// Stand-in for NinjaTrader 7 (NinjaTrader.Gui.Design): only the members the project's files call.
using System;
using System.Drawing;

namespace NinjaTrader.Gui.Design
{
	/// <summary>
	/// The name a property shows under in the indicator's settings.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DisplayNameAttribute : Attribute
	{
		public DisplayNameAttribute(string displayName)
		{
			DisplayName = displayName;
		}

		public string DisplayName { get; private set; }
	}

	/// <summary>
	/// Colors as the strings the settings are saved in.
	/// </summary>
	public static class SerializableColor
	{
		public static string ToString(Color color)
		{
			return new ColorConverter().ConvertToInvariantString(color);
		}

		public static Color FromString(string value)
		{
			return (Color)new ColorConverter().ConvertFromInvariantString(value);
		}
	}
}
