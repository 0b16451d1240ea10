/*
 * Mission identifiers in snake_case, covering cap flips, stack clears, slammer unlocks, packs, PVP
 * acceptance, reshuffles and seven numbered PVP win missions.
 */
namespace backend
{
	public enum MissionType
	{
		mission_flip_cap,
		mission_stack_clear,
		mission_full_stack_flip,
		mission_unlock_slammer,
		mission_normal_pack,
		mission_premium_pack,
		mission_accept_pvp,
		mission_reshuffle,
		mission_win_pvp_1,
		mission_win_pvp_2,
		mission_win_pvp_3,
		mission_win_pvp_4,
		mission_win_pvp_5,
		mission_win_pvp_6,
		mission_win_pvp_7
	}
}
