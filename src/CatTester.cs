/*
 * Declares a component that adds nothing to its base behaviour.
 */
using Catastrophe;
using Quavarel;
using UnityEngine;
using Quavarel.Managers;

public class CatTester : KoBaseMonoBehaviour {
}
