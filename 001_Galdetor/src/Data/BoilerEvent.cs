namespace Galdetor.Data {
	/// <summary>
	/// What a discovery found compared with the boiler known before.
	/// </summary>
	public enum BoilerEvent {
		NONE,
		FOUND_NEW,
		FOUND_BOILERTYPE_IDENTICAL,
		CHANGE_BOILERTYPE,
		NO_IDENTIFICATION,
		USER_DECLINED
	}
}
