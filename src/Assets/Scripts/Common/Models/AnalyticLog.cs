/*
 * An analytics event: a key plus string-to-string parameters, both initialised to empty values so
 * neither starts null.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Common.Models
{
    public class AnalyticLog
    {
        public string Key { get; set; }
        public Dictionary<string, string> Parameters { get; set; }

        public AnalyticLog()
        {
            Key = string.Empty;
            Parameters = new Dictionary<string, string>();
        }
    }
}
