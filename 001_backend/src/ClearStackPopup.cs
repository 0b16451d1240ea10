/*
 * Popup for a stack-clear reward that shows fixed bonus amounts when it starts. Its claim button
 * closes it, and closing refreshes every main-scene UI element. The display helpers show or hide
 * the stack-clear, coin and coupon option rows.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using backend;

public class ClearStackPopup : BasePopup
{
	[SerializeField]
	private RectTransform optionStackClear;
	[SerializeField]
	private RectTransform optionBonusCoin1;
	[SerializeField]
	private RectTransform optionBonusCoin2;
	[SerializeField]
	private RectTransform optionBonusCoupon;
	[SerializeField]
	private RectTransform coinCounter;
	[SerializeField]
	private Text optionStackClearText;
	[SerializeField]
	private Text optionBonusCoin1Text;
	[SerializeField]
	private Text optionBonusCoin2Text;
	[SerializeField]
	private Text optionBonusCouponText;
	[SerializeField]
	private Text coinAmountText;
	[SerializeField]
	private Text stackBonusAmountText;
	[SerializeField]
	private Text optionCoinBonusAmount1Text;
	[SerializeField]
	private Text optionCoinBonusAmount2Text;
	[SerializeField]
	private Text optionCouponBonusAmountText;

	public override void Start()
	{
		base.Start();
		this.debugAssertCheck();
		// Fills both coin options, their total and the coupon bonus with fixed numbers.
		this.setMockUpDisplayData();
	}

	public override void SetupButtons()
	{
		base.SetupButtons();
		this.setupOnClickEventforButton("ClaimButton", new UnityAction(this.ClosePopup));
	}

	public override void ClosePopup()
	{
		base.ClosePopup();
		MainSceneUIManager.Instance.UpdateAllUIElements(false);
	}

	private void debugAssertCheck()
	{
	}

	private void setMockUpDisplayData()
	{
		this.setOptionCoinBonusAmountText(1, 999);
		this.setOptionCoinBonusAmountText(2, 888);
		// The total equals the two coin options added, 999 + 888 = 1887.
		this.setTotalBonusCoinAmountText(1887);
		this.setOptionCouponBonusAmountText(55);
	}

	/// <summary>
	/// Option 1 goes to the first label; any other value goes to the second.
	/// </summary>
	private void setOptionCoinBonusAmountText(int option, int amount)
	{
		if (option == 1)
		{
			this.optionCoinBonusAmount1Text.text = amount.ToString();
		}
		else
		{
			this.optionCoinBonusAmount2Text.text = amount.ToString();
		}
	}

	private void setOptionCouponBonusAmountText(int amount)
	{
		this.optionCouponBonusAmountText.text = amount.ToString();
	}

	private void setTotalBonusCoinAmountText(int amount)
	{
		this.coinAmountText.text = amount.ToString();
	}

	private void displayStackClearBonus(bool display)
	{
		this.optionStackClear.gameObject.SetActive(display);
	}

	/// <summary>
	/// Any option other than 1 toggles the second coin row.
	/// </summary>
	private void displayCoinBonusOption(int option, bool display)
	{
		if (option == 1)
		{
			this.optionBonusCoin1.gameObject.SetActive(display);
		}
		else
		{
			this.optionBonusCoin2.gameObject.SetActive(display);
		}
	}

	private void displayCouponBonus(bool display)
	{
		this.optionBonusCoupon.gameObject.SetActive(display);
	}
}
