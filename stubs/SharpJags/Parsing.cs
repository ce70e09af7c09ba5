// Replacement for SharpJags (not served by any registry): the parser the caller hands to JagsWrapper.Run.
using SharpJags.Collections;

namespace SharpJags.Parsing
{
    public interface ISampleParser
    {
        SampleCollection Parse(string rootPath, string indexFileName, string chainFileNameTemplate, int numChains);
    }
}

namespace SharpJags.Collections
{
    /// <summary>
    /// What a parser returns; the project reads the CODA files itself and uses no member of it.
    /// </summary>
    public class SampleCollection
    {
    }
}
