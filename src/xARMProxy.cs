/*
 * An empty component that also runs in edit mode because of ExecuteInEditMode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class xARMProxy : MonoBehaviour
{
}
