/*
 * Lists match outcomes for analytics: win, lose or draw.
 */
namespace Analytics
{
	public enum ATMMatchResult
	{
		Win,
		Lose,
		Draw
	}
}
