/*
 * Drives the fire-ball particle effect for one color dispenser on a shared back particle system.
 * Construction stores the system, the dispenser and an index, then builds an emitter group named
 * after the index. The group holds two identical emitters that differ only in the flag given to
 * their ColorDispenserModifier, which is built from the dispenser's Top. ChangeColor swaps both
 * emitters' color and opacity modifiers to match a GameColor. It is first called with the
 * dispenser's current color at the end of construction. Update triggers the group, Bloom forwards
 * to both steering modifiers, and Destroy removes the group by the same name.
 */
#region Using Statements

using FarseerGames.FarseerXNAGame;

using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BennuGameObjects.Modifiers;
#endregion

namespace BennuGameObjects.Scene.Colors
{
    public class ColorDispenserParticleFX
    {
        #region Enumerations

        public enum State
        {
            Normal,
            Expanding,
            Contracting
        }

        #endregion

        #region Constants

        private const string COLOR_DISPENSER_IMAGE_STRIP_KEY = "ColorDispenserFire";

        #endregion

        #region Fields

        /// <summary>
        /// The colors come in start/end pairs. ChangeColor uses entries 0–1 for Blue, 2–3 for Green
        /// and 4–5 for Red. The array is static, so every instance shares it, and its entries are
        /// passed by ref to Color2Modifier.
        /// </summary>
        private static Color[] colors = new Color[]
        {
            new Color(32,8,8),
            new Color(92,32,32),
            new Color(16,16,4),
            new Color(64,64,16),
            new Color(12,12,12),
            new Color(24,24,24)
        };

        ColorDispenser colorDispenser;

        ParticleSystem backParticleSystem;

        EmitterGroup emitterGroup;
        Emitter firstBallEmitter;
        Emitter secondBallEmitter;

        ColorDispenserModifier firstBallModifier;
        ColorDispenserModifier secondBallModifier;

        MercuryParticleEngine.Modifiers.Color2Modifier firstBallColorModifier;
        MercuryParticleEngine.Modifiers.Color2Modifier secondBallColorModifier;
        
        MercuryParticleEngine.Modifiers.Opacity3Modifier firstBallOpacityModifier;
        MercuryParticleEngine.Modifiers.Opacity3Modifier secondBallOpacityModifier;

        /// <summary>
        /// The index makes each dispenser's group name unique. Destroy rebuilds the same name from
        /// it, so the value must not change after construction.
        /// </summary>
        int index;

        #endregion

        #region Constructors

        public ColorDispenserParticleFX(ParticleSystem newBackParticleSystem, ColorDispenser newColorDispenser, int newIndex)
        {
            backParticleSystem = newBackParticleSystem;
            colorDispenser = newColorDispenser;
            index = newIndex;

            CreateParticleFX(newBackParticleSystem);
        }

        #endregion

        #region Methods

        public void ChangeColor(GameColor newColor)
        {
            // The current color modifiers are removed before being replaced, so the modifiers do
            // not pile up on the emitters over repeated color changes.
            firstBallEmitter.RemoveModifier(firstBallColorModifier);
            secondBallEmitter.RemoveModifier(secondBallColorModifier);

            // A GameColor other than these three leaves both fields unchanged, so the modifiers
            // just removed are applied again.
            switch (newColor)
            {
                case GameColor.Blue:
                    firstBallColorModifier = new MercuryParticleEngine.Modifiers.Color2Modifier(ref colors[0], ref colors[1], 32);
                    secondBallColorModifier = new MercuryParticleEngine.Modifiers.Color2Modifier(ref colors[0], ref colors[1], 32);
                    break;
                case GameColor.Green:
                    firstBallColorModifier = new MercuryParticleEngine.Modifiers.Color2Modifier(ref colors[2], ref colors[3], 32);
                    secondBallColorModifier = new MercuryParticleEngine.Modifiers.Color2Modifier(ref colors[2], ref colors[3], 32);
                    break;
                case GameColor.Red:
                    firstBallColorModifier = new MercuryParticleEngine.Modifiers.Color2Modifier(ref colors[4], ref colors[5], 32);
                    secondBallColorModifier = new MercuryParticleEngine.Modifiers.Color2Modifier(ref colors[4], ref colors[5], 32);
                    break;
            }

            firstBallEmitter.ApplyModifier(firstBallColorModifier);
            secondBallEmitter.ApplyModifier(secondBallColorModifier);

            // Red gets nonzero first and last opacity arguments (0.3 and 0.2) where the other
            // colors use 0. The opacity modifiers are also replaced on every call.
            if (newColor == GameColor.Red)
            {
                firstBallEmitter.RemoveModifier(firstBallOpacityModifier);
                firstBallOpacityModifier = new MercuryParticleEngine.Modifiers.Opacity3Modifier(0.3f, 0.75f, 0.5f, 0.2f, 32);
                firstBallEmitter.ApplyModifier(firstBallOpacityModifier);

                secondBallEmitter.RemoveModifier(secondBallOpacityModifier);
                secondBallOpacityModifier = new MercuryParticleEngine.Modifiers.Opacity3Modifier(0.3f, 0.75f, 0.5f, 0.2f, 32);
                secondBallEmitter.ApplyModifier(secondBallOpacityModifier);
            }
            else
            {
                firstBallEmitter.RemoveModifier(firstBallOpacityModifier);
                firstBallOpacityModifier = new MercuryParticleEngine.Modifiers.Opacity3Modifier(0, 0.5f, 0.25f, 0, 32);
                firstBallEmitter.ApplyModifier(firstBallOpacityModifier);

                secondBallEmitter.RemoveModifier(secondBallOpacityModifier);
                secondBallOpacityModifier = new MercuryParticleEngine.Modifiers.Opacity3Modifier(0, 0.5f, 0.25f, 0, 32);
                secondBallEmitter.ApplyModifier(secondBallOpacityModifier);
            }
        }

