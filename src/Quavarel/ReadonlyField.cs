using UnityEngine;

namespace Quavarel {
    /// <summary>
    /// This attribute will allow the use of a designer variable on the inspector, but will not allow changes to the set value by the designer. 
    /// </summary>
    public class ReadonlyField : PropertyAttribute {}
}
