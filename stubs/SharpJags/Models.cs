// Replacement for SharpJags (not served by any registry): a named JAGS model text.
namespace SharpJags.Models
{
    public class ModelDefinition
    {
        public string Name { get; set; }
        public string Definition { get; set; }
    }
}
