// Stand-in for the Mercury particle engine: one emitter releasing at several objects, offset by its own Position.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MercuryParticleEngine.Modifiers;

namespace MercuryParticleEngine.Emitters
{
    /// <summary>An object a MultiEmitter releases particles at.</summary>
    public interface MultiEmitterObject
    {
        /// <summary>Screen position of the object.</summary>
        Vector2 EmitterPosition { get; }
    }

    public class MultiEmitter : Emitter
    {
        private List<MultiEmitterObject> emitterObjects = new List<MultiEmitterObject>();

        public MultiEmitter(uint budget)
            : base(budget)
        {
        }

        public void AddEmitterObject(MultiEmitterObject emitterObject)
        {
            emitterObjects.Add(emitterObject);
        }

        /// <summary>Releases DischargeQuantity particles at every object.</summary>
        internal override void Emit(float totalTime, float elapsedTime, Modifier[] current)
        {
            foreach (MultiEmitterObject emitterObject in emitterObjects.ToArray())
                for (uint i = 0; i < DischargeQuantity; i++)
                    Spawn(emitterObject.EmitterPosition + Position, totalTime, elapsedTime, current);
        }
    }
}
