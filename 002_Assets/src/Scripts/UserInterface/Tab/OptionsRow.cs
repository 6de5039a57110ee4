/*
 * Lays out a row of options: each given RectTransform is moved into the matching container and
 * stretched to fill it, unused containers are hidden, and only the separators between shown
 * elements stay visible.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UserInterface.Tab
{
    public sealed class OptionsRow : MonoBehaviour
    {
        [SerializeField]
        private RectTransform[] m_Containers;
        [SerializeField]
        private GameObject[] m_Separators;

        #region Public Methods

        /// <summary>
        /// Initializes the visible options by assigning them to the relevant containers
        /// </summary>
        public void SetElements(params RectTransform[] elements)
        {
            if (elements.Length > m_Containers.Length)
                throw new ArgumentOutOfRangeException("elements");

            for (var i = 0; i < m_Containers.Length; i++)
                m_Containers[i].gameObject.SetActive(i < elements.Length);

            // With 3 elements, separators 0 and 1 are shown and later ones hidden; with no
            // elements the bound is -1, so all are hidden.
            for (var i = 0; i < m_Separators.Length; i++)
                m_Separators[i].SetActive(i < elements.Length - 1);


            for (var i = 0; i < elements.Length; i++)
            {
                elements[i].SetParent(m_Containers[i]);
                elements[i].anchorMin = Vector2.zero;
                elements[i].anchorMax = Vector2.one;
                elements[i].offsetMin = Vector2.zero;
                elements[i].offsetMax = Vector2.zero;
            }
        }

        #endregion
    }
}
