/*
 * Restarts the game: after resetting player info it destroys every object carrying an ILoadable
 * component, shuts down events, fades the label out and loads the Bootstrap scene.
 */
using Catastrophe;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Utils;
using Quavarel.Managers;
using UnityEngine.UI;

public class Cobbler : KoBaseMonoBehaviour {
	#region Protected
	[SerializeField]
	protected Text label;

	/// <summary>
	/// contains all destroyed objects
	/// </summary>
	protected List<GameObject> destroyedObjects = new List<GameObject>();
	#endregion

	#region MonoBehaviour Methods

	protected override void Start()
    {
		base.Start();
		StartCoroutine(DelayDestroyLoaders());
	}

	public IEnumerator DelayDestroyLoaders() {
		destroyedObjects.Clear();

		KoSingletonManager<PlayerInfo>.Get.Reset(MainGame.GameNow, false);

		yield return new WaitForSeconds(0.5f);
		foreach (var component in FindObjectsOfType<Component>()) {
			if(component != null && component is ILoadable) {
				GameObject o = component.gameObject;
				// One object can hold several ILoadable components, so the list stops it from
				// being destroyed or counted twice.
				if(o && !destroyedObjects.Contains(o)) {
					destroyedObjects.Add(o);
					Destroy(o);
				}
			}
		}

		KoEvents.Shutdown();

		KoLogger.Log(string.Format("{0} objects destroyed", destroyedObjects.Count));

		float alpha = 1f;
		while(alpha > 0f) {
			label.color = new Color(1, 1, 1, alpha);
			yield return new WaitForEndOfFrame();

			// Alpha drops by frame time, so the fade from opaque to clear takes about one second.
			alpha -= Time.deltaTime;
		}

		KoSceneTools.LoadScene("Bootstrap");
	}
	#endregion
}
