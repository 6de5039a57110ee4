/*
 * Keeps a named status with a background colour stored as an HTML hex string. The Color and a
 * matching text colour are derived from that string on each read.
 */
using UnityEngine;

namespace Data.Json
{
    [System.Serializable]
    public sealed class StatusCategory
    {
        [SerializeField]
        private string backColor = null;

        public string statusName;
        public Color backgroundColor
        {
            get
            {
                Color color;
                ColorUtility.TryParseHtmlString(backColor, out color);
                return color;
            }
            set
            {
                // Stored as "#RRGGBBAA", so the getter parses the alpha back as well.
                backColor = "#" + ColorUtility.ToHtmlStringRGBA(value);
            }
        }

        public Color textColor
        {
            get { return AppConstants.GetTextColorForBackground(backgroundColor); }
        }

        public StatusCategory(string name, Color backgroundColor)
        {
            this.statusName = name;
            this.backgroundColor = backgroundColor;
        }

        public StatusCategory(StatusCategory clone)
        {
            CopyFrom(clone);
        }

        public void CopyFrom(StatusCategory clone)
        {
            this.statusName = clone.statusName;
            // The raw string is copied, so the colour is not parsed or reformatted.
            this.backColor = clone.backColor;
        }

        /// <summary>
        /// Compares the stored hex strings, so two colours match only when their strings match
        /// exactly.
        /// </summary>
        public bool DataEquals(StatusCategory statusCategory)
        {
            if (statusName != statusCategory.statusName)
            {
                return false;
            }
            if (backColor != statusCategory.backColor)
            {
                return false;
            }
            return true;
        }
    }
}
