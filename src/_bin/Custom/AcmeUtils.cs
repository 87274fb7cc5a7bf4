/*
 * Shared static helpers for indicators. They count the decimals in a tick size, replace characters
 * that are invalid in file names, and play .wav files from the acme sound folder under the user
 * data directory. They also build CSV file names from a name, a period and a label.
 */
#region Using declarations
using System;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Media;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
#endregion

namespace NinjaTrader.Indicator {
    public sealed class AcmeUtils {
		public const string FIELD_DELIMITER = ",";
        public const string SEGMENT_DELIMITER = "-";
        private AcmeUtils() { }
        public static int DecimalsForTickSize(double tickSize) {
            // Invariant culture keeps '.' as the separator and the format allows at most 8
            // decimals; 0.25 gives "0.25", which is 4 minus 1 minus 1, so 2, while 1.0 gives "1",
            // so 0.
            string tick = tickSize.ToString("0.########", CultureInfo.InvariantCulture);
            return tick.Contains(".") ? tick.Length - tick.IndexOf('.') - 1 : 0;
        }
        public static string GetCleanFileName(string fn) {
            // Null or empty input is returned unchanged.
            if (fn == null || fn.Length == 0) {
                return fn;
            }
            char[] invalidPathChars = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidPathChars) {
                // Each invalid character becomes a space, so the length is preserved.
                fn = fn.Replace(invalidChar, ' ');
            }
            return fn;
        }
        public static bool CanSoundOff(string file) {
            // "none" matches in any letter case, so "None" disables sound too.
            return !String.IsNullOrEmpty(file) && file.ToLower() != "none";
        }
        public static bool SoundOff(string file) {
            // Any exception is swallowed, and the method then returns false.
            try {
                string soundPath = SoundPath + file;
                if (String.IsNullOrEmpty(file)==false && File.Exists(soundPath)) {
                    using (SoundPlayer sp = new SoundPlayer(soundPath)) {
                        sp.Play();
                    }
                    return true;
                }
            } catch (Exception) { }
            return false;
        }
        public static string SoundPath {
            // Built by plain concatenation, so callers append a bare file name.
            get { return Cbi.Core.UserDataDir + "acme\\sound\\"; }
        }
        public static string[] SoundFiles {
            get {
                // Returns null, not an empty array, when the folder is missing or holds no .wav
                // files.
                if (!Directory.Exists(SoundPath)) {
                    return null;
                }
                string[] soundFiles = Directory.GetFiles(SoundPath, "*.wav");
                if (null != soundFiles && soundFiles.Length > 0) {
                    string[] soundFileNames = new string[soundFiles.Length];
                    for (int i=0; i<soundFiles.Length; i++) {
                        // Only names are kept, so entries can be passed straight to SoundOff.
                        soundFileNames[i] = Path.GetFileName(soundFiles[i]);
                    }
                    return soundFileNames;
                }
                return null;
            }
        }
        public static string FileNameFor(string i, string stn, Period p) {
			return FileNameFor(i, stn, p, null);
		}
        /// <summary>
        /// For example, i "ES", stn "My:Strat", sfx "a" gives "ES-" plus the period's text plus
        /// "-My Strat-a.csv"; only i and stn are sanitized, not the period text.
        /// </summary>
        public static string FileNameFor(string i, string stn, Period p, string sfx) {
			string sanitized = stn;
			string iName = i;
            foreach (char cinv in Path.GetInvalidFileNameChars()) {
                sanitized = sanitized.Replace(cinv.ToString(), " ");
                iName = iName.Replace(cinv.ToString(), " ");
            }
			// The suffix segment and its delimiter are added only when sfx is non-empty.
			return iName + SEGMENT_DELIMITER + p + SEGMENT_DELIMITER + sanitized + (!String.IsNullOrEmpty(sfx) ? SEGMENT_DELIMITER + sfx : String.Empty) + ".csv";
		}
    }
}