        private void CreateParticleFX(ParticleSystem particleSystem)
        {
            // The name joins the prefix and the index; index 2, for example, gives
            // "ColorDispenserFX2". Destroy must rebuild exactly this string.
            emitterGroup = new EmitterGroup("ColorDispenserFX" + index, particleSystem.UseZoomMatrix);

            // The image strip is registered once per particle system, so every later dispenser on
            // the same system reuses it. The strip has 4 frames, each 64 by 64 pixels.
            if (!particleSystem.ImageStrips.ContainsKey(COLOR_DISPENSER_IMAGE_STRIP_KEY))
            {
                MercuryParticleEngine.ImageStrip imageStrip = new MercuryParticleEngine.ImageStrip(COLOR_DISPENSER_IMAGE_STRIP_KEY);
                imageStrip.Asset = @"Content\Textures\Particles\fire";
                imageStrip.FrameHeight = 64;
                imageStrip.FrameWidth = 64;
                imageStrip.Frames = 4;
                particleSystem.ImageStrips.Add(COLOR_DISPENSER_IMAGE_STRIP_KEY, imageStrip);
            }

            // Both emitters share the capacity of 300, the discharge of 3, the 800 lifespan and
            // the speed of 30 ± 10. Their ColorDispenserModifier flag (true here, false below) is
            // the only difference between them.
            firstBallEmitter = new Emitter(300);
            firstBallEmitter.DischargeQuantity = 3;
            firstBallEmitter.ParticleLifespan = 800;
            firstBallEmitter.ParticleSpeed = 30;
            firstBallEmitter.ParticleSpeedRange = 10;
            firstBallModifier = new ColorDispenserModifier(colorDispenser.Top, true);
            firstBallEmitter.ApplyModifier(firstBallModifier);
            firstBallOpacityModifier = new MercuryParticleEngine.Modifiers.Opacity3Modifier(0, 0.5f, 0.25f, 0, 32);
            firstBallEmitter.ApplyModifier(firstBallOpacityModifier);
            // The Scale2Modifier is never stored, so ChangeColor leaves it in place.
            firstBallEmitter.ApplyModifier(new MercuryParticleEngine.Modifiers.Scale2Modifier(0.5f, 0.1f));
            firstBallEmitter.ImageStrip = COLOR_DISPENSER_IMAGE_STRIP_KEY;
            firstBallEmitter.Frame = 4;
            emitterGroup.AddEmitter(firstBallEmitter);

            secondBallEmitter = new Emitter(300);
            secondBallEmitter.DischargeQuantity = 3;
            secondBallEmitter.ParticleLifespan = 800;
            secondBallEmitter.ParticleSpeed = 30;
            secondBallEmitter.ParticleSpeedRange = 10;
            secondBallModifier = new ColorDispenserModifier(colorDispenser.Top, false);
            secondBallEmitter.ApplyModifier(secondBallModifier);
            secondBallOpacityModifier = new MercuryParticleEngine.Modifiers.Opacity3Modifier(0, 0.5f, 0.25f, 0, 32);
            secondBallEmitter.ApplyModifier(secondBallOpacityModifier);
            secondBallEmitter.ApplyModifier(new MercuryParticleEngine.Modifiers.Scale2Modifier(0.5f, 0.1f));
            secondBallEmitter.ImageStrip = COLOR_DISPENSER_IMAGE_STRIP_KEY;
            secondBallEmitter.Frame = 4;
            emitterGroup.AddEmitter(secondBallEmitter);

            particleSystem.AddEmitterGroup(emitterGroup);

            // This call has to come after both emitters exist, because ChangeColor changes
            // modifiers on both of them.
            ChangeColor(colorDispenser.GameColor);
        }

        public void Update()
        {
            // Each call triggers the group once. The class does no timing of its own, so the
            // caller's update rate sets the rate.
            emitterGroup.Trigger();
        }

        public void Bloom()
        {
            firstBallModifier.Bloom();
            secondBallModifier.Bloom();
        }

        public void Destroy()
        {
            // Removes the group by the name built in CreateParticleFX. The shared image strip
            // stays registered on the system.
            backParticleSystem.RemoveEmitterGroup("ColorDispenserFX" + index);
        }

        #endregion
    }
}
