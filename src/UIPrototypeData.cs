/*
 * Serializable description of one UI screen: its ID, category, entity type and a Resources path
 * for its prefab. The prefab is loaded on first access during play and then cached; outside play
 * mode no load happens.
 */
using UnityEngine;

public class UIPrototypeData : Quavarel.UI.IUIPrototype {

    [SerializeField]
    protected string id;
    [SerializeField]
    protected string category;
    [SerializeField]
    protected Quavarel.UI.UIEntityType entityType;

    [System.NonSerialized]
    protected GameObject prefab; // Cached when loaded
    [SerializeField]
    public string prefabID;

    public string ID { get { return id; } set { id = value; } }
    public string Category { get { return category; } set { category = value; } }
    public Quavarel.UI.UIEntityType EntityType { get { return entityType; } set { entityType = value; } }

    public object Prefab
    {
        get
        {
            // Resources.Load returns null when no prefab exists at the path, and the load is then
            // retried on every access.
            if (prefab == null && UnityEngine.Application.isPlaying)
            {
                prefab = Resources.Load<GameObject>(prefabID);
            }
            return prefab;
        }
    }

    public Quavarel.UI.PopupBlockMode BlockMode { get; set; }
}
