/*
 * Drives a dropped reward box. The box counts down destroyTime and collects itself when the time
 * runs out, or earlier on mouse release. Collection is refused while the global UI is disabled. It
 * stops the box's physics, turns off its collider and records the start and target positions. Each
 * frame after that, the box moves toward the target and fades out until animationLength reaches
 * zero, and then it is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

using Quavarel;
using Quavarel.Tabs;
using Quavarel.Utils;
using Quavarel.Audio;
using Quavarel.Managers;

namespace Catastrophe
{
	class RewardBoxDrop : MonoBehaviour
	{
		[SerializeField]
		protected Image boxImage;

		private bool collected = false;

		private Vector2 boxPosition;
		private Vector2 targetPosition;

		public float destroyTime = 3f;
		public float animationLength = 1f;

		public void Start()
		{
		}
		public void Update()
		{
			if (collected)
			{
				// animationLength counts down and doubles as the lerp factor. With the default of
				// 1, t goes from 1 to 0, so the box moves from boxPosition to targetPosition while
				// alpha falls from 1 to 0. Lerp clamps any value above 1.
				float zero = animationLength -= Time.deltaTime;
				gameObject.GetComponent<Rigidbody2D>().position = Vector2.Lerp(targetPosition, boxPosition, zero);

				Color color = gameObject.GetComponent<Image>().color;
				float output = Mathf.Lerp(0, 1, zero);
				color.a = output;

				gameObject.GetComponent<Image>().color = color;

				if (animationLength <= 0f)
				{
					Destroy(gameObject);
				}
			}
			else
			{
				destroyTime -= Time.deltaTime;

				if (destroyTime <= 0f)
				{
					BoxCollected();
				}
			}

		}

		public void SetGachaLoot(string loot)
		{
			if (boxImage != null)
			{
			}
				
		}

		public void OnMouseUp()
		{
			if (!collected)
			{
				BoxCollected();
			}
		}

		private void BoxCollected()
		{
			// While the UI is disabled nothing changes. A timed-out box therefore calls this again
			// every frame until the UI is enabled.
			if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled) {
				gameObject.GetComponent<Rigidbody2D>().gravityScale = 0;
				gameObject.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
				boxPosition = gameObject.transform.position;
				gameObject.GetComponent<Collider2D>().enabled = false;
				targetPosition = KoSingletonManager<GlobalUI>.Get.GetBoxTargetPosition();
				collected = true;
			}
		}
	}
}
