namespace Galdetor.Data {
	/// <summary>
	/// Rules that follow from a data type.
	/// </summary>
	public static class DataTypeHelper {
		/// <summary>
		/// The lowest user level that reaches a model whose configuration group names no user level:
		/// the service functions need a service level, the rest is open to every user.
		/// </summary>
		public static UserLevel GetDefaultMinimalUserLevel(DataType dataType) {
			switch (dataType) {
				case DataType.AUTO_DETECT:
				case DataType.SERVICE_CODE:
				case DataType.DF_DU:
				case DataType.BOILER_CONFIG_NR:
					return UserLevel.SERVICE;
				default:
					return UserLevel.GUEST;
			}
		}

		/// <summary>
		/// What a discovery found compared with the boiler known before.
		/// </summary>
		public static BoilerEvent DetermineBoilerEvent(IBoilerIdentifier cachedBoilerIdentifier, IBoilerIdentifier foundBoilerIdentifier) {
			if (null == foundBoilerIdentifier) {
				return BoilerEvent.NO_IDENTIFICATION;
			}
			if (null == cachedBoilerIdentifier) {
				return BoilerEvent.FOUND_NEW;
			}
			if (cachedBoilerIdentifier.EqualsType(foundBoilerIdentifier)) {
				return BoilerEvent.FOUND_BOILERTYPE_IDENTICAL;
			}
			return BoilerEvent.CHANGE_BOILERTYPE;
		}
	}
}
