/*
 * Event data that carries the previous and new AdvinstState values, with a delegate type for
 * handlers of those state changes.
 */
using System;
using Selbedex.AdvInstVSIntegration.ExtUtils;

namespace Selbedex.AdvInstVSIntegration.VsIntegration
{
    public class StateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The private setters fix both values at construction.
        /// </summary>
        public AIPathFromRegistry.AdvinstState OldValue { get; private set; }

        public AIPathFromRegistry.AdvinstState NewValue { get; private set; }

        public StateChangedEventArgs(AIPathFromRegistry.AdvinstState aOldValue, AIPathFromRegistry.AdvinstState aNewValue)
        {
            OldValue = aOldValue;
            NewValue = aNewValue;
        }
    }

    public delegate void AdvinstStateEventHandler(object sender, StateChangedEventArgs e);
}
