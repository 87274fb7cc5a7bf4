#region Using declarations
using System;
using System.Drawing;
#endregion

namespace NinjaTrader.Indicator {
    public sealed class AcmeColor {
        private AcmeColor() { }
        /// <summary>
        /// The color with the given alpha (opacity), clamped to 0..255.
        /// </summary>
        public static Color Create(float alpha, Color color) {
            return Color.FromArgb((int)Math.Min(Math.Max(alpha, 0f), 255f), color);
        }
    }
}
