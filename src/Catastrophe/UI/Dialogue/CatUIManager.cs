using Quavarel.UI;

namespace Catastrophe.UI.Dialogue
{
    /// <summary>
    /// The UI manager the game's dialogue popups are spawned with.
    /// </summary>
    public class CatUIManager : UIManager
    {
    }
}
