/*
 * Shows a tutorial text popup while its Animator state is active. Entry spawns the popup through
 * MainSceneUIManager with the localised text at the set position, and exit closes it by object
 * name unless ShouldDestoyAtExit is unticked.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialTextController : StateMachineBehaviour
{
    [SerializeField]
    [TextArea(1, 10)]
    string displayText;
    [SerializeField]
    string textObjectName;

    [SerializeField]
    Vector3 displayTextPosition;
    public bool ShouldDestoyAtExit = true;

    RectTransform popup;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        init();
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // If the popup is not closed here, it stays open, and the reference is replaced on the
        // next entry.
        if (popup != null && ShouldDestoyAtExit)
            PopupManager.Instance.SpecialClosePopup(popup.name);
    }

    private void init()
    {
        popup = MainSceneUIManager.Instance.SpawnTutorialTextPopup(textObjectName, displayText.Localize(), displayTextPosition);
    }
}
