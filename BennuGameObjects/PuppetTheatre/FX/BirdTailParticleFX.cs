/*
 * Builds the five-flame tail effect for a bird puppet and keeps it emitting. CreateParticleFX
 * makes one emitter per entry in a fixed offset list. Each emitter gets a PuppetBirdTailModifier
 * with that offset and a 1-based index, shared fade and scale modifiers, and a colour pair from a
 * parallel colour list. ChangeColor blends between the colour pairs of two GameColor values and
 * swaps in a new colour modifier; it sets the starting colours and also serves later transitions.
 * Update triggers the whole group.
 */
using System.Collections.Generic;
using MercuryParticleEngine;
using MercuryParticleEngine.Modifiers;
using MercuryParticleEngine.Emitters;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerXNAGame;
using BennuGameObjects.Modifiers;


namespace BennuGameObjects.PuppetTheatre.FX
{
    public class BirdTailParticleFX
    {
        private Puppet birdPuppet;
        private ParticleSystem particleSystem;

        EmitterGroup fireEmitterGroup;
        /// <summary>
        /// Start and mid colour for each GameColor, two entries apiece, looked up by
        /// GetParticleColors.
        /// </summary>
        private static Color[] colors = new Color[8] {
            new Color( 32, 128,  32), new Color( 64, 192,  64),
            new Color( 32,  32, 128), new Color( 64,  64, 192),
            new Color( 92,  64,  92), new Color(192, 100, 192),
            new Color(117,   3,   3), new Color(242,   3,   6) };
        /// <summary>
        /// Holds only the modifier made by the last ChangeColor call, whichever emitter it went to;
        /// after construction that is the fifth trail's.
        /// </summary>
        Color2Modifier trailColorModifier;



        public BirdTailParticleFX(ParticleSystem newParticleSystem, Puppet newBirdPuppet)
        {
            birdPuppet = newBirdPuppet;
            particleSystem = newParticleSystem;
            CreateParticleFX(particleSystem);
        }

        private void GetParticleColors(GameColor color, out Color initialTrailColor, out Color midTrailColor)
        {
            // Yellow, Blue and Purple map to entries 0-1, 2-3 and 4-5; every other value, None
            // included, falls to entries 6-7.
            switch (color)
            {
                case GameColor.Yellow:
                    initialTrailColor = colors[0];
                    midTrailColor = colors[1];
                    break;
                case GameColor.Blue:
                    initialTrailColor = colors[2];
                    midTrailColor = colors[3];
                    break;
                case GameColor.Purple:
                    initialTrailColor = colors[4];
                    midTrailColor = colors[5];
                    break;
                default:
                    initialTrailColor = colors[6];
                    midTrailColor = colors[7];
                    break;
            }
        }

        public void ChangeColor(Emitter trailEmitter, GameColor previousColor, GameColor newColor, float p)
        {
            Color sourceInitialTrailColor;
            Color sourceMidTrailColor;
            Color targetInitialTrailColor;
            Color targetMidTrailColor;
            GetParticleColors(previousColor, out sourceInitialTrailColor, out sourceMidTrailColor);
            GetParticleColors(newColor, out targetInitialTrailColor, out targetMidTrailColor);
            trailEmitter.RemoveModifier(trailColorModifier);
            // Each channel is blended linearly as source*(1-p) + target*p, so p = 0 keeps the
            // previous colour and p = 1 gives the new one. Yellow to Blue at p = 0.5 turns
            // (32,128,32) and (32,32,128) into a start colour of (32,80,80). With p between 0 and
            // 1, each channel stays between its two ends, inside byte range.
            targetInitialTrailColor = new Color(
                (byte)(sourceInitialTrailColor.R * (1 - p) + targetInitialTrailColor.R * p),
                (byte)(sourceInitialTrailColor.G * (1 - p) + targetInitialTrailColor.G * p),
                (byte)(sourceInitialTrailColor.B * (1 - p) + targetInitialTrailColor.B * p));
            targetMidTrailColor = new Color(
                (byte)(sourceMidTrailColor.R * (1 - p) + targetMidTrailColor.R * p),
                (byte)(sourceMidTrailColor.G * (1 - p) + targetMidTrailColor.G * p),
                (byte)(sourceMidTrailColor.B * (1 - p) + targetMidTrailColor.B * p));
            trailColorModifier = new Color2Modifier(ref targetInitialTrailColor, ref targetMidTrailColor, 32);
            trailEmitter.ApplyModifier(trailColorModifier);
        }

        /// <summary>
        /// Cria um particle FX.
        /// </summary>
        /// <param name="particleSystem">Particle system.</param>
        private void CreateParticleFX(ParticleSystem particleSystem)
        {
            fireEmitterGroup = new EmitterGroup("BennuFire", particleSystem.UseZoomMatrix);
            Emitter trailEmitter;
            // Offsets and trailColors are parallel lists of five; the loop runs to offsets.Count,
            // so trailColors must be at least as long.
            List<Vector2> offsets = new List<Vector2>();
            offsets.Add(new Vector2(0, 0));
            offsets.Add(new Vector2(4, 60));
            offsets.Add(new Vector2(0, 0));
            offsets.Add(new Vector2(6, 55));
            offsets.Add(new Vector2(0, 0));
            List<GameColor> trailColors = new List<GameColor>();
            trailColors.Add(GameColor.Yellow);
            trailColors.Add(GameColor.Purple);
            trailColors.Add(GameColor.Yellow);
            trailColors.Add(GameColor.Yellow);
            trailColors.Add(GameColor.Purple);
            for(int trailIndex=0; trailIndex < offsets.Count; trailIndex++)
            {
                trailEmitter = new Emitter(500);

                trailEmitter.DischargeQuantity = 3;
                trailEmitter.ParticleLifespan = 2000;
                trailEmitter.ParticleSpeed = 10;
                trailEmitter.ParticleSpeedRange = 3;
                
                // The starting position is in screen space: the puppet's position minus the screen
                // offset.
                trailEmitter.Position = birdPuppet.Position - birdPuppet.SceneManager.ScreenOffset;

                // The tail modifier receives the index as 1 to 5 (trailIndex + 1) together with
                // that trail's offset.
                trailEmitter.ApplyModifier(new PuppetBirdTailModifier(birdPuppet, offsets[trailIndex], trailIndex + 1));
                trailEmitter.ApplyModifier(new Opacity3Modifier(0, 0.05f, 0.025f, 0, (byte)32));
                trailEmitter.ApplyModifier(new Scale2Modifier(0.5f, 0.3f));
                trailEmitter.ImageStrip = "IntroFire";
                trailEmitter.Frame = 4;
                
                fireEmitterGroup.AddEmitter(trailEmitter);

                // Source None at p = 1 makes the blend return exactly the target pair, which sets
                // this trail's starting colours.
                ChangeColor(trailEmitter, GameColor.None, trailColors[trailIndex], 1.0f);
            }
                
            particleSystem.AddEmitterGroup(fireEmitterGroup);
        }

        #region Update
        public void Update()
        {
            // One call emits from all five trails.
            fireEmitterGroup.Trigger();
        }
        #endregion

    }
}
