/*
 * Shows a progress bar with a percentage label and a body text, built from a prefab by Create. A
 * caller hands it an ImageDownloader or a UnityWebRequest through SetProgress, and Update then
 * reads that source every frame until the caller calls Close.
 */
using UnityEngine;
using UnityEngine.UI;
using Systems.Networking;
using UnityEngine.Networking;

namespace UserInterface.Dialogs
{
    public class ProgressDialog : MonoBehaviour
    {
        [SerializeField] private Image m_ProgressBar = null;
        [SerializeField] private Text m_txtProgress = null;
        [SerializeField] private Text m_txtBody = null;

        private ImageDownloader	m_ImageDownloader	= null;
        private UnityWebRequest	m_WebRequest		= null;

        public float progress
        {
            get
            {
                return m_ProgressBar.fillAmount;
            }
            set
            {
                m_ProgressBar.fillAmount = value;
                // The value is treated as a fraction: 0.456 gives 45.6, which N0 formats with no
                // decimals as "46%".
                m_txtProgress.text = (value * 100f).ToString("N0") + "%";
            }
        }

        public void SetProgress(ImageDownloader downloader)
        {
            m_ImageDownloader = downloader;
            progress = downloader.progress;
        }

        public void SetProgress(UnityWebRequest request)
        {
            m_WebRequest = request;
            progress = m_WebRequest.downloadProgress;
        }

        void Update()
        {
            if(m_ImageDownloader != null)
            {
                progress = m_ImageDownloader.progress;
            }
            // If both sources were set, the web request is read second, so its value is the one
            // shown each frame.
            if(m_WebRequest != null)
            {
                progress = m_WebRequest.downloadProgress;
            }
        }

        public void Close()
        {
            Destroy(gameObject);
        }

        public static ProgressDialog Create(string body)
        {
            ProgressDialog dialog = Object.Instantiate(Resources.Load<GameObject>("Dialogs/ProgressDialog")).GetComponent<ProgressDialog>();

            dialog.m_txtBody.text = body;

            return dialog;
        }
    }   //  END Class ProgressDialog
}   //  END Namespace UserInterface.Dialogs
