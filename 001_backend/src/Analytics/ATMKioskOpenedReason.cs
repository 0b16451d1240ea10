/*
 * Triggers recorded for opening the kiosk: button clicks, a local push or a deep link.
 */
namespace Analytics
{
    public enum ATMKioskOpenedReason
    {
        BuyMoreCapsButtonClick,
        ChallengeLockButtonClick,
        ChallengeNotEnoughCapsClick,
        GetCapsButtonClick,
        OpenLocalPush,
        DeepLinkCommand,
    }
}
