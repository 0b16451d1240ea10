/*
 * Mission slot actions that report back through callbacks; an unlock also passes a DateTime.
 */
using System;

namespace backend
{
	public interface MissionEvents
	{
		void OnClaim(int slot, Action<bool> finished);

		void OnRenew(int slot, Action<bool> finished);

		void OnUnlock(int slot, Action<bool, DateTime> finished);
	}
}
