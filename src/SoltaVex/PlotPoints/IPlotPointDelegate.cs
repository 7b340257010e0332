using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints
{
    /// <summary>
    /// What a running plot point action may ask of the dialog that plays it (PlotPointDialog):
    /// the scene template and its slots, the bubbles, the task banner and the player's taps.
    /// </summary>
    public interface IPlotPointDelegate
    {
        /// <summary>
        /// True blocks the player's taps on the dialog while an action waits on the game.
        /// </summary>
        bool ignoreTaps { get; set; }

        void SetTemplate(GameObject templatePrefab);
        void SetUpSlot(string slotName, string characterName, GameObject prefab, bool flip);
        void ShowCharacterBubble(string characterName, bool show);
        void SetTaskText(string text);
        void SetDialogueText(string characterName, string text);

        PlotPointTemplate.Slot LookupSlot(string name);
        GameObject LookupCharacterRoot(string characterName);
        GameObject LookupTemplateRoot();

        /// <summary>
        /// Ends when the player taps.
        /// </summary>
        IEnumerator WaitForInput();
    }
}
