/*
 * Holds a name and revision string taken from JSON. ParseMessage sets Name from a "Name" key and
 * Revision from a "Revision" key. Each setter raises PropertyChanged only when the text differs.
 * Any other key throws LoadportException, leaving earlier keys applied and later keys unread.
 */
using System;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;
using WELRORA.Loadport_OHT_AGV.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class PartInfo : BindableBase, IPart, IHasJsonMessageParser
    {
        #region /// Shared memory cmds ///
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                // Compares the text by value, so the same text arriving in a new message is not a
                // change.
                if (name != value)
                {
                    name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        private string _revision;
        public string Revision
        {
            get
            {
                return _revision;
            }
            private set
            {
                // Same rule as Name: a repeated revision notifies no one.
                if (_revision != value)
                {
                    _revision = value;
                    RaisePropertyChanged(nameof(Revision));
                }
            }
        }
        public void Get()
        {
            throw new NotImplementedException();
        }
        #endregion /// Shared memory cmds ///

        public void ParseMessage(JObject partObject)
        {
            foreach (KeyValuePair<string, JToken> part in partObject)
            {
                switch (part.Key)
                {
                    case "Name":
                        Name        = (string)part.Value;
                        break;
                    case "Revision":
                        Revision    = (string)part.Value;
                        break;
                    default:
                        throw new LoadportException(part.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }
    }
}
