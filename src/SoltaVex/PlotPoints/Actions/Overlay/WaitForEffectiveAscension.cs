/*
 * Waits, with taps ignored, for the ascend event sent through the messenger under the event's
 * string name. A local handler restores taps, sets the completion flag and removes itself; Stop
 * only sets the flag.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using System;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
    [PlotPointListedAction("Overlay Actions/Wait For Effective Ascension" )]
    public class WaitForEffectiveAscension : PlotPointAction {
        private bool completed = false;

        public override IEnumerator Perform(  IPlotPointDelegate plotPoint ) {
            this.completed = false;

            // Declared before the lambda is assigned, so the lambda can refer to itself when
            // removing the listener.
            Action onAscendHandler = null;
            onAscendHandler = () => {
                plotPoint.ignoreTaps = false;
                this.completed = true;
                ElriNix.EtMessenger.RemoveListener(E_CdEventType.OnAscend.ToString(), onAscendHandler);
            };
            ElriNix.EtMessenger.AddListener(E_CdEventType.OnAscend.ToString(), onAscendHandler);
            
            plotPoint.ignoreTaps = true;
            
            while (!completed){
                yield return null;
            }
        }

        
        public override void Stop() {
            // Ends the polling loop only; removing the listener and restoring taps are left to the
            // handler.
            this.completed = true;
        }
    
    }
}
