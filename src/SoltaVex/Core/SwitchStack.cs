using System.Collections.Generic;

namespace SoltaVex.Core
{
    /// <summary>
    /// Raised by a SwitchStack when it switches; isOn tells which way.
    /// </summary>
    public delegate void SwitchStackSwitched(SwitchStack sender, bool isOn);

    public class SwitchStack
    {
        /// <summary>
        /// Is this stack set to off?
        /// </summary>
        public bool Off { get { return stack.Count == 0; } }
        /// <summary>
        /// Is this stack set to on?
        /// </summary>
        public bool On { get { return stack.Count > 0; } }

        /// <summary>
        /// Fires when the stack switches state.
        /// </summary>
        public event SwitchStackSwitched onSwitch;

        /// <summary>
        /// Holds each distinct requester once; the stack is on while any requester remains.
        /// </summary>
        private List<object> stack = new List<object>();
        /// <summary>
        /// Keeps track of what is requesting the stack change.
        /// Stack switches on when one or more objects request to switch on.
        /// Stack switches off when all object request to switch off.
        /// </summary>
        public SwitchStack()
        {
            //No code necessary
        }

        /// <summary>
        /// Tells the stack to switch on.
        /// </summary>
        /// <param name="requester"></param>
        public void SwitchOn(object requester)
        {
            // A repeated SwitchOn from the same requester is ignored, so one SwitchOff always
            // cancels it.
            if (!stack.Contains(requester))
            {
                stack.Add(requester);

                // Fires only on the off-to-on transition, when the first requester is added.
                if (stack.Count == 1 && onSwitch != null)
                {
                    onSwitch(this, true);
                }
            }
        }

        /// <summary>
        /// Tells the stack to switch off.
        /// </summary>
        /// <param name="requester"></param>
        public void SwitchOff(object requester)
        {
            // Remove returns false for a requester that never switched on, so nothing changes and
            // no event fires.
            if (stack.Remove(requester))
            {
                // Fires only when the last requester leaves.
                if (stack.Count == 0 && onSwitch != null)
                {
                    onSwitch(this, false);
                }
            }
        }
    }
}
