#region Using declarations
using System;
#endregion

namespace NinjaTrader.Indicator {
    public sealed class AcmeVersion {
        private AcmeVersion() { }
        /// <summary>
        /// The version of the assembly that holds the type.
        /// </summary>
        public static string ForType(Type type) {
            return type.Assembly.GetName().Version.ToString();
        }
    }
}
