/*
 * Polls the equipment's variable collection on a background thread and raises
 * ItemValueChangedEvent when a watched variable's value object differs from the one stored on the
 * previous pass. Callers register IDs with AddVariables, launch the loop with Start and stop it
 * with Dispose. The dictionary is shared between these calls and the loop, and locking on the
 * instance guards it. Events are raised on the polling thread while that lock is held, about once
 * per pass plus a one millisecond sleep.
 */
using System.Collections.Generic;
using System.Threading;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring
{
    public class ItemValueComparer
    {
        /// <summary>
        /// Maps each watched variable ID to the value object seen on the previous pass; null means
        /// not yet seen, so the first pass raises an event with a null old value.
        /// </summary>
        private Dictionary<uint, Item> _variables;
        private bool _stop;
        private Thread _processThread;

        public event System.EventHandler<ItemValueChangedEventArgs> ItemValueChangedEvent;

        protected virtual void OnItemValueChanged(ItemValueChangedEventArgs e)
        {
            ItemValueChangedEvent?.Invoke(this, e);
        }

        public ItemValueComparer()
        {
            _variables = new Dictionary<uint, Item>();
        }

        public void Dispose()
        {
            // Setting the flag lets the loop exit after its current pass; the thread gets up to
            // one second to finish before Abort, whose exception the loop swallows.
            _stop = true;
            if (_processThread != null)
            {
                _processThread.Join(1000);
                _processThread.Abort();
            }
        }

        public void AddVariables(uint id)
        {
            lock (this)
            {
                // Dictionary.Add throws if the ID is already watched.
                _variables.Add(id, null);
            }
        }

        public void RemoveVariable(uint id)
        {
            lock (this)
            {
                if (_variables.ContainsKey(id))
                {
                    _variables.Remove(id);
                }
            }
        }

        public void Start()
        {
            _stop = false;
            _processThread = new Thread(new ThreadStart(ProcessVariables));
            _processThread.Start();
        }

        private void ProcessVariables()
        {
            try
            {
                bool process = false;

                do
                {
                    lock (this)
                    {
                        // Copying the keys lets the loop overwrite stored values without
                        // enumerating the live key collection.
                        uint[] idList = new uint[_variables.Count];
                        _variables.Keys.CopyTo(idList, 0);

                        foreach (uint vid in idList)
                        {
                            VariableItem variable = EquipmentConfiguration.Instance.VariableCollection.GetVariable(vid);

                            // Comparison is by reference, so a new value object raises the event
                            // even when its contents equal the old one.
                            if (_variables[vid] == null || (object)_variables[vid] != (object)variable.Value)
                            {
                                process = true;
                            }

                            if (process)
                            {
                                OnItemValueChanged(new ItemValueChangedEventArgs(vid, _variables[vid], variable.Value));
                                process = false;
                            }
                            _variables[vid] = variable.Value;
                        }
                    }

                    Thread.Sleep(1);

                } while (!_stop);
            }
            catch (ThreadAbortException)
            {

            }
        }
    }
}
