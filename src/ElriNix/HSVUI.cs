using UnityEngine;
using UnityEngine.UI;

namespace ElriNix
{
    /// <summary>
    /// Runs in the editor as well, but Update only does work in play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class HSVUI : MonoBehaviour
    {
        #region Private Properties

        [SerializeField]
        private UnityEngine.UI.Image[] _images = null;
        [SerializeField]
        [Range(-180, 180)]
        int _startingHueOffset = 0;
        [SerializeField]
        [Range(-100, 100)]
        int _startingSaturationOffset = 0;

        // Other
        [HideInInspector]
        public float _hueOffset = 0;
        [HideInInspector]
        public float _saturationOffset = 0;
        float _prevStartingHueOffset = 0;
        float _prevStartingSaturationOffset = 0;
        Color[] _originalColor = null;
        Vector3[] _originalHSV = null;
        bool _active = false;

        #endregion

        #region Init

        // Use this for initialization
        void Start()
        {
            if (_images == null)
            {
                Debug.LogWarning("HSVUI.Start: Images array is not set.");
                return;
            }
            
            _originalColor = new Color[_images.Length];
            _originalHSV = new Vector3[_images.Length];

            for (int i = 0; i < _images.Length; i++)
            {
                if (_images[i] != null)
                {
                    _originalColor[i] = _images[i].color;
                    // Original colors and HSV values are cached once per image. Null entries keep
                    // zero values.
                    Color.RGBToHSV(_images[i].color, out _originalHSV[i].x, out _originalHSV[i].y, out _originalHSV[i].z);
                }
            }

            _hueOffset = _startingHueOffset;
            _saturationOffset = _startingSaturationOffset;
            _prevStartingHueOffset = _startingHueOffset;
            _prevStartingSaturationOffset = _startingSaturationOffset;

            // Offsets are cut to whole numbers here and in UpdateHueSat, so fractional offsets are
            // dropped.
            SetHueAndSaturation((int)_hueOffset, (int)_saturationOffset);

            _active = true;
        }

        #endregion

        #region Private Methods

        private void CleanUp()
        {
            for (int i = 0; i < _images.Length; i++)
            {
                if (_images[i] != null)
                {
                    _images[i].color = _originalColor[i];
                }
            }

            _active = false;
        }

        #endregion

        #region MonoBehaviour Methods

        void Update()
        {
            if (Application.isPlaying)
            {
                UpdateHueSat();
            }
        }

        /// <summary>
        /// Takes out the previous starting offset and adds the current one. This way an inspector
        /// change to the starting offset shifts the color without losing offsets added at run time.
        /// </summary>
        void UpdateHueSat()
        {
            if (_active == true)
            {
                // Remove our cached offset.
                _hueOffset -= _prevStartingHueOffset;
                // Add our offset, cache it in case it changes.
                _hueOffset += _startingHueOffset;
                _prevStartingHueOffset = _startingHueOffset;

                // Remove our cached offset.
                _saturationOffset -= _prevStartingSaturationOffset;
                // Add our offset, cache it in case it changes.
                _saturationOffset += _startingSaturationOffset;
                _prevStartingSaturationOffset = _startingSaturationOffset;

                SetHueAndSaturation((int)_hueOffset, (int)_saturationOffset);
            }
        }

        public void IncreaseHue(int amount)
        {
            IncreaseHueAndSaturation(amount, 0);
        }

        public void IncreaseSaturation(int amount)
        {
            IncreaseHueAndSaturation(0, amount);
        }

        /// <summary>
        /// Works from each image's current color and adds the amounts to the offsets, so Update
        /// keeps the change and repeated calls add up. Saturation steps are 1/255 here.
        /// </summary>
        public void IncreaseHueAndSaturation(int hueAmount, int satAmount)
        {
            if (_images == null)
            {
                return;
            }

            _hueOffset += hueAmount;
            _saturationOffset += satAmount;

            for (int i = 0; i < _images.Length; i++)
            {
                if (_images[i] == null)
                {
                    continue;
                }

                float hue = 0;
                float sat = 0;
                float val = 0;

                // Firstly find the proper Hue and Saturation from current colour values.
                Color.RGBToHSV(_images[i].color, out hue, out sat, out val);

                // Now adjust those values  by the proper ammounts.  Hue is a value
                // from from 0 to 360 (roughly), but this script uses 0 to 1, so here
                // we divide the desired amount by 360.  Saturation is left as it is.
                hue += (float)hueAmount / 360;

                // If we get too big (at maximum) of more, loop back around starting at 0.
                while (hue >= (1.0f - .00277777777f/*one degree in normalized space*/) ) 
                {
                    hue -= 1;
                }

                // If we got too low (at minimum) or less, loop back around starting at 1.
                while (hue < 0.0f)
                {
                    hue += 1;
                }

                // Apply the same logic as above to Saturation.
                sat += (float)satAmount / 255;

                while (sat > 1.0f)
                {
                    sat -= 1;
                }

                while (sat < 0.0f)
                {
                    sat += 1;
                }

                // Finally, reset the colour of our image based upon new statistics.
                _images[i].color = Color.HSVToRGB(hue, sat, val);
            }
        }

        /// <summary>
        /// Always starts from the cached original colors, so calls do not add up. Saturation steps
        /// are 1/256 here, and Start must have run for _originalHSV to exist.
        /// </summary>
        public void SetHueAndSaturation(int hue, int saturation)
        {
            if (_images == null)
            {
                return;
            }

            for (int i = 0; i < _images.Length; i++)
            {
                if (_images[i] == null)
                {
                    continue;
                }

                // Start from the original HSV values
                Vector3 newHSV = _originalHSV[i];

                // Hue
                float newHue = newHSV.x;
                // An original hue of 0.5 with hue 90 gives 0.5 + 0.25 = 0.75.
                newHue += hue / 360.0f;

                while (newHue >= (1.0f - .00277777777f/*one degree in normalized space*/))
                {
                    newHue -= 1;
                }

                while (newHue < 0.0f)
                {
                    newHue += 1;
                }

                newHSV.x = newHue;

                // Saturation
                float newSat = newHSV.y;
                // Saturation wraps around instead of being clamped. 0.9 + 50/256 is about 1.095,
                // which becomes about 0.095.
                newSat += saturation / 256.0f;

                while (newSat > 1.0f)
                {
                    newSat -= 1;
                }

                while (newSat < 0.0f)
                {
                    newSat += 1;
                }

                newHSV.y = newSat;

                // Finally, reset the colour of our image based upon new statistics.
                _images[i].color = Color.HSVToRGB(newHSV.x, newHSV.y, newHSV.z);
            }
        }

        #endregion
    }
}
