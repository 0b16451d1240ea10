/*
 * Shows a list of caps as clones of one reference element. Init removes earlier clones and makes
 * one clone per entry under this object. It gives each clone its entry's texture and tint by
 * index, and hooks a logging click handler to clones that carry a Button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ResultPopupListController : MonoBehaviour {

    [SerializeField] private RectTransform referenceContentObject;

    /// <summary>
    /// After Init this holds the caller's list itself, not a copy. Its entries are read at the same
    /// index as capsList.
    /// </summary>
    private List<TextureRimColor> capTexRim = new List<TextureRimColor> ();
    private List<RectTransform> capsList = new List<RectTransform>();
    private List<Button> buttons = new List<Button>();

    void Start() {

    }

    public void Init(List<TextureRimColor> texRims) {
        for (int i = 0; i < capsList.Count; i++) {
            // Destroy takes effect at the end of the frame, so the old clones linger briefly while
            // the new ones are created.
            Destroy (capsList[i].gameObject);
        }
        capsList.Clear ();
        capTexRim = new List<TextureRimColor> ();
        buttons.Clear ();
        spawnCaps(texRims.Count);
        setCapTextures (texRims);
        attachCapTextures();
        setupButtons();
    }

    private void setCapTextures(List<TextureRimColor> texRims) {
        capTexRim = texRims;
    }

    private void attachCapTextures() {
        for(int i = 0; i < capsList.Count; i++) {
            // Each clone needs a RawImage. The texture list needs at least as many entries as
            // there are clones, which Init ensures by spawning texRims.Count clones.
            RawImage adminImage = capsList[i].GetComponent<RawImage>();
            adminImage.texture = capTexRim [i].Tex;
            adminImage.color = capTexRim [i].Col;
        }
    }

    private void spawnCaps(int displayNumber) {
        if (displayNumber == 0) {
            return;
        }
        for(int i = 0; i < displayNumber; i++) {
            // Clones start at the reference's world position and keep it when parented here. Their
            // scale is copied from the reference, and their names run Content_0, Content_1 and so
            // on.
            RectTransform copyContentObject = Instantiate (referenceContentObject, referenceContentObject.position, Quaternion.identity) as RectTransform;
            copyContentObject.SetParent (transform);
            copyContentObject.transform.localScale = referenceContentObject.localScale;
            copyContentObject.name = "Content_" + i;
            capsList.Add(copyContentObject);
        }
      
    }

    private void setupButtons() {
        if(capsList.Count == 0) {
            return;
        }
        for(int i = 0; i < capsList.Count; i++) {
            Button cap = capsList[i].GetComponent<Button>();
            if(cap != null) {
                buttons.Add(cap);
            }
        }

        attachedEventToAllButtons(handleDebugButton);
    }

    private void attachedEventToAllButtons(UnityEngine.Events.UnityAction handleButton) {
        if (buttons.Count == 0) {
            return;
        }
        for(int i = 0; i < buttons.Count; i++) {
            buttons[i].onClick.AddListener (handleButton);
        }
    }

    private void handleDebugButton() {
        Debug.Log("<color=blue>Caps is touched</color>");
    }
}
