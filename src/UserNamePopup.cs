/*
 * Popup holding a username input and a display-name text; only GenerateUser acts, closing the
 * popup through AnimateAndClose and then yielding a single frame.
 */
using System.Collections;
using Quavarel;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class UserNamePopup : UIPopupBase
{
    public InputField username;
    public Text displayName;

    public override void OnInitialize(params object[] args)
    {
    }

    public void CreateUserProfileWithUserName()
    {
    }

    IEnumerator GenerateUser()
    {
        AnimateAndClose();
        yield return null;
    }

    public void Success()
    {
    }

    public void Fail(string val)
    {
    }
}
