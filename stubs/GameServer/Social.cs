// Stand-in for the game's server: its social actions, plain. Facebook invites pay slams per friend
// invited; a friend who then joins with an invited Facebook id earns the install reward, and each
// inviter the referral reward, which claim_coin_reward pays once. Amounts come from the game data.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>Each invited Facebook id and the players who invited it, until it joins.</summary>
        private readonly Dictionary<string, List<string>> invitedBy = new Dictionary<string, List<string>>();

        /// <summary>
        /// send_facebook_invite {player_id, receivers: ["id",..]}: invite_send_slam_reward slams per
        /// receiver, answers user.slams. claim_coin_reward {player_id}: the waiting install and
        /// referral rewards go to the coins, answers user.coins; with none waiting, NotAllowed.
        /// </summary>
        private string Social(string action, JObject args, Player p)
        {
            if (action == "send_facebook_invite")
            {
                List<string> receivers = (Param(args, "receivers") ?? "").Split('[', ',', ']')
                    .Select(id => id.Replace("\\", "").Trim().Trim('"')).Where(id => id.Length > 0).ToList();
                if (receivers.Count == 0)
                {
                    return Error(action, BadRequest, "receivers missing");
                }
                foreach (string fbId in receivers)
                {
                    List<string> inviters;
                    if (!invitedBy.TryGetValue(fbId, out inviters))
                    {
                        invitedBy[fbId] = inviters = new List<string>();
                    }
                    if (!inviters.Contains(p.PlayerId))
                    {
                        inviters.Add(p.PlayerId);
                    }
                }
                p.Slams += receivers.Count * data.ConfigInt("invite_send_slam_reward", 0);
                return Result(action, new JObject { ["user"] = new JObject { ["slams"] = p.Slams } });
            }

            int reward = p.InstallReward + p.ReferralReward;
            if (reward <= 0)
            {
                return Error(action, NotAllowed, "no invite reward to claim");
            }
            p.Coins += reward;
            p.InstallReward = 0;
            p.ReferralReward = 0;
            p.Inviters.Clear();
            return Result(action, new JObject { ["user"] = new JObject { ["coins"] = p.Coins } });
        }

        /// <summary>A player registered or linked with an invited Facebook id: the rewards, once.</summary>
        private void Referred(Player p)
        {
            List<string> inviters;
            if (p.FbId == null || !invitedBy.TryGetValue(p.FbId, out inviters))
            {
                return;
            }
            invitedBy.Remove(p.FbId);
            p.InstallReward += data.ConfigInt("invite_install_coin_reward", 0);
            foreach (Player inviter in inviters.Select(GetPlayer).Where(inviter => inviter != null && inviter != p))
            {
                p.Inviters.Add(inviter.FbId ?? inviter.PlayerId);
                inviter.ReferralReward += data.ConfigInt("invite_referral_coin_reward", 0);
            }
        }
    }
}
