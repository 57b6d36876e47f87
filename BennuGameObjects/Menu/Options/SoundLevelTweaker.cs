/*
 * Menu control with two dials, one for music volume and one for sound-effect volume. Each dial is
 * a physics body that orbits a pivot near the button, and its rotation encodes the stored volume.
 * SetIndicators turns the first player's saved volumes into rotations. Mouse drags and gamepad
 * input then nudge a rotation one fixed step at a time through RotateMusicIndicator or
 * RotateFxIndicator, which re-place the dial and write the volume back to the sound manager and
 * the player data. selectedBody is the shared state: ContainsBody, GetIdOwner and the direction
 * handlers set or clear it, and input reads it to pick a dial. The bodies take part in the physics
 * simulation only between AddToScene and RemoveFromScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerXNAGame.Utilities;
using FarseerGames.FarseerXNAGame;
using FarseerGames;
using FarseerXNAGame.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using BennuGameObjects.Data;
using BennuGameObjects.GUI;
using ProjectGlobals;

namespace BennuGameObjects.Menu.Options
{
    public class SoundLevelTweaker : SceneObject, DirectionGuiSceneObject
    {
        /// <summary>
        /// Step size in radians. RotateMusicIndicator and RotateFxIndicator use only the sign of
        /// the value they are given and always move by exactly this amount, so 2 * ROTATION_CHANGE
        /// in MouseDrag still turns by 0.02.
        /// </summary>
        const float ROTATION_CHANGE = 0.02f;
        Vector2 buttonPosition;
        Vector2 raysPosition;
        /// <summary>
        /// Unrotated dial positions. The Update*IndicatorPosition methods rotate from these every
        /// time instead of from the current body position, so repeated updates do not accumulate
        /// drift.
        /// </summary>
        Vector2 musicIndicatorPosition, fxIndicatorPosition;
        Vector2 musicTextureOrigin, fxTextureOrigin;
        Body fxIndicatorBody, musicIndicatorBody;
        /// <summary>
        /// Dial that input acts on, or null. While it is non-null the help text is drawn and the
        /// selection marker appears on that dial.
        /// </summary>
        Body selectedBody;
        /// <summary>
        /// Left thumbstick reading from the last gamepad update made while A was held. It is
        /// compared with the next reading to tell whether the stick is still being pushed away from
        /// centre.
        /// </summary>
        float previousTsX, previousTsY;


        TextFrame helpTextFrame;

        public override Vector2 Position 
        {
            get
            {
                return buttonPosition;
            }
            set
            {
                buttonPosition = value;
            }
        }

        public SoundLevelTweaker(SceneManager newSceneManager)
            :base(newSceneManager)
        {
            buttonPosition = new Vector2(522, 696);
            raysPosition = new Vector2(432, 696);
            
            //Init Fx indicator
            fxIndicatorBody = BodyFactory.Instance.CreateBody(1, 0.1f);
            fxIndicatorPosition = new Vector2(670, 747);
            fxIndicatorBody.IgnoreGravity = true;
            Geom g;
            // Both dials get a polygon shape loaded from an Illustrator mesh file. With collision
            // disabled, the shape does not push other geometry or get pushed by it.
            Vector2[] v = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\MainMenu\\FXIndicator.ai", false);
            g = GeomFactory.Instance.CreatePolygonGeom(sceneManager.PhysicsSimulator, fxIndicatorBody, v, 10.0f);
            g.CollisionEnabled = false;
            
            // Half the texture size, so the sprite is drawn and rotated about its centre, which is
            // where the body position sits. The texture must already be in
            // sceneManager.TextureCache when the constructor runs.
            fxTextureOrigin = new Vector2(sceneManager.TextureCache["SoundTweakerFXIndicator"].Width, sceneManager.TextureCache["SoundTweakerFXIndicator"].Height) / 2f;

            //Init music indicator
            musicIndicatorBody = BodyFactory.Instance.CreateBody(1, 0.1f);
            musicIndicatorPosition = new Vector2(475, 745);
            musicIndicatorBody.IgnoreGravity = true;
            v = FarseerGeometryFactory.LoadVerticesFromIllustratorFile("Content\\FarseerMeshes\\MainMenu\\MusicIndicator.ai", false);
            g = GeomFactory.Instance.CreatePolygonGeom(sceneManager.PhysicsSimulator, musicIndicatorBody, v, 10.0f);
            g.CollisionEnabled = false;

            musicTextureOrigin = new Vector2(sceneManager.TextureCache["SoundTweakerMusicIndicator"].Width, sceneManager.TextureCache["SoundTweakerMusicIndicator"].Height) / 2f;

            //Init help text frame
            InitializeHelpTextFrame();
            // Runs last because it needs both bodies created; it sets each rotation from the saved
            // volume and then places each dial from that rotation.
            SetIndicators();
        }

        /// <summary>
        /// Maps saved volumes to rotations. FX volume v gives π/2·(1−v), so 1 → 0, 0.5 → π/4 and 0
        /// → π/2. Music volume v gives 3π/2 + π/2·v, so 0 → 3π/2 and 1 → 2π. Values come from the
        /// first current player, or from the first stored player when there are no current players.
        /// </summary>
        public void SetIndicators()
        {
            //Fx indicator
            if (GameData.CurrentPlayers.Count > 0)
            {
                fxIndicatorBody.Rotation = MathHelper.PiOver2 * (1 -  GameData.CurrentPlayers[0].FXVolume);
            }
            else
            {
                fxIndicatorBody.Rotation = MathHelper.PiOver2 * (1 - GameData.Players[0].FXVolume);
            }
            UpdateFxIndicatorPosition();

            
            //Music indicator
            musicIndicatorBody.Rotation = 3 * MathHelper.PiOver2;
            if (GameData.CurrentPlayers.Count > 0)
            {
                musicIndicatorBody.Rotation += MathHelper.PiOver2 * GameData.CurrentPlayers[0].MusicVolume;
            }
            else
            {
                musicIndicatorBody.Rotation += MathHelper.PiOver2 * GameData.Players[0].MusicVolume;
            }
            UpdateMusicIndicatorPosition();
        }

        /// <summary>
        /// Orbits the dial around the pivot buttonPosition + (60, 70): the base position is made
        /// relative to the pivot, rotated by the body's rotation, then shifted back. At rotation 0
        /// the dial sits at musicIndicatorPosition itself.
        /// </summary>
        private void UpdateMusicIndicatorPosition()
        {
            musicIndicatorBody.Position = musicIndicatorPosition - buttonPosition - new Vector2(60, 70);
            musicIndicatorBody.Position = Vector2.Transform(musicIndicatorBody.Position, Matrix.CreateRotationZ(musicIndicatorBody.Rotation));
            musicIndicatorBody.Position += buttonPosition + new Vector2(60, 70);
        }

        /// <summary>
        /// Same orbit as the music dial, but about buttonPosition + (60, 65).
        /// </summary>
        private void UpdateFxIndicatorPosition()
        {
            fxIndicatorBody.Position = fxIndicatorPosition - buttonPosition - new Vector2(60, 65);
            fxIndicatorBody.Position = Vector2.Transform(fxIndicatorBody.Position, Matrix.CreateRotationZ(fxIndicatorBody.Rotation));
            fxIndicatorBody.Position += buttonPosition + new Vector2(60, 65);
        }

        private void InitializeHelpTextFrame()
        {
            // Starts with a single empty line; ContainsBody fills in the real text when a dial is
            // picked.
            helpTextFrame = new TextFrame(sceneManager, new Vector2(240, 1060), new string[] { "" }, 0, -1);
            helpTextFrame.ScreenLayer = ScreenLayer.Top;
            helpTextFrame.TextColor = new Color(255, 171, 118);
            helpTextFrame.IsFixed = false;
            helpTextFrame.Start();
        }

        /// <summary>
        /// The bodies are created in the constructor but join the physics simulator only here;
        /// RemoveFromScene takes them out again.
        /// </summary>
        public void AddToScene()
        {
            sceneManager.PhysicsSimulator.Add(fxIndicatorBody);
            sceneManager.PhysicsSimulator.Add(musicIndicatorBody);
        }

        public void RemoveFromScene()
        {
            sceneManager.PhysicsSimulator.Remove(fxIndicatorBody);
            sceneManager.PhysicsSimulator.Remove(musicIndicatorBody);
        }

        protected override void PreloadTextures(Dictionary<string, Microsoft.Xna.Framework.Graphics.Texture2D> textureCache)
        {
            base.PreloadTextures(textureCache);

            // Each texture is loaded only when its key is missing, so a cache shared with other
            // objects keeps entries that are already loaded.
            if (!textureCache.ContainsKey("SoundTweakerButton"))
            {
                textureCache["SoundTweakerButton"] = Globals.ContentManager.Load<Texture2D>(@"Content\\Textures\MainMenu\\SoundTweakerButton");
            }
            if (!textureCache.ContainsKey("SoundTweakerRays"))
            {
                textureCache["SoundTweakerRays"] = Globals.ContentManager.Load<Texture2D>(@"Content\\Textures\MainMenu\\SoundTweakerRays");
            }
            if (!textureCache.ContainsKey("SoundTweakerFXIndicator"))
            {
                textureCache["SoundTweakerFXIndicator"] = Globals.ContentManager.Load<Texture2D>(@"Content\\Textures\MainMenu\\FXIndicator");
            }
            if (!textureCache.ContainsKey("SoundTweakerMusicIndicator"))
            {
                textureCache["SoundTweakerMusicIndicator"] = Globals.ContentManager.Load<Texture2D>(@"Content\\Textures\MainMenu\\MusicIndicator");
            }
        }


        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            if (selectedBody != null)
            {
                helpTextFrame.Draw(spriteBatch, currentScreenLayer, gameTime);
            }

            if (currentScreenLayer == ScreenLayer.Front)
            {
                // Objects that are not fixed are shifted by the screen offset to turn world
                // coordinates into screen coordinates.
                spriteBatch.Draw(sceneManager.TextureCache["SoundTweakerMusicIndicator"],
                    Globals.ToIntVector(musicIndicatorBody.Position + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)), null, Color.White, musicIndicatorBody.Rotation ,
                    musicTextureOrigin, 1, SpriteEffects.None, sortDepth);

                spriteBatch.Draw(sceneManager.TextureCache["SoundTweakerFXIndicator"],
                    Globals.ToIntVector(fxIndicatorBody.Position + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)), null, Color.White, fxIndicatorBody.Rotation,
                    fxTextureOrigin, 1, SpriteEffects.None, sortDepth);

                spriteBatch.Draw(sceneManager.TextureCache["SoundTweakerButton"],
                    Globals.ToIntVector(buttonPosition + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)), null, Color.White, 0,
                    Vector2.Zero, 1, SpriteEffects.None, sortDepth);

                if (selectedBody == fxIndicatorBody)
                {
                    // The marker offset is rotated by the dial's rotation, so the highlight
                    // follows the dial as it turns. The marker's own angle is a quarter turn off
                    // the body's, in the opposite direction for the music dial.
                    spriteBatch.Draw(sceneManager.TextureCache["Selection"],
                        Globals.ToIntVector(fxIndicatorBody.Position +
                            Vector2.Transform(new Vector2(95, 20), Matrix.CreateRotationZ(fxIndicatorBody.Rotation)) -
                            sceneManager.ScreenOffset),
                        null, Color.White, fxIndicatorBody.Rotation - MathHelper.PiOver2, Vector2.Zero, 1, SpriteEffects.None, 0);
                }
                if (selectedBody == musicIndicatorBody)
                {
                    spriteBatch.Draw(sceneManager.TextureCache["Selection"],
                        Globals.ToIntVector(musicIndicatorBody.Position +
                            Vector2.Transform(new Vector2(-106, -17), Matrix.CreateRotationZ(musicIndicatorBody.Rotation))
                            - sceneManager.ScreenOffset),
                            null, Color.White, musicIndicatorBody.Rotation + MathHelper.PiOver2, Vector2.Zero, 1, SpriteEffects.None, 0);
                }
            }
            else if (currentScreenLayer == ScreenLayer.Middle)
            {
                // The rays are drawn on the middle layer, apart from the dials and button on the
                // front layer.
                spriteBatch.Draw(sceneManager.TextureCache["SoundTweakerRays"],
                Globals.ToIntVector(raysPosition + (isFixed ? Vector2.Zero : -sceneManager.ScreenOffset)), null, Color.White, 0,
                Vector2.Zero, 1, SpriteEffects.None, sortDepth);
            }
        }

        /// <summary>
        /// Hit test for picked bodies. Matching either dial selects it, sets the help text and
        /// claims the hit for this object; any other body returns null.
        /// </summary>
        public override SceneObject ContainsBody(Body body)
        {
            if (musicIndicatorBody == body)
            {
                selectedBody = musicIndicatorBody;
                helpTextFrame.TextLines = new string[] { "Drag to change music volume." };
                return this;
            }
            else if (fxIndicatorBody == body)
            {
                selectedBody = fxIndicatorBody;
                helpTextFrame.TextLines = new string[] { "Drag to change FX volume." };
                return this;
            }

            return null;
        }

        /// <summary>
        /// Keeps the music angle continuous near the full-volume end. Anything under π/2 is treated
        /// as wrapped past 2π and is read as 2π, which is volume 1.
        /// </summary>
        private float GetMusicContinuousAngle(float angle)
        {
            if (angle < MathHelper.PiOver2)
            {
                return 2 * MathHelper.Pi;
            }

            return angle;
        }

        /// <summary>
        /// FX counterpart: rotations above 3π/2 are read as 0, which is full volume.
        /// </summary>
        private float GetFXContinuousAngle(float angle)
        {
            if (angle > 3 * MathHelper.PiOver2)
            {
                return 0;
            }

            return angle;
        }

        public override void MouseDrag(Vector2 mousePos)
        {
            // The mouse position is in screen space, so the screen offset is added before
            // comparing it with the world-space button. The vector points from the pointer to the
            // button.
            Vector2 indicatorVect = buttonPosition - (mousePos + sceneManager.ScreenOffset);
            float relativeAngle = (float)Math.Atan2((double)indicatorVect.Y, (double)indicatorVect.X);
            float bodyAngle;
            float relativeAngleDiff;

            // Any selection other than the music dial, including null, falls through to the FX
            // branch.
            if (selectedBody == musicIndicatorBody)//Deal with the music indicator
            {
                // Music rotation measured from its zero-volume angle, so 3π/2 gives 0.
                bodyAngle = musicIndicatorBody.Rotation - MathHelper.Pi - MathHelper.PiOver2;

                // Each call turns the dial one step toward the pointer and stops within 0.01 rad,
                // so a fast drag is caught up over several calls. Example: at zero volume
                // bodyAngle is 0; with the pointer straight left of the button, indicatorVect is
                // (d, 0), relativeAngle is 0 and the difference is π/2 > 0, so the dial steps up.
                relativeAngleDiff = MathHelper.PiOver2 + relativeAngle - bodyAngle;
                if (Math.Abs(relativeAngleDiff) < 0.01)
                {
                    return;
                }
                else if (relativeAngleDiff > 0)
                {
                    RotateMusicIndicator(2 * ROTATION_CHANGE);
                }
                else
                {
                    RotateMusicIndicator(-2 * ROTATION_CHANGE);
                }
            }
            else//FX indicator
            {
                // Remaps the pointer angle into the FX dial's frame and wraps it back above -π,
                // giving a value in [-π, π).
                relativeAngle = -relativeAngle - MathHelper.PiOver2;
                relativeAngle = relativeAngle < -MathHelper.Pi ? relativeAngle + 2 * MathHelper.Pi : relativeAngle;
                // FX body angle is π/2 minus the rotation, so zero volume (rotation π/2) gives 0;
                // it is wrapped into [0, 2π).
                bodyAngle = MathHelper.PiOver2 - fxIndicatorBody.Rotation;
                bodyAngle = bodyAngle < 0 ? bodyAngle + 2 * MathHelper.Pi : bodyAngle;
                relativeAngleDiff = relativeAngle - bodyAngle;
                if (Math.Abs(relativeAngleDiff) < 0.01)
                {
                    return;
                }
                else if (relativeAngleDiff > 0)				
                {					
                       // For the FX dial, a negative step raises the volume, so a pointer ahead of
                       // the dial turns it toward louder.
                       RotateFxIndicator(-2 * ROTATION_CHANGE);					
                }				
                else				
                {					
                    RotateFxIndicator(2 * ROTATION_CHANGE);				
                }
            }
        }

        /// <summary>
        /// Turns the music rotation back into a volume with clamp((angle − 3π/2)/(π/2), 0, 1), so
        /// 7π/4 gives 0.5. It writes the volume to the sound manager and to the same player
        /// SetIndicators reads from, and starts the MainMenu song if no music is playing.
        /// </summary>
        private float SetMusicVolumeFromBody()
        {
            float bodyAngle = GetMusicContinuousAngle(musicIndicatorBody.Rotation);
            float bodyVolume = MathHelper.Max(MathHelper.Min((float)(bodyAngle - 3*MathHelper.Pi/2.0)/(MathHelper.Pi/2), 1), 0);
            sceneManager.SoundManagerComponent.SongVolume = bodyVolume;
            if (GameData.CurrentPlayers.Count > 0)
            {
                GameData.CurrentPlayers[0].MusicVolume = bodyVolume;
            }
            else
            {
                GameData.Players[0].MusicVolume = bodyVolume;
            }
            if (!sceneManager.SoundManagerComponent.IsPlayingMusic())
            {
                sceneManager.SoundManagerComponent.PlaySong("MainMenu");
            }
            return bodyVolume;
        }


        /// <summary>
        /// volume = 1 − clamp(angle/(π/2), 0, 1), so π/4 gives 0.5 and a rotation below zero clamps
        /// to full volume 1.
        /// </summary>
        private float SetFxVolumeFromBody()
        {
            float bodyAngle = GetFXContinuousAngle(fxIndicatorBody.Rotation);
            float bodyVolume = 1 - MathHelper.Max(MathHelper.Min(bodyAngle/(MathHelper.Pi/2), 1), 0);
            sceneManager.SoundManagerComponent.FxVolume = bodyVolume;
            if (GameData.CurrentPlayers.Count > 0)
            {
                GameData.CurrentPlayers[0].FXVolume = bodyVolume;
            }
            else
            {
                GameData.Players[0].FXVolume = bodyVolume;
            }
            return bodyVolume;
        }

        /// <summary>
        /// Moves one ROTATION_CHANGE step in the direction of change, pins the rotation to the
        /// music range, then re-places the dial and writes the new volume.
        /// </summary>
        private void RotateMusicIndicator(float change)
        {
            if (change > 0)
            {
                musicIndicatorBody.Rotation += ROTATION_CHANGE;
                // A rotation under 90 degrees after stepping up is pinned to 2π, which is full
                // volume.
                if (musicIndicatorBody.Rotation < MathHelper.ToRadians(90))
                {
                    musicIndicatorBody.Rotation = 2 * MathHelper.Pi;
                }
            }
            else
            {
                musicIndicatorBody.Rotation -= ROTATION_CHANGE;
                // Stepping down below 270 degrees pins the dial at 3π/2, which is zero volume.
                if (musicIndicatorBody.Rotation < MathHelper.ToRadians(270))
                {
                    musicIndicatorBody.Rotation = 3 * MathHelper.PiOver2;
                }
            }
            UpdateMusicIndicatorPosition();
            SetMusicVolumeFromBody();
        }

        /// <summary>
        /// A positive step lowers the FX volume; the upper bound π/2 is zero volume.
        /// </summary>
        private void RotateFxIndicator(float change)
        {
            if (change > 0)
            {
                fxIndicatorBody.Rotation += ROTATION_CHANGE;
                if (fxIndicatorBody.Rotation > MathHelper.ToRadians(90))
                {
                    fxIndicatorBody.Rotation = MathHelper.PiOver2;
                }
            }
            else
            {
                fxIndicatorBody.Rotation -= ROTATION_CHANGE;
                if (fxIndicatorBody.Rotation > 0 && fxIndicatorBody.Rotation > MathHelper.ToRadians(90))
                {
                    fxIndicatorBody.Rotation = 0;
                }
            }
            UpdateFxIndicatorPosition();
            SetFxVolumeFromBody();
        }

        public override void GamepadStateChange(GamePadState gamepadState)
        {
            base.GamepadStateChange(gamepadState);

            // Gamepad input adjusts a dial only while A is held. With A released the method
            // returns early, so the stored stick values are not updated either.
            if (gamepadState.Buttons.A != ButtonState.Pressed)
            {
                return;
            }

            float tsX = gamepadState.ThumbSticks.Left.X;
            float tsY = gamepadState.ThumbSticks.Left.Y;

            if (selectedBody == musicIndicatorBody)
            {
                // Down on the d-pad, or the stick held below centre without easing back toward it,
                // lowers the music volume; up does the reverse.
                if (gamepadState.DPad.Down == ButtonState.Pressed || (tsY < 0 && tsY <= previousTsY))
                {
                    RotateMusicIndicator(-ROTATION_CHANGE);
                }
                else if(gamepadState.DPad.Up == ButtonState.Pressed || (tsY > 0 && tsY >= previousTsY))
                {
                    RotateMusicIndicator(ROTATION_CHANGE);
                }
            }
            if (selectedBody == fxIndicatorBody)
            {
                if (gamepadState.DPad.Down == ButtonState.Pressed || (tsY < 0 && tsY <= previousTsY))
                {
                    // A positive FX step lowers the volume, so the signs are swapped relative to
                    // the music dial while down still means quieter.
                    RotateFxIndicator(ROTATION_CHANGE);
                }
                else if (gamepadState.DPad.Up == ButtonState.Pressed || (tsY > 0 && tsY >= previousTsY))
                {
                    RotateFxIndicator(-ROTATION_CHANGE);
                }                
            }

            previousTsX = tsX;
            previousTsY = tsY;
        }

        /// <summary>
        /// Only the help text needs a per-frame update; the dials change only in response to input.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            helpTextFrame.Update(gameTime);
        }
        #region Direction Gui Scene Object

        /// <summary>
        /// Menu navigation. Down leaves the control with id 1. Left from the music dial clears the
        /// selection and returns 6; otherwise Left returns 4, which GetIdOwner maps to the music
        /// dial. Right from the music dial returns 5, the FX dial. Every other case returns -1.
        /// </summary>
        public int GetIdForDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Down:
                    selectedBody = null;
                    return 1;
                case Direction.Left:
                    if (selectedBody == musicIndicatorBody)
                    {
                        selectedBody = null;
                        return 6;
                    }
                    return 4;
                case Direction.Right:
                    if (selectedBody == musicIndicatorBody)
                    {
                        return 5;
                    }
                    break;
            }
            return -1;
        }

        /// <summary>
        /// Claims only ids 4 and 5, selecting the music or FX dial. Ids such as 1 and 6 from
        /// GetIdForDirection get null here.
        /// </summary>
        public SceneObject GetIdOwner(int id)
        {
            if (id == 4 || id == 5)
            {
                if (id == 4)
                {
                    selectedBody = musicIndicatorBody;
                }
                else //id == 5
                {
                    selectedBody = fxIndicatorBody;
                }
                return this;
            }
            return null;
        }
        #endregion
        public override void MouseOut(Vector2 mousePos)
        {
            // Clearing the selection also stops the help text from being drawn.
            selectedBody = null;
        }
    }
}
