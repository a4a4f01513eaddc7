/*
 * Provides one shared LimitsSaver, created on first access to Instance through the private
 * constructor. LimitsMonitoring passes it the DATAID and the whole committed limit table after
 * each accepted S2F45.
 */
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring
{
    public class LimitsSaver
    {
        private static LimitsSaver _intance;
         
        public static LimitsSaver Instance
        {
            get
            {
                if (_intance == null)
                {
                    _intance = new LimitsSaver();
                }
                return _intance;
            }
        }

        private LimitsSaver()
        {
            //empty
        }

        public void SaveLimits(uint dataid, Dictionary<uint, LimitVariable> limits)
        {
            
        }
    }
}
