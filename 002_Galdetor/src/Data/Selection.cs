/*
 * Names three selection scopes: none, only the visible ones, or all.
 */
namespace Galdetor.Data
{
	public enum Selection
	{
		NONE,
		VISIBLE,
		ALL
	}
}
