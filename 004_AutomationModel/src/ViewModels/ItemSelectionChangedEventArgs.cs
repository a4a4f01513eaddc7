/*
 * Event arguments that carry the list of IndexedAutomationEntry items making up a new selection,
 * set once through the constructor.
 */
using AutomationModel.Entries;
using System;
using System.Collections.Generic;

namespace AutomationModel.ViewModels
{
    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public List<IndexedAutomationEntry> NewSelection { get; private set; }

        public ItemSelectionChangedEventArgs(List<IndexedAutomationEntry> newSelection)
        {
            this.NewSelection = newSelection;
        }
    }
}
