// Stand-in for Unity's UnityEngine.EventSystems, for running Rain Cycler without the game.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        // the one woken last
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        private void Awake() => current = this;
        internal static void ClearAll() => current = null;
    }
}
