/*
 * Two popup button layouts: a yes/no choice or a single OK.
 */
using UnityEngine;

public enum PopupStyle
{
    YesNo,
    OK
}
