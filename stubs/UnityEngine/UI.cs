// Stand-in for Unity's UI package (UnityEngine.UI): Text, Image and Button as plain state. A Text
// prints each new text to standard output, standing in for the screen.
using System;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        private string _text = "";

        public string text
        {
            get => _text;
            set
            {
                if (value != _text) Console.WriteLine(value);
                _text = value;
            }
        }
    }

    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
    }
}
