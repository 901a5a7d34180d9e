// Plain stand-in for the two TMPro types that DropdownSample uses; they hold a value and draw nothing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value;
    }
}
