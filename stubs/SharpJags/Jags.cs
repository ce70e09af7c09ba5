// Replacement for SharpJags (not served by any registry): the run description handed to JagsWrapper.
using System.Collections.Generic;
using SharpJags.Models;

namespace SharpJags.Jags
{
    /// <summary>
    /// Named data values (Matrix&lt;double&gt; or int), kept in insertion order.
    /// </summary>
    public class JagsData
    {
        public List<KeyValuePair<string, object>> Entries = new List<KeyValuePair<string, object>>();

        public void Add(string name, object value)
        {
            Entries.Add(new KeyValuePair<string, object>(name, value));
        }
    }

    public class JagsMonitor
    {
        public string ParameterName { get; set; }
        public int Thin { get; set; }
    }

    public class MCMCParameters
    {
        public int BurnIn { get; set; }
        public int SampleCount { get; set; }
        public int Chains { get; set; }
    }

    public class JagsRun
    {
        public string WorkingDirectory { get; set; }
        public ModelDefinition ModelDefinition { get; set; }
        public JagsData ModelData { get; set; }
        public JagsData ModelPriors { get; set; }
        public IEnumerable<JagsMonitor> Monitors { get; set; }
        public MCMCParameters Parameters { get; set; }
    }

    public static class JagsConfig
    {
        /// <summary>
        /// Folder holding the jags executable; empty means jags on the PATH.
        /// </summary>
        public static string BinPath { get; set; }
    }
}
