	/*
	 * Option sets for display and behavior settings. No member has an explicit value, so each enum
	 * numbers its members from zero in declaration order, and the first member (such as None,
	 * Minute or Classic) is the default.
	 */
	#region Public Enums

		public enum AVPDataType {
			Minute,
		}
		public enum AVPDirection {
			Right,
			Left,
		}
		public enum AVPFillStyle {
			Hollow,
			Solid,
		}
		public enum AVPIBExtensionDrawStyle {
			None,
		}
		public enum AVPLabelDirection {
			Profile,
			Right,
			Left,
		}
		public enum AVPLevelPriceStyle {
			None,
			All,
			CurrentOnly,
		}
		public enum AVPPrintType {
			InRange,
			NewHigh,
			NewLow,
		}
		public enum AVPSummaryStyle {
			None,
			Long,
			Short,
		}
		/// <summary>
		/// The order here differs from AVPLevelPriceStyle: CurrentOnly is 1 and All is 2, so
		/// converting between these two enums by number does not match names.
		/// </summary>
		public enum AVPValueAreaDrawStyle	{
			None,
			CurrentOnly,
			All,
		}
		public enum AVPVisualStyle {
			Classic,
			Modern,
		}
		public enum AVPVolumeAtPrice {
			None,
			Centered,
		}
		public enum AVPivotStyle {
			None,
		}
	#endregion ---------------------------END Public Enums------------------------------
