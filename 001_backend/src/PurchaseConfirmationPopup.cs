/*
 * Plays the reward animation after a purchase. Init picks one of three icon groups (slam, coin or
 * coupon) by product type, hides the other two and flies the chosen group's child icons to the
 * matching counter in the top panel. Each holder's children are gathered into a FlyingItem keyed
 * by the holder's name. When the first icon arrives, the mover's event starts a coroutine that
 * pulses the counter, plays a sound and credits coins or coupons through their managers, then
 * closes the popup. SetTriggerTargetAnim runs before the move starts because the coroutine reads
 * the animator, sound and type it stores.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using System.Collections.Generic;

public class PurchaseConfirmationPopup : BasePopup
{
	
	[SerializeField]
	RectTransform slamObjectsHolder;
	[SerializeField]
	RectTransform coinObjectsHolder;
	[SerializeField]
	RectTransform couponObjectsHolder;
	
	[SerializeField]
	PosToPosGroupMover posToPosGroupMover;
	[SerializeField]
	LocalizationParamsManager amountText;

	/// <summary>
	/// Holds one entry per icon holder and is searched by holder name. Init appends three entries
	/// each time it runs, and the lookup returns the first match.
	/// </summary>
	List<FlyingItem> flyingItemList = new List<FlyingItem>();
	
	/// <summary>
	/// Set by SetTriggerTargetAnim in Init and read later by the coroutine when the first icon
	/// lands.
	/// </summary>
	Animator targetAnim;
	string triggerSoundName;
	string type;

	public override void Start() {
		base.Start();
		
	}

	public override void HandleBackButton()
	{
	}
	
	/// <summary>
	/// Searches the list in order by holder name. If nothing matches, it logs an error and returns
	/// a default FlyingItem whose Name and Item are null.
	/// </summary>
	FlyingItem selectFlyingItemList(string name)
	{
		foreach (FlyingItem item in flyingItemList)
		{
			if (item.Name == name)
			{
				return item;
			}
		}
		Debug.LogError("!!!!!! SOMETHING IS WRONG !!!!!!");
		return new FlyingItem();
	}
	/// <summary>
	/// Copies the holder's direct children into an array sized by childCount. The holder's name
	/// becomes the key that moveItemToTarget looks up.
	/// </summary>
	FlyingItem createFlyingObjectList(RectTransform objectHolder)
	{
		FlyingItem returner = new FlyingItem();
		returner.Name = objectHolder.name;
		returner.Item = new Transform[objectHolder.childCount];
		for (int i = 0; i < objectHolder.childCount; i++)
		{
			if (objectHolder.GetChild(i) != null)
			{
				returner.Item[i] = objectHolder.GetChild(i);
			}
		}
		return returner;
	}

	public void Init(string productType, string productId)
	{
		flyingItemList.Add(createFlyingObjectList(slamObjectsHolder));
		flyingItemList.Add(createFlyingObjectList(coinObjectsHolder));
		flyingItemList.Add(createFlyingObjectList(couponObjectsHolder));

		// The comparison ignores case, so "Coins" or "COINS" match. A type that matches none of
		// the three hides no holder and moves nothing, but the amount text is still set.
		bool isCoins = productType.ToLower() == "coins".ToLower();
		bool isSlam  = productType.ToLower() == "slam".ToLower();
		bool isCoupons = productType.ToLower() == "coupon".ToLower();

		if (isSlam)
		{
			coinObjectsHolder.gameObject.SetActive(false);
			couponObjectsHolder.gameObject.SetActive(false);

			GameObject addButton = MainSceneUIManager.Instance.GetButtonByButtonName("TopPanel", "SlamCounterAddSlamButton").gameObject;

			SetTriggerTargetAnim(SlamCounter.Instance.GetComponent<Animator>(), "CoinCollect", "Slam");
			posToPosGroupMover.FirstObjectReachTarget += TriggerGetCurrencyAnim;
			// The icons fly to the second child of the add button's parent.
			moveItemToTarget(slamObjectsHolder, addButton.transform.parent.GetChild(1));


			// Only the slam branch also closes the popup when the whole transition finishes. The
			// coin and coupon branches close through the coroutine alone.
			posToPosGroupMover.FinishTransition += ClosePopup;
		}
		if (isCoins)
		{
			couponObjectsHolder.gameObject.SetActive(false);
			slamObjectsHolder.gameObject.SetActive(false);
			
			GameObject addButton = MainSceneUIManager.Instance.GetButtonByButtonName("TopPanel", "CoinCounterAddCoinButton").gameObject;

			SetTriggerTargetAnim(CoinCounter.Instance.GetComponent<Animator>(), "CoinCollect", "Coin");
			posToPosGroupMover.FirstObjectReachTarget += TriggerGetCurrencyAnim;
			moveItemToTarget(coinObjectsHolder, addButton.transform.parent.GetChild(1));
		}
		if (isCoupons)
		{
			coinObjectsHolder.gameObject.SetActive(false);
			slamObjectsHolder.gameObject.SetActive(false);
			GameObject addButton = MainSceneUIManager.Instance.GetButtonByButtonName("TopPanel", "CouponDisplayAddCouponButton").gameObject;

			SetTriggerTargetAnim(CouponCounter.Instance.GetComponent<Animator>(), "CoinCollect", "Coupon");
			posToPosGroupMover.FirstObjectReachTarget += TriggerGetCurrencyAnim;
			moveItemToTarget(couponObjectsHolder, addButton.transform.parent.GetChild(1));
		}
		setProductInfoText(productType, productId);
	}

	void setProductInfoText(string productType, string productId)
	{
		var product = IAPManager.Instance.GetProductInfo(productType, productId);
		string displayType = product["ProductType"];
		// Pluralises the type for display: "Coin" becomes "Coins", while "Coins" stays as it is.
		displayType = (displayType.EndsWith("s") ? displayType : displayType + "s");

		// Fills the _AMOUNT_ and _D_P_ parameters of the localized text from the product's
		// ProductAmount and the pluralised type.
		amountText.SetParameterValue("_AMOUNT_", product["ProductAmount"], true);
		amountText.SetParameterValue("_D_P_", displayType, true);
	}

	void moveItemToTarget(RectTransform objectHolder, Transform target)
	{
		posToPosGroupMover.MoveObjectsToPosition(selectFlyingItemList(objectHolder.name).Item, target);
	}

	void SetTriggerTargetAnim(Animator target, string soundName, string type)
	{
		targetAnim = target;
		triggerSoundName = soundName;
		this.type = type;
	}

	void TriggerGetCurrencyAnim()
	{
		StartCoroutine(TriggerGetCurrencyAnimRoutine());
	}

	/// <summary>
	/// Runs ten steps 0.2 s apart, about two seconds in all. Each step triggers AnimateIcon, plays
	/// the stored sound and, for Coin or Coupon, calls the manager's UpdateAmountAndRemove, after
	/// AddFlippedCoin or AddFlyingCoupon was called once with 10. For Slam no manager is called, so
	/// only the animation and sound run.
	/// </summary>
	IEnumerator TriggerGetCurrencyAnimRoutine()
	{
		int amount = 10;
		System.Action UpdateCurrency = null;

		if (type == "Coin")
		{
			CoinsManager.Instance.AddFlippedCoin(false, amount);
			UpdateCurrency += CoinsManager.Instance.UpdateAmountAndRemove;
		}
		else if (type == "Coupon")
		{
			CouponsManager.Instance.AddFlyingCoupon(false, amount);
			UpdateCurrency += CouponsManager.Instance.UpdateAmountAndRemove;
		}

		// A single WaitForSeconds is reused for every step.
		WaitForSeconds wait02 = new WaitForSeconds(0.2f);

		for (int i = 0; i < amount; i++)
		{
			targetAnim.SetTrigger("AnimateIcon");
			SoundManager.Instance.PlayEscalate(this.triggerSoundName);

			if (UpdateCurrency != null)
			{
				UpdateCurrency();
			}
			yield return wait02;
		}

		ClosePopup();
		yield break;
	}

	/// <summary>
	/// Removes the handlers Init added, so the mover's events keep no reference to this popup. The
	/// Unity null check skips this when the mover is unassigned or destroyed.
	/// </summary>
	void OnDestroy()
	{
		if (posToPosGroupMover != null)
		{
			posToPosGroupMover.FirstObjectReachTarget -= TriggerGetCurrencyAnim;
			posToPosGroupMover.FinishTransition -= ClosePopup;
		}
	}

	public struct FlyingItem
	{
		public string Name;
		public Transform[] Item;
	}

}
