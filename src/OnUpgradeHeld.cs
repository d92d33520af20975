using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using Quavarel.UI;

/// <summary>
/// Replaces the standard upgrade button.   Press once to upgrade. If held, will do so continuously.
/// 
/// (GUIEventHandler no longer used here).
/// </summary>
public class OnUpgradeHeld : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Public so the hold state can be read or cleared from outside.
    /// </summary>
    public bool isPressed = false;
    private Button thisButton;
    private float timer;
   

    // Use this for initialization
	private void Start ()
    {
        thisButton = gameObject.GetComponent<Button>();	
	}
	
	public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
        StartCoroutine(UpgradeWhileDown());

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;
    }

    public IEnumerator UpgradeWhileDown()
    {
        // First repeat starts 1.5 s after press; after that it clicks about every 0.1 s while
        // held.
        yield return new WaitForSeconds(1.5f);
        while (isPressed == true)
        {
            if (timer >= .1f)
            {
                if (thisButton.interactable)
                {
                    // Stops repeating as soon as the button becomes non-interactable, e.g. when
                    // the player can no longer afford it.
                    thisButton.onClick.Invoke();
                }
                else if (thisButton.interactable == false)
                {
                    isPressed = false;
                }
                timer = 0;
            }

            timer += Time.deltaTime;
            yield return null;
        }
    }
}
