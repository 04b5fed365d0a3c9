using UnityEngine.UI;

namespace Assets.Scripts.UI.UiBoxes
{
    /// <summary>
    /// Shows a short message; its close button hides the box.
    /// </summary>
    public class TipUiBox : UiBoxBase
    {
        public Text tipText;

        public void SetTip(string tip)
        {
            tipText.text = tip;
        }
    }
}
