/*
 * Turns a slam's result into a whole number of coins: the summed values of the flipped pogs, times
 * a per-pog rate, times one bonus factor, times the slammer bonus.
 */
using backend;
using UnityEngine;

[ExecuteInEditMode]
public class CoinsCalculator : MonoBehaviour
{
    [SerializeField] public int[] PogsValues;
    [SerializeField] public int PogsFlipped;
    [SerializeField] public int CurrentStreak;
    [SerializeField] public float SlammerBonusMultiplier;
    [SerializeField] public bool IsFullStackFlip;

    //temp variables
    [SerializeField] public float CoinsPerPogValue;
    [SerializeField] public float ComboMultipliers;
    [SerializeField] public float StreakMultipliers;
    [SerializeField] public float FullStackFlipMultipliers;

    public int Calculate()
    {
        if (PogsFlipped == 0)
            return 0;

        // With no UserManager, such as in edit mode, the rates keep their serialized values.
        if (UserManager.Instance)
        {
            CoinsPerPogValue = GlobalDataManager.Data.Config.single_coin_multiplier;
            ComboMultipliers = GlobalDataManager.Data.Config.combo_multiplier;
            StreakMultipliers = GlobalDataManager.Data.Config.streak_multiplier;
            FullStackFlipMultipliers = GlobalDataManager.Data.Config.fsf_bonus_multiplier;
        }

        float coins = 0;
        // PogsValues needs at least PogsFlipped entries.
        for (int i = 0; i < PogsFlipped; i++)
            coins += (PogsValues[i] * CoinsPerPogValue);

        // A full-stack flip ignores the streak, and a single flip gets no bonus. Example: values 2
        // and 3 at 10 each give 50. A combo rate of 0.1 and a streak of 2 at 0.05 give 50 × 1.3 =
        // 65, and a slammer bonus of 1.2 gives 78.
        if (IsFullStackFlip)
            coins *= (1 + PogsFlipped * FullStackFlipMultipliers);
        else if (PogsFlipped >= 2)
            coins *= (1 + PogsFlipped * ComboMultipliers + CurrentStreak * StreakMultipliers);

        coins *= SlammerBonusMultiplier;
        return Mathf.RoundToInt(coins);
    }

    public string GetDebugText()
    {
        return string.Format("PogsFlipped: {0}\nCurrentStreak: {1}\nSlammerBonusMultiplier: {2}\nIsFullStackFlip: {3}", PogsFlipped, CurrentStreak, SlammerBonusMultiplier, IsFullStackFlip);
    }
}
