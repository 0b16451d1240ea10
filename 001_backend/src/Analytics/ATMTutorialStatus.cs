/*
 * Holds a tutorial snapshot: whether one is active, plus its code and step.
 */
namespace Analytics
{
	public struct ATMTutorialStatus
	{
		public bool hasActiveTutorial;

		public string tutCode;

		public string tutStep;
	}
}
