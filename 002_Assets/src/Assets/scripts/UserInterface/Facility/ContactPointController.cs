/*
 * Shows where colliding shapes touch and how close their nearest points are, as UI overlays.
 * SetContactPoints fills a fixed pool of marker views and plays a collision sound when the contact
 * count rises; HideContactPoints clears every overlay and resets that count. SetClosestPoints
 * turns two world points into a pair of local-space segments around their midpoint, plus a
 * distance label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UserInterface.Generic;

using Data.Json;
using Data.User;
using System;
using UserInterface.Dialogs;
using Line = UserInterface.Generic.LineRendererUI.Line;

namespace UserInterface.Facility {
    public class ContactPointController : MonoBehaviour {
        [SerializeField] private RectTransform[] m_ContactPointViews;

        [SerializeField] private LineRendererUI m_ClosestCollisionPt;
        [SerializeField] private Text m_txtClosestDistance;

        [SerializeField] private float _thickness = 1f;

        /// <summary>
        /// Contact count from the previous call, used to detect new contacts.
        /// </summary>
        private int m_ContactCount;

        private void Awake() {
            HideContactPoints();
        }

        public void SetContactPoints(Vector2[] contactPoints) {
            // Extra contact points beyond the pool are ignored, and unused views are hidden.
            for(int i = 0; i < m_ContactPointViews.Length; ++i) {
                if(i >= contactPoints.Length) {
                    m_ContactPointViews[i].gameObject.SetActive(false);
                    continue;
                }
                m_ContactPointViews[i].position = contactPoints[i];
                m_ContactPointViews[i].gameObject.SetActive(true);
            }

            // The sound plays only on an increase: going from 1 to 3 contacts plays it, going from
            // 3 to 2 just lowers the count, so a later return to 3 plays it again.
            if(m_ContactCount < contactPoints.Length) {
                if (UserProfile.currentUser.userPrefs.collisionSoundEnabled) {
                    AudioManager.PlayCollisionSound();
                }
                m_ContactCount = contactPoints.Length;
            } else if(m_ContactCount > contactPoints.Length) {
                m_ContactCount = contactPoints.Length;
            }
        }

        public void HideContactPoints() {
            // Resetting to zero makes the next non-empty contact set trigger the sound.
            m_ContactCount = 0;
            foreach(var pt in m_ContactPointViews) {
                pt.gameObject.SetActive(false);
            }

            m_ClosestCollisionPt.enabled = false;
            m_txtClosestDistance.enabled = false;
        }

        public void SetClosestPoints(Vector2[] closestPts, string text) {
            m_ClosestCollisionPt.enabled = (closestPts.Length != 0);
            m_txtClosestDistance.enabled = (closestPts.Length != 0);

            if (closestPts.Length != 0) {
                // A non-empty array needs at least two entries, and it is overwritten in place
                // with local-space points.
                closestPts[0] = this.transform.InverseTransformPoint(closestPts[0]);
                closestPts[1] = this.transform.InverseTransformPoint(closestPts[1]);

                Vector2 mid = (closestPts[0] + closestPts[1]) / 2.0f;
                Vector2 dv = closestPts[0] - closestPts[1];

                float magnitude = dv.magnitude;

                dv.Normalize();

                m_ClosestCollisionPt.GetComponent<RectTransform>().anchoredPosition = mid;

                closestPts[1] -= mid;
                closestPts[0] -= mid;

                // The angle is folded into 0–90, so factor runs from 40 for a horizontal gap to 20
                // for a vertical one; at 45° t is 0.5 and factor is 30.
                float angle = Vector2.Angle(dv, Vector2.right);
                if (angle > 90) { angle = 180 - angle; }

                float t = angle / 90;
                float factor = 40 - (20 * t);
                var lines = new Line[2];
                lines[0] = new Line(closestPts[0], dv * factor, _thickness);
                lines[1] = new Line(closestPts[1], dv * -factor, _thickness);

                // Segments are drawn only when the gap exceeds both lengths combined; with factor
                // 30, the distance must be above 60.
                if (magnitude > factor * 2) {
                    m_ClosestCollisionPt.Initialize(lines);
                }
                m_ClosestCollisionPt.enabled = (magnitude > factor*2);

                m_txtClosestDistance.text = text;
            }
        }
    }
}
