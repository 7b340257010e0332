/*
 * Shows debug messages as lines of text on screen that hold for a delay and then fade out. A
 * singleton component owns the parent transform, the text template, the colours and the timings.
 * Log clones the hidden template, sets its text and colour, parents the clone under the console
 * and starts DisplayTextAsync on the instance. That coroutine waits _delay seconds, fades alpha
 * over _disparitionDuration and then destroys the line. Every logging method carries
 * Conditional("DEBUG"), so calls are dropped where that symbol is undefined; only Log(string,
 * Color) has a body.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace ElriNix
{
    public class EtInGameDebugConsole : EtSingletonComponent<EtInGameDebugConsole>
    {
        #region Inspector fields
        [SerializeField] private Transform _console = null;
        [SerializeField] private GameObject _textModel = null;
        [SerializeField] private float _delay = 1.0f;
        [SerializeField] private float _disparitionDuration = 1.0f;
        [SerializeField] private Color _infoColor = Color.white;
        [SerializeField] private Color _warningColor = Color.yellow;
        [SerializeField] private Color _errorColor = Color.red;
        #endregion

        #region Static fields
        /// <summary>
        /// Static so it can mute logging before any instance exists; Log checks it before touching
        /// Instance.
        /// </summary>
        private static bool _enable = true;
        #endregion

        #region Properties

        public static bool Enable
        {
            get { return _enable; }
            set { _enable = value; }
        }

        #endregion

        [Conditional("DEBUG")]
        public static void Log(string pText, Color pColor)
        {
            if (Enable == false) return;

            // The template is switched on just for the copy so the clone starts active, then
            // switched off again so the template stays hidden.
            EtSingletonComponent<EtInGameDebugConsole>.Instance._textModel.SetActive(true);
            var textReference = Instantiate(EtSingletonComponent<EtInGameDebugConsole>.Instance._textModel).GetComponent<Text>();
            EtSingletonComponent<EtInGameDebugConsole>.Instance._textModel.SetActive(false);

            textReference.text = pText;
            textReference.color = pColor;
            textReference.transform.SetParent(EtSingletonComponent<EtInGameDebugConsole>.Instance._console);
            // SetParent keeps the world transform by default, which can leave an unexpected local
            // scale; this resets it.
            textReference.transform.localScale = Vector3.one;

            EtSingletonComponent<EtInGameDebugConsole>.Instance.StartCoroutine(EtSingletonComponent<EtInGameDebugConsole>.Instance.DisplayTextAsync(textReference));
        }

        [Conditional("DEBUG")]
        public static void LogFormat(Color pColor, string pLog, params object[] pArgs) {}

        [Conditional("DEBUG")]
        public static void Log(string pLog) {}

        [Conditional("DEBUG")]
        public static void Log(object pLog) {}

        [Conditional("DEBUG")]
        public static void LogFormat(string pLog, params object[] pArgs) {}

        [Conditional("DEBUG")]
        public static void LogWarning(string pLog) {}

        [Conditional("DEBUG")]
        public static void LogWarning(object pLog) {}

        [Conditional("DEBUG")]
        public static void LogWarningFormat(string pLog, params object[] pArgs) {}

        [Conditional("DEBUG")]
        public static void LogError(string pLog) {}

        [Conditional("DEBUG")]
        public static void LogError(object pLog) {}

        [Conditional("DEBUG")]
        public static void LogErrorFormat(string pLog, params object[] pArgs) {}

        private IEnumerator DisplayTextAsync(Text pDebugLabel)
        {
            // Time.deltaTime is scaled, so both the hold and the fade freeze while Time.timeScale
            // is zero.
            float time = _delay;

            while (time > 0)
            {
                time -= Time.deltaTime;
                yield return null;
            }

            time = _disparitionDuration;

            while (time > 0 )
            {
                Color textColor = pDebugLabel.color;
                // Lerp(0, 1, t) is just t here, so alpha falls linearly: with a 1 s fade and 0.25
                // s left, alpha is 0.25.
                textColor.a = Mathf.Lerp(0, 1, time / _disparitionDuration);
                pDebugLabel.color = textColor;

                time -= Time.deltaTime;
                yield return null;
            }

            Destroy(pDebugLabel.gameObject);
        }
    }
}
