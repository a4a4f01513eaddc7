/*
 * Handles GEM limit monitoring. S2F45 definitions are checked against the equipment's variable
 * configuration and merged into a table of monitored variables, and S2F47 requests are answered
 * with each variable's units, range and current limits. ProcessMessage stages a whole S2F45 first
 * and commits it only if the acknowledge code is still Successful, then replies with S2F46. Each
 * committed VID is registered with an ItemValueComparer, whose change event leads to
 * CheckLimitVariables, which raises ZoneTransitionEvent for each boundary crossed. The table is
 * shared by the message path, GetDefinedLimits and the change callback, and lock(this) guards it.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring.Messages;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring
{
    /// <summary>
    /// Both replies, S2F46 and S2F48, are sent from inside PostSecsMessage, on the caller's thread.
    /// </summary>
    public class LimitsMonitoring : IMessageConsumer
    {
        private ILogger logger;

        /// <summary>
        /// Null until SetMessageHandler is called, and every reply goes out through it, so it must
        /// be set before the first message is posted.
        /// </summary>
        private MessageHandler _messageHandler;
        /// <summary>
        /// The committed limit table, keyed by VID; keys are added and removed together with the
        /// comparer's AddVariables and RemoveVariable calls, so the comparer's registrations match
        /// the table.
        /// </summary>
        private Dictionary<uint,LimitVariable> _limitVariables;
        /// <summary>
        /// Its ItemValueChangedEvent supplies a VID with old and new value; CheckLimitVariables
        /// ignores any VID that is not in _limitVariables.
        /// </summary>
        private ItemValueComparer _comparer = new ItemValueComparer();



        /// <summary>
        /// Raised once per limit crossed, synchronously, from within the comparer's change event.
        /// </summary>
        public event EventHandler<ZoneTransitionEventArgs> ZoneTransitionEvent;

        /// <summary>
        /// The change handler is attached before Start, so the comparer never runs without it; at
        /// this point no VID is registered yet.
        /// </summary>
        public LimitsMonitoring()
        {
            logger = LogManager.GetInstance().CreateLogger("LimitsMonitoring");
            
            _limitVariables = new Dictionary<uint, LimitVariable>();
            _comparer.ItemValueChangedEvent += new EventHandler<ItemValueChangedEventArgs>(_comparer_ItemValueChangedEvent);
            _comparer.Start();
        }

        /// <summary>
        /// Only the comparer is disposed; the limit table and the event subscribers stay as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            if (_comparer != null)
            {
                _comparer.Dispose();
            }
        }

        void _comparer_ItemValueChangedEvent(object sender, ItemValueChangedEventArgs e)
        {
            CheckLimitVariables(e.VID, e.OldValue, e.NewValue);
        }

        /// <summary>
        /// The list is new and filled under the lock, but it holds the live LimitVariable objects,
        /// so changing their Limits changes the monitored table.
        /// </summary>
        public List<LimitVariable> GetDefinedLimits()
        {
            var vars = new List<LimitVariable>();
            lock (this)
            {
                foreach (LimitVariable l in _limitVariables.Values)
	            {
                    vars.Add(l);
                }
            }
            return vars;
        }
        public void ZoneTranstionDefaultAction(ZoneTransitionEventArgs e)
        {
            Console.WriteLine(e.VID + " " + e.LimitId+" " + e.TransitionType);
        }

        /// <summary>
        /// Only open transactions are handled, and any primary other than S2F45 or S2F47 is ignored
        /// without a reply.
        /// </summary>
        private void ProcessMessage(Transaction transaction)
        {
            try
            {
                if (transaction.IsOpen)
                {
                    if (transaction.Primary.IsMessage(2, 45))
                    {
                        logger.Info("Process S2,F45 message");
                        // Only the limit-value checks set this to InvalidParameter. It alone
                        // chooses between commit and rejection, so recorded errors are sent only
                        // once it has been changed.
                        VariableLimitAttributeAcknowledgeCode ack = VariableLimitAttributeAcknowledgeCode.Successful;
                        // Per-VID rejections keyed by VID. They go into the S2F46 reply when ack
                        // is InvalidParameter.
                        Dictionary<uint, LimitsMonitoringError> errors = new Dictionary<uint, LimitsMonitoringError>();

                        // Staging area for fully valid VIDs and their limits, where a null Limit
                        // means delete that LID. It is merged into _limitVariables only on
                        // success.
                        Dictionary<uint, LimitVariable> allowedLimitVariables = new Dictionary<uint, LimitVariable>();
                        // VIDs sent with an empty limit list; all of their limits are removed on
                        // commit.
                        List<uint> removeLimitsById = new List<uint>();

                        ListItem s2f45 = transaction.Primary.Item as ListItem;
                        // The shape check runs first, so the casts below yield lists and the Parse
                        // calls get numeric text. A malformed message is answered with
                        // InvalidParameter and no per-VID details.
                        if (!IsWellFormedLimitDefinition(s2f45))
                        {
                            this.SendAck(transaction, VariableLimitAttributeAcknowledgeCode.InvalidParameter, null);
                            return;
                        }
                        // DATAID is used only when the committed table is handed to LimitsSaver.
                        uint dataid = uint.Parse(s2f45[0].ToString());
                        ListItem lvs = s2f45[1] as ListItem;
                        if (lvs.Items.Count > 0)
                        {
                            foreach (ListItem lv in lvs.Items)
                            {
                                uint vid = uint.Parse(lv[0].ToString());
                                VariableItem varItem = null;
                                // Only a VID that is already staged as valid counts as repeated.
                                if (allowedLimitVariables.ContainsKey(vid))
                                {
                                    errors.Add(vid, new LimitsMonitoringError(vid, VariableLimtDefinitionAcknowledgeCode.VidIsRepeated));
                                }
                                else
                                {
                                    if (EquipmentConfiguration.Instance.VariableCollection.ContainsKey(new UInt4Item(vid)))
                                    {
                                        varItem = EquipmentConfiguration.Instance.VariableCollection[new UInt4Item(vid)];
                                        Type varType = varItem.Value.GetType();
                                        // Limits are accepted only for status variables whose
                                        // current value is an integer, floating-point or boolean
                                        // item; any other known VID gets AttributeDoesNotExist.
                                        if (varItem.Classification == VariableType.Status && (varType.IsSubclassOf(typeof(IntegerItem)) || varType.IsSubclassOf(typeof(FloatingPointItem)) || varType.IsSubclassOf(typeof(BooleanItem))))
                                        {
                                            //parameter Limits
                                            ListItem limits = lv[1] as ListItem;
                                            // A non-empty limit list builds a fresh LimitVariable
                                            // for staging, while an empty list queues the VID for
                                            // removal.
                                            if (limits.Items.Count > 0)
                                            {
                                                LimitVariable limitVariable = new LimitVariable(vid);
                                                foreach (ListItem limit in limits.Items)
                                                {
                                                    byte lid = byte.Parse(limit[0].ToString());
                                                    ListItem clAndLimits = limit[1] as ListItem;
                                                    if (clAndLimits.Items.Count > 0)
                                                    {
                                                        // The entry is created before its boundaries are
                                                        // checked, so a failing LID leaves an entry without
                                                        // boundaries; it is never committed, because any
                                                        // recorded error blocks staging further down.
                                                        limitVariable.Limits[lid] = new Limit(lid);
                                                        if (clAndLimits.Items.Count == 2)
                                                        {
                                                            // Element 0 is the upper boundary and element 1 the
                                                            // lower one; VariableLimitAttributesSend writes
                                                            // limits back in the same order.
                                                            Item lowerBoundary = clAndLimits[1];
                                                            Item upperBoundary = clAndLimits[0];
                                                            Type itemType = lowerBoundary.GetType();
                                                            // Both boundaries must use the same item format;
                                                            // otherwise VidHomogenousConstraint is recorded for
                                                            // this LID.
                                                            if (lowerBoundary.TypeDescriptor != upperBoundary.TypeDescriptor)
                                                            {
                                                                ack = VariableLimitAttributeAcknowledgeCode.InvalidParameter;
                                                                if (!errors.ContainsKey(vid))
                                                                {
                                                                    errors.Add(vid, new LimitsMonitoringError(vid, VariableLimtDefinitionAcknowledgeCode.LimitValueError));
                                                                }
                                                                // A VID keeps only one LID reason, so a later
                                                                // failing LID of the same VID replaces an earlier
                                                                // one.
                                                                errors[vid].VariableErrorReason = new KeyValuePair<byte, VariableLimitAttributeSetAcknowledgeCode>(lid, VariableLimitAttributeSetAcknowledgeCode.VidHomogenousConstraint);
                                                            }
                                                            else if (itemType.IsSubclassOf(typeof(IntegerItem)) || itemType.IsSubclassOf(typeof(FloatingPointItem)) || itemType.IsSubclassOf(typeof(BooleanItem)) || itemType == typeof(AsciiItem))
                                                            {
                                                                // ASCII boundaries are converted to the variable's
                                                                // own item type, e.g. the text 12.5 for a
                                                                // floating-point variable; a null from CreateItem is
                                                                // treated as text that could not be converted.
                                                                if (itemType == typeof(AsciiItem))
                                                                {
                                                                    string sLowerBoundary = lowerBoundary.ToString();
                                                                    string sUpperBoundary = upperBoundary.ToString();
                                                                    lowerBoundary = Item.CreateItem(varItem.Value.GetType(),sLowerBoundary);
                                                                    upperBoundary = Item.CreateItem(varItem.Value.GetType(), sUpperBoundary);
                                                                    if (lowerBoundary == null || upperBoundary == null)
                                                                    {
                                                                        ack = VariableLimitAttributeAcknowledgeCode.InvalidParameter;
                                                                        if (!errors.ContainsKey(vid))
                                                                        {
                                                                            errors.Add(vid, new LimitsMonitoringError(vid, VariableLimtDefinitionAcknowledgeCode.LimitValueError));
                                                                        }
                                                                        errors[vid].VariableErrorReason = new KeyValuePair<byte, VariableLimitAttributeSetAcknowledgeCode>(lid, VariableLimitAttributeSetAcknowledgeCode.InvalidLimitValues);
                                                                        // continue skips the range check for this LID only,
                                                                        // and the loop goes on with the next LID.
                                                                        continue;
                                                                    }
                                                                }

                                                                //Prüfen, ob im Wertebereich
                                                                if (varItem.MaxValue != null && upperBoundary.IsGreater(varItem.MaxValue) || varItem.MinValue != null && lowerBoundary.IsLower(varItem.MinValue))
                                                                {
                                                                    // Since && binds tighter than ||, the test above
                                                                    // reads (MaxValue set and upper > MaxValue) or
                                                                    // (MinValue set and lower < MinValue); e.g. with
                                                                    // MaxValue 100, an upper boundary of 120 fails.
                                                                    ack = VariableLimitAttributeAcknowledgeCode.InvalidParameter;
                                                                    if (!errors.ContainsKey(vid))
                                                                    {
                                                                        errors.Add(vid, new LimitsMonitoringError(vid, VariableLimtDefinitionAcknowledgeCode.LimitValueError));
                                                                    }
                                                                    VariableLimitAttributeSetAcknowledgeCode variableErrorReason = VariableLimitAttributeSetAcknowledgeCode.OutsideLimits;
                                                                    // The upper bound is tested first, so when both
                                                                    // boundaries are out of range the reason reported is
                                                                    // UpperBoundViolation.
                                                                    if (varItem.MaxValue != null && upperBoundary.IsGreater(varItem.MaxValue))
                                                                    {
                                                                        variableErrorReason = VariableLimitAttributeSetAcknowledgeCode.UpperBoundViolation;
                                                                    }
                                                                    else if (varItem.MinValue != null && lowerBoundary.IsLower(varItem.MinValue))
                                                                    {
                                                                        variableErrorReason = VariableLimitAttributeSetAcknowledgeCode.LowerBoundViolation;
                                                                    }
                                                                    errors[vid].VariableErrorReason = new KeyValuePair<byte, VariableLimitAttributeSetAcknowledgeCode>(lid, variableErrorReason);
                                                                }
                                                                else
                                                                {
                                                                    // Only boundaries that pass the range check are
                                                                    // stored, either as received or as converted from
                                                                    // ASCII.
                                                                    limitVariable.Limits[lid].LowerBoundary = lowerBoundary;
                                                                    limitVariable.Limits[lid].UpperBoundary = upperBoundary;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Boundary items that are not integer,
                                                                // floating-point, boolean or ASCII get the same
                                                                // homogeneity reason as mismatched formats.
                                                                ack = VariableLimitAttributeAcknowledgeCode.InvalidParameter;
                                                                if (!errors.ContainsKey(vid))
                                                                {
                                                                    errors.Add(vid, new LimitsMonitoringError(vid, VariableLimtDefinitionAcknowledgeCode.LimitValueError));
                                                                }
                                                                errors[vid].VariableErrorReason = new KeyValuePair<byte, VariableLimitAttributeSetAcknowledgeCode>(lid, VariableLimitAttributeSetAcknowledgeCode.VidHomogenousConstraint);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // An empty boundary list stores null under the LID,
                                                        // and the commit step reads that as delete this LID.
                                                        limitVariable.Limits[lid] = null;
                                                    }
                                                }
                                                // The VID is staged only if no error at all has been
                                                // recorded so far in this message, whether for this
                                                // VID or any earlier one.
                                                if (errors.Count == 0)
                                                {
                                                    lock (this)
                                                    {
                                                        allowedLimitVariables.Add(vid, limitVariable);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                removeLimitsById.Add(vid);
                                            }
                                        }
                                        else
                                        {
                                            errors.Add(vid, new LimitsMonitoringError(vid, VariableLimtDefinitionAcknowledgeCode.AttributeDoesNotExist));
                                        }
                                    }
                                    else
                                    {
                                        // These two rejections leave ack unchanged.
                                        errors.Add(vid, new LimitsMonitoringError(vid, VariableLimtDefinitionAcknowledgeCode.VidIsNotDefined));
                                    }
                                }
                            }//foreach

                        }
                        else
                        {
                            // An empty variable list clears every limit at once, before the ack
                            // check and without staging. ack is still Successful then, so
                            // SaveLimits gets an empty table and a success reply follows.
                            foreach (uint vid in _limitVariables.Keys)
	                        {
		                        _comparer.RemoveVariable(vid);
	                        }
                            lock (this)
                            {
                                _limitVariables.Clear();
                            }
                        }

                        // Committing happens under one lock, so the change callback sees either
                        // the old table or the fully merged one.
                        if (ack == VariableLimitAttributeAcknowledgeCode.Successful)
                        {
                            //Use new add set variables
                            lock (this)
                            {
                                //remove limits
                                foreach (uint vid in removeLimitsById)
                                {
                                    // The VID is unregistered from the comparer as well, so the
                                    // registrations stay matched to the table.
                                    _comparer.RemoveVariable(vid);
                                    _limitVariables.Remove(vid);
                                }
                                //add or change limits
                                foreach (LimitVariable limvar in allowedLimitVariables.Values)
                                {
                                    // For a VID that is already monitored, the sent LIDs are
                                    // merged into its stored LimitVariable: null deletes that LID
                                    // and any other value adds or replaces it. LIDs that were not
                                    // sent are kept.
                                    if (_limitVariables.ContainsKey(limvar.VID))
                                    {
                                        foreach (byte lid in limvar.Limits.Keys)
                                        {
                                            if (limvar.Limits[lid] == null)
                                            {
                                                _limitVariables[limvar.VID].Limits.Remove(lid);
                                            }
                                            else
                                            {
                                                _limitVariables[limvar.VID].Limits[lid] = limvar.Limits[lid];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A new VID has no LID to delete, so its null entries are dropped.
                                        foreach (byte lid in new List<byte>(limvar.Limits.Keys))
                                        {
                                            // Removal runs over a copied key list, because
                                            // removing from a Dictionary while enumerating that
                                            // same Dictionary throws InvalidOperationException.
                                            if (limvar.Limits[lid] == null)
                                            {
                                                limvar.Limits.Remove(lid);
                                            }
                                        }
                                        _limitVariables.Add(limvar.VID, limvar);
                                        // Only newly added VIDs are registered; existing ones were
                                        // registered when they were first added.
                                        _comparer.AddVariables(limvar.VID);
                                    }
                                }
                            }
                            // Gets the live table after the commit, together with the DATAID from
                            // the message.
                            LimitsSaver.Instance.SaveLimits(dataid, _limitVariables);
                            this.SendAck(transaction, ack, null);
                        }
                        else
                        {
                            // On rejection nothing is committed, and every recorded per-VID error
                            // goes into the reply.
                            List<LimitsMonitoringError> limErr = new List<LimitsMonitoringError>();
                            foreach (var error in errors.Values)
                            {
                                limErr.Add(error);
                            }
                            this.SendAck(transaction, ack, limErr);
                        }
                    }
                    else if (transaction.Primary.IsMessage(2, 47))
                    {
                        //VARIABLE LIMIT ATTRIBUTE REQUEST
                        logger.Info("Process Variable Limit Attribute Request (VLAR");
                        ListItem s2f47 = transaction.Primary.Item as ListItem;
                        // A null or empty request gets no reply from this method.
                        if (s2f47 != null && s2f47.Items.Count > 0)
                        {
                            List<LimitAttribute> lAttributes = new List<LimitAttribute>();
                            foreach (Item vidItem in s2f47.Items)
                            {
                                // A VID that is not sent as U4 is accepted if its text parses as
                                // uint, e.g. another numeric item whose text is 7 becomes
                                // UInt4Item 7. Unparsable entries are skipped and get no entry in
                                // the reply.
                                UInt4Item vid = vidItem as UInt4Item;
                                uint parsedVid;
                                if (vid == null && vidItem != null && uint.TryParse(vidItem.ToString(), out parsedVid))
                                {
                                    vid = new UInt4Item(parsedVid);
                                }
                                if (vid == null)
                                {
                                    continue;
                                }
                                LimitAttribute attribute = new LimitAttribute(vid.Value);
                                lock (this)
                                {
                                    StatusVariable variable = null;
                                    // LimitSupported is set only for variables stored as
                                    // StatusVariable; for any other VID,
                                    // VariableLimitAttributesSend writes an empty attribute list.
                                    if (EquipmentConfiguration.Instance.VariableCollection.ContainsKey(vid))
                                    {
                                        variable = EquipmentConfiguration.Instance.VariableCollection[vid] as StatusVariable;
                                    }
                                    if (variable != null)
                                    {
                                        attribute.LimitSupported = true;
                                        attribute.Units = variable.Unit;
                                        if (variable.MinValue != null)
                                        {
                                            attribute.LimitMin = variable.MinValue;
                                        }
                                        if (variable.MaxValue != null)
                                        {
                                            attribute.LimitMax = variable.MaxValue;
                                        }
                                    }

                                    // Stored limits are attached even when LimitSupported is
                                    // false, but VariableLimitAttributesSend leaves them out in
                                    // that case.
                                    if (_limitVariables.ContainsKey(vid.Value))
                                    {
                                        foreach (Limit item in _limitVariables[vid.Value].Limits.Values)
                                        {
                                            attribute.Limits.Add(item);
                                        }
                                    }
                                }
                                lAttributes.Add(attribute);
                            }
                            transaction.AddSecondary(VariableLimitAttributesSend.Create(lAttributes));
                            _messageHandler.SendMessage(transaction);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Checks the shape L,2 {DATAID, L,n {L,2 {VID, L,m {L,2 {LIMITID, L,0 or L,2 {upper,
        /// lower}}}}}}, where the IDs must parse as uint, uint and byte; e.g. a LIMITID of 300
        /// fails the byte parse. Item types, VIDs and values are left to ProcessMessage.
        /// </summary>
        private static bool IsWellFormedLimitDefinition(ListItem s2f45)
        {
            uint number;
            byte lid;
            // The null checks come before each ToString in the same condition, so short-circuiting
            // keeps a missing element from being dereferenced.
            if (s2f45 == null || s2f45.Items.Count != 2 || s2f45[0] == null || !uint.TryParse(s2f45[0].ToString(), out number))
            {
                return false;
            }
            ListItem lvs = s2f45[1] as ListItem;
            if (lvs == null)
            {
                return false;
            }
            foreach (Item lvItem in lvs.Items)
            {
                ListItem lv = lvItem as ListItem;
                if (lv == null || lv.Items.Count != 2 || lv[0] == null || !uint.TryParse(lv[0].ToString(), out number))
                {
                    return false;
                }
                ListItem limits = lv[1] as ListItem;
                if (limits == null)
                {
                    return false;
                }
                foreach (Item limitItem in limits.Items)
                {
                    ListItem limit = limitItem as ListItem;
                    if (limit == null || limit.Items.Count != 2 || limit[0] == null || !byte.TryParse(limit[0].ToString(), out lid))
                    {
                        return false;
                    }
                    ListItem clAndLimits = limit[1] as ListItem;
                    // A boundary list holds either zero items (delete this LID) or exactly two.
                    if (clAndLimits == null || (clAndLimits.Items.Count != 0 && clAndLimits.Items.Count != 2))
                    {
                        return false;
                    }
                    if (clAndLimits.Items.Count == 2 && (clAndLimits[0] == null || clAndLimits[1] == null))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The direction is taken from old and new values, and a limit is reported only when the
        /// new value reaches a boundary that the old value had not reached.
        /// </summary>
        private void CheckLimitVariables(uint vid, Item oldValue, Item newValue)
        {
            if (!_limitVariables.ContainsKey(vid))
            {
                return;
            }

            LimitVariable limitVariable = null;
            lock (this)
            {
                limitVariable = _limitVariables[vid];
            }
            // Equal values count as falling; e.g. 12 to 12 takes the falling branch and triggers
            // nothing, since 12 is not at or below a boundary that was below 12.
            TransitionType transitionType = TransitionType.UpperToLowerZone;
            if (newValue.IsGreater(oldValue))
            {
                transitionType = TransitionType.LowerToUpperZone;
            }
            Dictionary<byte, TransitionType> limitTrigger = new Dictionary<byte, TransitionType>();
            foreach (Limit limit in limitVariable.Limits.Values)
            {
                if (transitionType == TransitionType.UpperToLowerZone)
                {
                    // When the value is falling, a transition is reported for each limit whose
                    // lower boundary was below the old value and is at or above the new value.
                    if ((newValue.IsLower(limit.LowerBoundary) || newValue.Equals(limit.LowerBoundary)) && limit.LowerBoundary.IsLower(oldValue))
                    {
                        // e.g. LowerBoundary 10: a fall from 12 to 10 triggers (10 <= 10 and 10 <
                        // 12), but a further fall from 10 to 8 does not, since 10 is not below the
                        // old value 10.
                        limitTrigger.Add(limit.LimitId,transitionType);
                        Console.WriteLine(limit.LimitId + " " + transitionType);
                        OnZoneTransition(new ZoneTransitionEventArgs(vid,limit.LimitId,transitionType));

                    }
                }
                else
                {
                    // When the value is rising, a transition is reported for each limit whose
                    // upper boundary was above the old value and is at or below the new value.
                    if ((newValue.IsGreater(limit.UpperBoundary) || newValue.Equals(limit.UpperBoundary)) && limit.UpperBoundary.IsGreater(oldValue))
                    {
                        // e.g. UpperBoundary 20: a rise from 15 to 20 triggers, but a rise from 20
                        // to 25 does not, since 20 is not above the old value 20.
                        limitTrigger.Add(limit.LimitId, transitionType);
                        Console.WriteLine(limit.LimitId + " " + transitionType);
                        OnZoneTransition(new ZoneTransitionEventArgs(vid, limit.LimitId, transitionType));
                    }
                }
            }

        }

        /// <summary>
        /// Adds the S2F46 secondary and sends it. The error list is included only when it has
        /// entries, so a null or empty list gives the short form L,2 {VLAACK, L,0}.
        /// </summary>
        private void SendAck(Alraro.Talranix.SecsLib.Data.Transaction.Transaction transaction, VariableLimitAttributeAcknowledgeCode ack, List<LimitsMonitoringError> errors)
        {
            if (errors == null || errors.Count == 0)
            {
                transaction.AddSecondary(VariableLimitAttributeAcknowledge.Create(ack));

            }
            else
            {
                transaction.AddSecondary(VariableLimitAttributeAcknowledge.Create(ack, errors));
            }
            _messageHandler.SendMessage(transaction);
        }

        /// <summary>
        /// Handlers run synchronously inside the limit loop, so a slow handler delays the remaining
        /// limits of the same change, and an exception from a handler ends that loop.
        /// </summary>
        protected virtual void OnZoneTransition(ZoneTransitionEventArgs e)
        {
            if (ZoneTransitionEvent != null)
            {
                ZoneTransitionEvent(this, e);
            }
        }

        #region IMessageConsumer Members

        /// <summary>
        /// Must be called before any message is posted, because ProcessMessage sends every reply
        /// through this handler.
        /// </summary>
        public void SetMessageHandler(MessageHandler handler)
        {
            _messageHandler = handler;
        }

        /// <summary>
        /// Runs ProcessMessage on the caller's thread, and its exceptions are rethrown to the
        /// caller.
        /// </summary>
        public void PostSecsMessage(Transaction transaction)
        {
            this.ProcessMessage(transaction);
        }

        public MessageIdentifier GetIdentifier()
        {
            return MessageIdentifier.LimitMonitoring;
        }

        #endregion
    }
}
