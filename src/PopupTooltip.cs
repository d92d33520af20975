/*
 * Shows a small panel with a title, a description and an icon taken from a Tooltip's data, placed
 * relative to that tooltip, and moves it back to its recorded position when hidden. The original
 * parent and position are captured once, on the first Show that gets a tooltip. Hide only acts
 * after a Show. While enabled, the panel holds one Popup entry on the GamePhases stack, which is
 * popped on disable.
 */
using UnityEngine;
using UnityEngine.UI;

using Quavarel;

/** UI that pops up on top of the tooltip UI. Currently used to display injury effect display info for random events. */
public class PopupTooltip : KoBaseMonoBehaviour
{
    [SerializeField] private Text title;
    [SerializeField] private Text desc;
    [SerializeField] private Image image;

	protected Tooltip tooltip;
	protected TooltipData data;
    private Transform oldParent;
	private bool isVisible = false;

	private Vector3 oldPosition = Vector3.zero;

	public void Update()
	{
		// Local scale is reset to one every frame, undoing any scale change left by the
		// reparenting in Show.
		transform.localScale = Vector3.one;
	}

	public void Show(Tooltip tooltip)
	{
		this.tooltip = tooltip;
		if(tooltip != null)
		{
			data = tooltip.Data;
			// Captured only once, so later Shows don't overwrite the home parent and position with
			// tooltip-relative values.
			if(oldParent == null)
			{
                oldParent = transform.parent;
				oldPosition = transform.position;
			}

			SetAlignment(tooltip.alignment);

			// Parenting under the tooltip with worldPositionStays false places the panel at its
			// local offset from the tooltip. Reparenting back with true then keeps that world
			// position while restoring the original parent.
			this.transform.SetParent(tooltip.transform, false);
            this.transform.SetParent(oldParent, true);

            if (data != null)
            {
                if(title != null)
                {
                    // An empty string hides the label rather than showing a blank line; the
                    // description below follows the same rule.
                    if (string.IsNullOrEmpty(data.title))
                    {
                        title.gameObject.SetActive(false);
                    }
                    else
                    {
                        title.gameObject.SetActive(true);
                        title.text = data.title;
                    }
                }

                if (desc != null)
                {
                    if (string.IsNullOrEmpty(data.desc))
                    {
                        desc.gameObject.SetActive(false);
                    }
                    else
                    {
                        desc.gameObject.SetActive(true);
                        desc.text = data.desc;
                    }
                }

                if (image != null)
                {
                    // If the icon can't be loaded, the image keeps its previous sprite.
                    Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_dialogue", data.iconID);
                    if(sprite != null)
                    {
                        image.sprite = sprite;
                    }
                }
            }
		}

		// This is set even when tooltip is null, so a later Hide still moves the panel back.
		isVisible = true;
	}

	public void Hide() 
	{
		if (isVisible)
		{
			// Only the position is restored here, because the parent was already put back in Show.
			transform.position = oldPosition;
			isVisible = false;
		}
	}

	protected void SetAlignment(Tooltip.Alignment alignment)
    {
		
	}

    void OnEnable()
    {
        Catastrophe.GamePhases.Get.Push(Catastrophe.GamePhase.Popup);
    }

    void OnDisable()
    {
        Catastrophe.GamePhases.Get.Pop();
    }
	
}
