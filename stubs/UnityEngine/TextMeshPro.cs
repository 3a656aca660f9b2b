// Stand-in for Unity: TextMeshPro text and dropdown (no mesh: the text, its settings and its character count).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Center = 514
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis,
        Masking,
        Truncate
    }

    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract class TMP_Text : Graphic
    {
        /// Rebuilt only by ForceMeshUpdate, so it lags behind text until then, as in TextMeshPro.
        [NonSerialized]
        private TMP_TextInfo info;

        public string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public TMP_TextInfo textInfo => info ??= new TMP_TextInfo();

        /// Like TextMeshPro, an inactive text is not rebuilt unless ignoreActiveState is set.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (ignoreActiveState || isActiveAndEnabled)
            {
                textInfo.characterCount = CountCharacters(text);
            }
        }

        /// Every character counts (spaces and line breaks too) except rich-text tags such as <b> or </color=#fff>.
        private static int CountCharacters(string value)
        {
            int count = 0;
            for (int i = 0; value != null && i < value.Length; i++)
            {
                int close = value[i] == '<' ? value.IndexOf('>', i + 1) : -1;
                int start = i + 1 < value.Length && value[i + 1] == '/' ? i + 2 : i + 1;
                if (close > start && (char.IsLetter(value[start]) || value[start] == '#'))
                {
                    i = close;
                    continue;
                }

                count++;
            }

            return count;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        private int current;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        /// Shown while nothing is picked; only a dropdown with one can hold -1.
        public Graphic placeholder { get; set; }

        /// As in TextMeshPro: clamped to the options, and left alone while there are none.
        public int value
        {
            get => current;
            set
            {
                if (options.Count > 0)
                {
                    current = Mathf.Clamp(value, placeholder != null ? -1 : 0, options.Count - 1);
                }
            }
        }
    }
}
