namespace HostProtection {
	internal class HostCheck {
		[System.Reflection.Obfuscation()]
		public static void Vee(bool throwOnError) {
			var text = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
			if ( !text.ToLower().Equals("ninjatrader.exe")) {
				Fail(throwOnError);
			}

			var type = typeof (System.Reflection.AssemblyProductAttribute);
			var array = GetEntryAttributes(type, throwOnError);
			// Only the first returned attribute is checked. An empty result never reaches this
			// index, because GetEntryAttributes calls Fail, which does not return.
			if ( !((System.Reflection.AssemblyProductAttribute[])array)[0].Product.ToLower().Contains("ninjatrader")) {
				Fail(throwOnError);
			}
			type = typeof (System.Reflection.AssemblyCompanyAttribute);
			array = GetEntryAttributes(type, throwOnError);
			if ( !((System.Reflection.AssemblyCompanyAttribute[])array)[0].Company.ToLower().Contains("ninjatrader")) {
				Fail(throwOnError);
			}
			type = typeof (System.Reflection.AssemblyCopyrightAttribute);
			array = GetEntryAttributes(type, throwOnError);
			if ( !((System.Reflection.AssemblyCopyrightAttribute[])array)[0].Copyright.ToLower().Contains("ninjatrader")) {
				Fail(throwOnError);
			}
		}

		private static object[] GetEntryAttributes(System.Type attributeType, bool throwOnError) {
			var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
			var customAttributes = entryAssembly.GetCustomAttributes(attributeType, true);
			if (customAttributes == null || customAttributes.Length == 0) {
				Fail(throwOnError);
			}
			return customAttributes;
		}

		private static void Fail(bool throwOnError) {
			var name = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
			var text = string.Format("Assembly '{0}' was protected using CliSecure for NinjaTrader, it can only be executed by a NinjaTrader executable.", name);
			if (throwOnError) {
				throw new System.Exception(text);
			}
			System.Windows.Forms.MessageBox.Show(text);
			// This throw also runs after the message box, so the first failed check always stops
			// Vee.
			throw new System.Exception(text);
		}
	}
}
