namespace Galdetor.Data {
	/// <summary>
	/// The languages of the program's texts, by their two-letter code.
	/// </summary>
	public enum LanguageName {
		NL,
		EN,
		FR,
		DE,
		IT,
		ES,
		HU,
		CS,
		PL,
		TR,
		SR,
		RU
	}
}
