using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SoltaVex.PlotPoints
{
    /// <summary>
    /// Sits on a plot point template prefab: the scene root that shots frame, the named shots inside
    /// it, and the named character slots with their dialogue bubbles. PlotPointDialog fills the
    /// slots, moves between shots and writes the lines.
    /// </summary>
    public class PlotPointTemplate : MonoBehaviour
    {
        #region Nested types
        [Serializable]
        public class Slot
        {
            [SerializeField] private string _name;
            [SerializeField] private Transform _gameObjectRoot;
            [SerializeField] private bool _flipped;
            [SerializeField] private GameObject _dialogueBubble;
            [SerializeField] private TextMeshProUGUI _dialogueText;

            public string name { get { return _name; } }
            /// <summary>
            /// Parent of the character put in the slot.
            /// </summary>
            public Transform gameObjectRoot { get { return _gameObjectRoot; } }
            /// <summary>
            /// True when the slot faces the other way by itself; a flip asked for on top of it
            /// cancels out.
            /// </summary>
            public bool flipped { get { return _flipped; } }
            /// <summary>
            /// The character instance the dialog put in the slot, or null.
            /// </summary>
            public GameObject addedGameObject { get; set; }

            /// <summary>
            /// A null or empty text hides the bubble.
            /// </summary>
            internal void SetDialogue(string text)
            {
                bool show = !string.IsNullOrEmpty(text);
                if (_dialogueText != null)
                {
                    _dialogueText.text = show ? text : string.Empty;
                }

                if (_dialogueBubble != null)
                {
                    _dialogueBubble.SetActive(show);
                }
            }
        }
        #endregion

        #region Serialized fields
        [SerializeField] private GameObject _sceneRoot;
        [SerializeField] private List<Slot> _slots = new List<Slot>();
        /// <summary>
        /// Framings inside the scene root, looked up by object name.
        /// </summary>
        [SerializeField] private List<GameObject> _shots = new List<GameObject>();
        #endregion

        #region Properties
        public GameObject sceneRoot { get { return _sceneRoot; } }
        #endregion

        #region Methods
        /// <summary>
        /// Called once on a fresh instance: every bubble starts hidden.
        /// </summary>
        public void Initialize()
        {
            foreach (var slot in _slots)
            {
                slot.SetDialogue(null);
            }
        }

        /// <summary>
        /// Null when the template has no slot of that name.
        /// </summary>
        public Slot GetSlot(string slotName)
        {
            return _slots.Find(s => s.name == slotName);
        }

        public GameObject LookupShot(string shot)
        {
            return _shots.Find(s => s != null && s.name == shot);
        }

        public void SetDialogueForSlot(string slotName, string text)
        {
            var slot = GetSlot(slotName);
            if (slot != null)
            {
                slot.SetDialogue(text);
            }
        }
        #endregion
    }
}
