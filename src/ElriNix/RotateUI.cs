/*
 * Spins the object about its local z axis at _rotationRate degrees per second of scaled time;
 * negative values turn it the opposite way.
 */
using UnityEngine;

namespace ElriNix
{
    public class RotateUI : MonoBehaviour
    {
        #region Private Properties

        [SerializeField]
        protected float _rotationRate = -50f;

        #endregion

        #region MonoBehaviour Methods

        void Update()
        {
            this.transform.localEulerAngles = new Vector3(this.transform.localEulerAngles.x, this.transform.localEulerAngles.y, this.transform.localEulerAngles.z + _rotationRate * Time.deltaTime);
        }

        #endregion
    }
}
