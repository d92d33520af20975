/*
 * A shop row that scrolls horizontally and has one tab button per entry. The selected button is
 * shown by making it non-interactable. ContstructRow adds the missing buttons and jumps to item 0.
 * The SHOPROWSCROLLED event re-marks whichever item sits nearest the centre of the scroll view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.UI;

namespace Catastrophe
{
    public class ShopScrollRowEntry : ShopRowEntry, IEventListener
    {
        /// <summary>
        /// Event name that makes every registered scroll row re-check its centred item.
        /// </summary>
        public static string SHOPROWSCROLLED = "Scrolled_shop_row";

        [SerializeField] private GameObject tabButtons;
        [SerializeField] private Transform buttonContainer;
        [SerializeField] private ScrollRect rect;
        [SerializeField] private float timeToChange;
        private float timer = 0;


        List<ScrollSnapButton> buttons = new List<ScrollSnapButton>();
        
        public override void ContstructRow(ShopCategoryEntry category)
        {
            base.ContstructRow(category);

            KoEvents.RegisterEventListener(SHOPROWSCROLLED, this, param => ChangeSelectedButtonOnScroll());

            // The button count grows to match the whole category's Entries count, not this row's
            // children. Existing buttons are reused, and the shown code never removes any.
            for (int i = 0; i < category.Entries.Count; i++)
            {
                if (i >= buttons.Count)
                {
                    GameObject go = Instantiate(tabButtons);
                    go.transform.SetParent(buttonContainer, false);
                    ScrollSnapButton scrollButton = go.GetComponent<ScrollSnapButton>();
                    // Each button's Index equals its position in buttons, which is the index that
                    // GoToItem and the centre lookup compare against.
                    scrollButton.Index = buttons.Count;
                    scrollButton.rect = this;
                    buttons.Add(scrollButton);
                }
            }

            if (buttons.Count > 0)
                GoToItem(0);
        }

        public void GoToItem(int index)
        {
            // Only the button for index is disabled; every other button stays clickable.
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].button.interactable = i != index;
            }

            rect.HorizontalCenterOnObjectAtIndex(index, ScrollRectJustification.CENTER);
        }

        public void ChangeSelectedButtonOnScroll()
        {
            // get the current index of selected entry.
            int index = CatUIExtension.ObjectClosestToCenter(rect);
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].button.interactable = i != index;
            }
        }
    }
}
