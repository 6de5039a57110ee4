/*
 * Colors each day column's background, using the weekend color where the day label reads exactly
 * "S" and the weekday color for any other text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Order66
{
   public class ForecasterColumnColor : MonoBehaviour
    {
        [SerializeField] private TMP_Text[] _days;
        [SerializeField] private Image[] _backgroundImages;
        [SerializeField] private Color _weekdayColor;
        [SerializeField] private Color _weekendColor;

        /// <summary>
        /// _days is indexed in parallel with _backgroundImages, so it needs at least as many
        /// entries.
        /// </summary>
        public void SetColumnColor()
        {
            for(int i = 0; i < _backgroundImages.Length; i++)
            {
                if (_days[i].text == "S")
                {
                    _backgroundImages[i].color = _weekendColor;
                }
                else
                {
                    _backgroundImages[i].color = _weekdayColor;
                }
            }
        }
    }
}
