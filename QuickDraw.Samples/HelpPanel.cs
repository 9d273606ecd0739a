/*
 * Sets the optional help-panel controls from current state when the object starts: the slider and
 * fade toggle read QDraw's settings, and the rotation toggle reads the first DemoBase found.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuickDraw.Samples
{
    internal class HelpPanel : MonoBehaviour
    {
        public Slider pixelSizeMultiplierSlider;
        public Toggle autoRotationToggle;
        public Toggle alphaFadeoutToggle;

        private void Start()
        {
            if (pixelSizeMultiplierSlider != null)
            {
                pixelSizeMultiplierSlider.value = QDraw.PixelSizeMultiplier;
            }

            if (alphaFadeoutToggle != null)
            {
                alphaFadeoutToggle.isOn = QDraw.AlphaFadeOut;
            }

            if (autoRotationToggle != null)
            {
                var demoBase = FindObjectOfType<DemoBase>();
                if (demoBase != null)
                {
                    autoRotationToggle.isOn = demoBase.UseAutoRotation;
                }
                else
                {
                    autoRotationToggle.isOn = true;
                }
            }
        }
    }
}
