/*
 * Lets the player pick one to five stars and then confirm. A rating above ratedStarLimit opens the
 * store page, records analytics, marks the game as rated and shows FeedbackSentPopup. Any lower
 * rating goes to FeedbackPopup instead. Opening the popup clears the pending request in
 * RateUsController, so it is not requested again until a caller sets the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RateUsPopup : BasePopup
{
    [SerializeField]
    private int numberOfStars = 5;

    [SerializeField]
    private int ratedStarLimit = 4;

    private int ratedStars = 0;

    /// <summary>
    /// Opened by handleStoreRate when the confirmed rating is above ratedStarLimit.
    /// </summary>
    private string storeLink = "market://details?id=com.example.slamgame";

    /// <summary>
    /// Maps star numbers, starting at 1, to the Image on the matching "Stars0N" button.
    /// </summary>
    private Dictionary<int, Image> buttonImages = new Dictionary<int, Image>();

    public override void Start()
    {
        base.Start();
        RateUsController.Instance.ResetWaitToSpawnRateUsPopup();
    }

    public override void SetupButtons()
    {
        base.SetupButtons();
        this.setupOnClickEventforButton("CloseButton", ClosePopup);
        this.setupOnClickEventforButton("ConfirmButton", handleConfirmButton);
        this.setupOnClickEventforButton("Stars01", handleOneStarButton);
        this.setupOnClickEventforButton("Stars02", handleTwoStarsButton);
        this.setupOnClickEventforButton("Stars03", handleThreeStarsButton);
        this.setupOnClickEventforButton("Stars04", handleFourStarsButton);
        this.setupOnClickEventforButton("Stars05", handleFiveStarsButton);

        // Star numbers start at 1 so they line up with the button names and with the values passed
        // to handleDisplayStars.
        for (int i = 0; i < numberOfStars; i++)
        {
            setupButtonImageDic(i+1);
        }
        handleDisplayStars(0);
    }

    private void handleConfirmButton()
    {
        // With the default limit of 4, only 5 stars go to the store. Confirming without picking a
        // star leaves ratedStars at 0, which goes to feedback.
        if(ratedStars <= ratedStarLimit)
        {
            handleFeedback();
        }else
        {
            handleStoreRate();
        }
    }

    private void setupButtonImageDic(int buttonNumber)
    {
        Image img  = popupButtons["Stars0"+buttonNumber].GetComponent<Image>();
        buttonImages.Add(buttonNumber, img);
    }

    /// <summary>
    /// Paints every star black, then paints white each star whose key is at most the chosen value.
    /// For example 3 lights stars 1 to 3 and leaves 4 and 5 black. Passing 0 clears all stars.
    /// </summary>
    private void handleDisplayStars(int star=0)
    {
        foreach(var image in buttonImages)
        {
            
            if(image.Value != null)
                image.Value.color = Color.black;
            if(image.Key <= star && image.Value != null)
            {
                
                image.Value.color = Color.white;
            }
        }
        ratedStars = star;
    }

    private void handleOneStarButton()
    {
        handleDisplayStars(1);
    }

    private void handleTwoStarsButton()
    {
        handleDisplayStars(2);
    }

    private void handleThreeStarsButton()
    {
        handleDisplayStars(3);
    }

    private void handleFourStarsButton()
    {
        handleDisplayStars(4);
    }

    private void handleFiveStarsButton()
    {
        handleDisplayStars(5);
    }

    /// <summary>
    /// The popup closes before FeedbackSentPopup is spawned, so the new popup becomes the top of
    /// the stack.
    /// </summary>
    private void handleStoreRate()
    {
        ATManager.Instance.RecordRateUsFiveStarsYes();
        Application.OpenURL(storeLink);
        ClosePopup();
        RectTransform rt = PopupManager.Instance.SpawnPopup("FeedbackSentPopup");
        FeedbackSentPopup feedbackSentPopup = rt.GetComponent<FeedbackSentPopup>();
        feedbackSentPopup.Init(true);
        RateUsController.Instance.SetAlreadyRated(true);
    }

    private void handleFeedback()
    {
        // Closes first so FeedbackPopup replaces this popup as the top of the stack instead of
        // hiding it.
        ATManager.Instance.RecordRateUsFiveStarsNo();
        ClosePopup();        
        PopupManager.Instance.SpawnPopup("FeedbackPopup");
    }
}
