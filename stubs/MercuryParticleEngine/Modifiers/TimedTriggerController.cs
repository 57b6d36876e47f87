// Stand-in for the Mercury particle engine: triggers its emitter every Interval milliseconds.
namespace MercuryParticleEngine.Modifiers
{
    public class TimedTriggerController : Modifier
    {
        private float sinceTrigger;

        /// <summary>Time between triggers in milliseconds.</summary>
        public float Interval { get; set; }

        public TimedTriggerController(float interval)
        {
            Interval = interval;
        }

        public override void UpdateEmitter(float totalTime, float elapsedTime, MercuryParticleEngine.Emitters.Emitter emitter)
        {
            sinceTrigger += elapsedTime;
            if (sinceTrigger >= Interval)
            {
                sinceTrigger = 0;
                emitter.Trigger();
            }
        }
    }
}
