namespace Galdetor.Data
{
	/// <summary>
	/// User suthorization levels
	/// </summary>
	public enum UserLevel
	{
		/// <summary>
		/// Values run 1 to 5; zero names no level, so default(UserLevel) is unnamed.
		/// </summary>
		GUEST = 1,
		SERVICE,
		EXPERT,
		FACTORY,
		SUPERVISOR
	}
}
