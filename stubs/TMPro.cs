// Stand-in for TextMeshPro (TMP_Text, TextMeshProUGUI): components holding their text and colour, nothing drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] private string _text = "";
        [SerializeField] private Color _color = new Color(1f, 1f, 1f, 1f);

        public string text
        {
            get => _text;
            set => _text = value;
        }

        public Color color
        {
            get => _color;
            set => _color = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
