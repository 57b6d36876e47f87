// Stand-in for the Mercury particle engine: holds emitters, emitter groups and image strips, updates and draws them.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;

namespace MercuryParticleEngine
{
    public class ParticleSystem
    {
        #region Fields

        //Strips of every system by key, for emitters drawn by a system that lacks their key
        private static Dictionary<string, ImageStrip> knownStrips = new Dictionary<string, ImageStrip>();
        private static Texture2D defaultTexture;

        private ContentManager content;
        private bool useZoomMatrix;
        private Dictionary<string, ImageStrip> imageStrips = new Dictionary<string, ImageStrip>();
        private List<Emitter> emitters = new List<Emitter>();
        private Dictionary<string, EmitterGroup> emitterGroups = new Dictionary<string, EmitterGroup>();

        #endregion

        #region Properties

        /// <summary>Whether the owner draws this system with the zoom matrix instead of the screen matrix.</summary>
        public bool UseZoomMatrix
        {
            get { return useZoomMatrix; }
        }

        public Dictionary<string, ImageStrip> ImageStrips
        {
            get { return imageStrips; }
        }

        #endregion

        public ParticleSystem(ContentManager newContent, bool newUseZoomMatrix)
        {
            content = newContent;
            useZoomMatrix = newUseZoomMatrix;
        }

        #region Emitters

        public void AddEmitter(Emitter emitter)
        {
            emitters.Add(emitter);
        }

        /// <summary>Removes an emitter and its particles; disposeReferences lets its modifiers drop what they point at.</summary>
        public void RemoveEmitter(Emitter emitter, bool disposeReferences)
        {
            if (emitters.Remove(emitter) && disposeReferences)
                foreach (Modifier modifier in emitter.modifiers.ToArray())
                    modifier.DisposeReferences();
        }

        /// <summary>Adds a group; a group already here under the same name is replaced.</summary>
        public void AddEmitterGroup(EmitterGroup group)
        {
            emitterGroups[group.name] = group;
        }

        /// <summary>Removes a group if there is one by that name. Its modifiers stay usable, so it can be added again.</summary>
        public void RemoveEmitterGroup(string name)
        {
            emitterGroups.Remove(name);
        }

        public bool ContainsEmitterGroup(string name)
        {
            return emitterGroups.ContainsKey(name);
        }

        public EmitterGroup GetEmitterGroup(string name)
        {
            return emitterGroups[name];
        }

        private List<Emitter> AllEmitters()
        {
            List<Emitter> all = new List<Emitter>(emitters);
            foreach (EmitterGroup group in emitterGroups.Values)
                all.AddRange(group.Emitters);
            return all;
        }

        #endregion

        #region Update and Draw

        public void Update(GameTime gameTime)
        {
            float totalTime = (float)gameTime.TotalGameTime.TotalMilliseconds;
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            foreach (Emitter emitter in AllEmitters())
                emitter.Update(totalTime, elapsedTime);
        }

        /// <summary>Draws every particle additively with the given matrix (the screen or zoom matrix, see UseZoomMatrix).</summary>
        public void Draw(SpriteBatch spriteBatch, Matrix matrix)
        {
            foreach (KeyValuePair<string, ImageStrip> strip in imageStrips)
                knownStrips[strip.Key] = strip.Value;

            //Keep the device's rasterizer state, so that the owner's scissor test still applies
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null,
                spriteBatch.GraphicsDevice.RasterizerState, null, matrix);

            foreach (Emitter emitter in AllEmitters())
            {
                ImageStrip strip = null;
                if (emitter.ImageStrip != null && !imageStrips.TryGetValue(emitter.ImageStrip, out strip))
                    knownStrips.TryGetValue(emitter.ImageStrip, out strip);

                Texture2D texture = strip != null ? content.Load<Texture2D>(strip.Asset) : GetDefaultTexture(spriteBatch.GraphicsDevice);
                Rectangle source = strip != null ? strip.GetFrame(emitter.Frame, texture.Width) : texture.Bounds;
                Vector2 origin = new Vector2(source.Width, source.Height) / 2;

                foreach (Particle particle in emitter.particles)
                    spriteBatch.Draw(texture, particle.Position, source, new Color(new Vector4(particle.color, particle.opacity)),
                        0, origin, particle.scale, SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }

        /// <summary>A soft white dot for emitters without an image strip.</summary>
        private static Texture2D GetDefaultTexture(GraphicsDevice device)
        {
            if (defaultTexture == null || defaultTexture.IsDisposed || defaultTexture.GraphicsDevice != device)
            {
                const int size = 32;
                Color[] pixels = new Color[size * size];
                for (int i = 0; i < pixels.Length; i++)
                {
                    float distance = new Vector2(i % size + 0.5f - size / 2, i / size + 0.5f - size / 2).Length() / (size / 2);
                    pixels[i] = Color.White * MathHelper.Clamp(1 - distance, 0, 1);
                }
                defaultTexture = new Texture2D(device, size, size);
                defaultTexture.SetData(pixels);
            }
            return defaultTexture;
        }

        #endregion
    }
}
