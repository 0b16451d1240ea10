/*
 * Classifies a slam for analytics: a miss, a flip or a full-stack flip.
 */
namespace Analytics
{
	public enum ATMSlamResult
	{
		Miss,
		FullStackFlip,
		Flip
	}
}
