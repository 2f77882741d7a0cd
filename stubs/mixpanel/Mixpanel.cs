// Stand-in for the Mixpanel analytics SDK (plain, not the real library): Track prints the event instead of sending it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace mixpanel
{
    public static class Mixpanel
    {
        /// <summary>Prints `[analytics] event k=v, k=v`.</summary>
        public static void Track(string eventName, IDictionary<string, object> properties)
        {
            string line = "[analytics] " + eventName;
            if (properties != null && properties.Count > 0)
                line += " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Host.Print(line);
        }
    }
}
