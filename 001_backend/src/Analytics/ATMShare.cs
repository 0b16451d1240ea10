/*
 * Lists share actions tracked for analytics; it has one member, a Facebook level-up share.
 */
namespace Analytics
{
	public enum ATMShare
	{
		FacebookShareLevelUp
	}
}
