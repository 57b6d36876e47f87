// Stand-in for the Mercury particle engine: the MercuryParticleEngine.Sources namespace, which callers import but use nothing from.
namespace MercuryParticleEngine.Sources
{
    internal static class SourcesNamespace
    {
    }
}
