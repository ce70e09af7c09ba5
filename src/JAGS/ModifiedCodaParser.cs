/*
 * Implements the sample-parser interface with a Parse method that returns null without reading any
 * files.
 */
using SharpJags.Parsing;
using SharpJags.Collections;

namespace FootballPredictions.JAGS
{
    public class ModifiedCodaParser : ISampleParser
    {
        public SampleCollection Parse(string rootPath, string indexFileName, 
            string chainFileNameTemplate, int numChains)
        {
            return null;
        }
    }
}
