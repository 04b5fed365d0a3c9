using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Holds the boxes that are its children, found by their boxType, and shows or hides them.
    /// </summary>
    public class UiManager : MonoBehaviour
    {
        public Dictionary<UiBoxType, UiBoxBase> UiBoxTable { get; } = new Dictionary<UiBoxType, UiBoxBase>();

        void Awake()
        {
            // Inactive boxes are included, so every box is known before it is first shown.
            foreach (Transform child in transform)
            {
                var box = child.GetComponent<UiBoxBase>();
                if (box) UiBoxTable[box.boxType] = box;
            }
        }

        void Start()
        {
            foreach (var box in UiBoxTable.Values)
            {
                box.OnInit();
            }
            ShowBox(UiBoxType.MainUi);
        }

        public UiBoxBase ShowBox(UiBoxType type)
        {
            var box = UiBoxTable[type];
            box.ShowBox();
            return box;
        }

        public void HideBox(UiBoxType type)
        {
            UiBoxTable[type].HideBox();
        }
    }
}
