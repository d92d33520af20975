/*
 * A singleton that shows side notifications one at a time. Enqueue only queues a message. Update
 * spawns the next popup only while no popup is current. A coroutine closes that popup after its
 * duration and clears currentPopup, which lets the next queued message show on a later frame.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SideNotificationQueue : KoSingletonManager<SideNotificationQueue>
{
    /// <summary>
    /// Null means no popup is showing; Update uses this as the gate for dequeuing.
    /// </summary>
    protected UITHandle<PopupNotification> currentPopup;
    protected Queue<NotificationMessage> messageQueue = new Queue<NotificationMessage>();

    protected class NotificationMessage {
        public float duration = 3.0f;
        public string prototype = "ui_popup_notification";
        public string title = string.Empty;
        public string desc = string.Empty;
        public string spriteAtlas = string.Empty;
        public string sprite = string.Empty;
    }

    protected void Update () {
        if (messageQueue.Count > 0 && currentPopup == null) {
            var message = messageQueue.Dequeue();
            var proto = GlobalUI.Get.FullscreenUI.GetPrototype (message.prototype);
            currentPopup = GlobalUI.Get.FullscreenUI.SpawnEntityType<PopupNotification> (proto, message.title, message.desc, message.spriteAtlas, message.sprite);
            // The popup closes after message.duration seconds, which is 3 unless the caller passes
            // another value.
            StartCoroutine (DelayAnimateOut (message.duration));
        }
	}

    protected IEnumerator DelayAnimateOut (float duration) {
        yield return new WaitForSeconds (duration);
        // Clearing the handle after the close animation starts lets Update dequeue the next
        // message.
        if (currentPopup != null) {
            currentPopup.Entity.AnimateAndClose ();
            currentPopup = null;
        }
    }

    /// <summary>
    /// message1 becomes the title and message2 the description; the sprite fields default to empty
    /// strings.
    /// </summary>
    public void Enqueue (string message1, string message2 = "", string spriteAtlas = "", string sprite = "", float duration = 3.0f, string prototype = "ui_popup_notification") {
        NotificationMessage message = new NotificationMessage ();
        message.title = message1;
        message.desc = message2;
        message.spriteAtlas = spriteAtlas;
        message.sprite = sprite;
        message.duration = duration;
        message.prototype = prototype;
        messageQueue.Enqueue (message);
    }
}
