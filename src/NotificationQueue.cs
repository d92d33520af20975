/*
 * Shows queued messages one at a time. Enqueue stores each text and its duration in parallel
 * queues, and Update starts the next message when the label is empty and the base animator layer
 * is in Idle. A coroutine then animates the message out after its duration.
 */
using UnityEngine;
using System.Collections;
using Quavarel.Managers;
using System.Collections.Generic;
using UnityEngine.UI;

public class NotificationQueue : KoSingletonManager<NotificationQueue>
{
	[SerializeField]
	protected Animator animator;

	[SerializeField]
	protected Text textLabel;
	
	protected Queue<string> messageQueue = new Queue<string>();

	protected Queue<float> messageDuration = new Queue<float>();

	protected override void Awake()
	{
		base.Awake();
		textLabel.text = null;
	}

	protected void Update()
	{
		// An empty label means nothing is showing; DelayAnimateOut clears it when the message
		// ends.
		if (messageQueue.Count > 0 && string.IsNullOrEmpty(textLabel.text))
		{
			if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			{
				textLabel.text = messageQueue.Dequeue();
				animator.SetTrigger("AnimateIn");

				StartCoroutine(DelayAnimateOut());
			}
		}
	}

	protected IEnumerator DelayAnimateOut()
	{
		yield return new WaitForSeconds(messageDuration.Dequeue());
		animator.SetTrigger("AnimateOut");
		textLabel.text = null;
	}

	public void Enqueue(string message, float duration = 3.0f)
	{
		messageQueue.Enqueue(message);
		messageDuration.Enqueue(duration);
	}
}
