// Stand-in for the Mercury particle engine: emitters added, moved and triggered together under one name.
using System.Collections.Generic;
using MercuryParticleEngine.Emitters;

namespace MercuryParticleEngine
{
    public class EmitterGroup
    {
        internal readonly string name;
        private List<Emitter> emitters = new List<Emitter>();

        public List<Emitter> Emitters
        {
            get { return emitters; }
        }

        /// <summary>The group draws with the matrix of the system it is in, which callers create it from.</summary>
        public EmitterGroup(string newName, bool useZoomMatrix)
        {
            name = newName;
        }

        public void AddEmitter(Emitter emitter)
        {
            emitters.Add(emitter);
        }

        public void Trigger()
        {
            foreach (Emitter emitter in emitters)
                emitter.Trigger();
        }
    }
}
