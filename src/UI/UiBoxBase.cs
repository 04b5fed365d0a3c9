/*
 * Base for every UI panel. A box shows itself by activating and moving to the last sibling, so it
 * draws above its siblings, and hides by deactivating. It opens and closes other boxes through the
 * UiManager found in Awake. Subclasses override OnInit, ShowBox and HideBox.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class UiBoxBase : MonoBehaviour
    {
        public UiBoxType boxType;
        private UiManager manager;

        void Awake()
        {
            manager = FindObjectOfType<UiManager>();
        }

        public virtual void OnInit() { }

        public virtual void ShowBox()
        {
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
        }

        public virtual void HideBox()
        {
            gameObject.SetActive(false);
        }

        public void PushBox(string typeStr)
        {
            // Enum.Parse is case-sensitive and throws on a name that is not a UiBoxType member.
            UiBoxType type = (UiBoxType)System.Enum.Parse(typeof(UiBoxType), typeStr);
            manager.ShowBox(type);
        }

        public UiBoxBase PushBox(UiBoxType type)
        {
            // Returns the box that was shown so callers can cast it to its concrete type, as the
            // AskUi and TipUi callers do.
            return manager.ShowBox(type);
        }

        public void HideBox(UiBoxType type)
        {
            manager.HideBox(type);
        }
    }
}
