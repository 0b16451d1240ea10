/// <summary>
/// Named integer codes from 20001 to 20010 for in-app purchase outcomes, from duplicate or invalid
/// receipts to an unknown error.
/// </summary>
public class IAPErrors
{
	public const int duplicateReceipt = 20001;
	public const int invalidReceipt = 20002;
	public const int connectStoreFailed = 20003;
	public const int wrongConfig = 20004;
	public const int nonConsumablePurchased = 20005;
	public const int productNotFound = 20006;
	public const int notAuthoriseToPurchase = 20007;
	public const int transactionFailed = 20008;
	public const int verificationFailed = 20009;
	public const int unknown = 20010;
}
