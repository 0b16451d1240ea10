/*
 * Two ways a match invite ends declined: explicit refusal or timeout.
 */
namespace Analytics
{
    public enum ATMMatchInviteDeclineReason 
    {
        Decline,
        Timeout,
    }
}
