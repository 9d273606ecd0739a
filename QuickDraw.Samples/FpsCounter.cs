/*
 * Counts frames over roughly one-second windows and writes the total, after prefix, into the Text
 * component on the same object; VSyncEnabled lets UI switch vertical sync.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace QuickDraw.Samples
{
    internal class FpsCounter : MonoBehaviour
    {
        public string prefix = "FPS: ";

        private Text textControl;
        private float timeout;
        private int frameCount;

        private void Start()
        {
            textControl = GetComponent<Text>();
        }

        [UsedImplicitly]
        public bool VSyncEnabled
        {
            get { return QualitySettings.vSyncCount != 0; }
            set { QualitySettings.vSyncCount = value ? 1 : 0; }
        }

        private void Update()
        {
            timeout -= Time.deltaTime;
            if (timeout < 0)
            {
                textControl.text = prefix + frameCount;
                frameCount = 0;
                // Adding one second keeps any overshoot, so windows don't drift; timeout starts at
                // 0, so the first Update already shows the prefix followed by 0.
                timeout += 1f;
            }

            frameCount++;
        }
    }
}
