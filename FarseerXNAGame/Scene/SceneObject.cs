using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerXNAGame.Scene
{
    /// <summary>
    /// Anything that lives in a scene: it is updated and drawn (one layer at a time) by its
    /// SceneManager, can be picked with the mouse and saved to a level file.
    /// </summary>
    public abstract class SceneObject
    {
        /// <summary>
        /// The kind of GUI element an object is.
        /// </summary>
        public enum Type
        {
            Interactive,
            Other,
            ButtonSceneObject
        }

        #region Fields

        /// <summary>
        /// Objects are Other unless a subclass sets another kind.
        /// </summary>
        protected Type type = Type.Other;
        protected SceneManager sceneManager;
        protected ScreenLayer screenLayer = ScreenLayer.Middle;
        protected float sortDepth = 0.5f;
        protected bool isFixed;
        protected bool hovering;
        protected bool attachable = true;
        protected bool saveBeforeBirds = true;

        #endregion

        #region Events

        public event MouseEventHandler OnMouseDown;
        public event MouseEventHandler OnMouseUp;
        public event MouseEventHandler OnMouseOver;
        public event MouseEventHandler OnMouseOut;

        #endregion

        #region Constructors

        /// <summary>
        /// With no texture list, the constructor still calls PreloadTextures.
        /// </summary>
        protected SceneObject(SceneManager newSceneManager)
            : this(newSceneManager, null)
        {
        }

        /// <param name="textureInfos">Pairs { cache key, content path } of textures to load into the TextureCache, or null.</param>
        protected SceneObject(SceneManager newSceneManager, string[][] textureInfos)
        {
            sceneManager = newSceneManager;
            if (textureInfos != null)
            {
                // Each entry must hold at least two strings, a key and a path. A shorter entry
                // throws IndexOutOfRangeException.
                foreach (string[] textureInfo in textureInfos)
                {
                    // A key already in the cache is not loaded again, so the first texture stored
                    // under a key stays. Duplicate keys in the list load only once.
                    if (!sceneManager.TextureCache.ContainsKey(textureInfo[0]))
                    {
                        sceneManager.TextureCache[textureInfo[0]] = Globals.ContentManager.Load<Texture2D>(textureInfo[1]);
                    }
                }
            }
            // This virtual call runs from the base constructor, before the body of any derived
            // constructor. An override must not rely on fields that the derived constructor sets.
            PreloadTextures(sceneManager.TextureCache);
        }

        #endregion

        #region Properties

        public SceneManager SceneManager
        {
            get { return sceneManager; }
        }

        public abstract Vector2 Position { get; set; }

        public virtual float Rotation { get; set; }

        public virtual ScreenLayer ScreenLayer
        {
            get { return screenLayer; }
            set { screenLayer = value; }
        }

        public float SortDepth
        {
            get { return sortDepth; }
            set { sortDepth = value; }
        }

        /// <summary>
        /// Whether the object stays put on the screen instead of scrolling with the ScreenOffset.
        /// </summary>
        public bool IsFixed
        {
            get { return isFixed; }
            set { isFixed = value; }
        }

        public virtual bool Hovering
        {
            get { return hovering; }
            set { hovering = value; }
        }

        /// <summary>
        /// Whether the bird's chain can hold on to the object.
        /// </summary>
        public bool Attachable
        {
            // There is no setter. Only subclasses change this, through the field.
            get { return attachable; }
        }

        /// <summary>
        /// Whether the object is added (and saved) before the player birds, so that it is drawn beneath them.
        /// </summary>
        public bool SaveBeforeBirds
        {
            get { return saveBeforeBirds; }
            set { saveBeforeBirds = value; }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Draws the parts of the object that belong to the current layer.
        /// </summary>
        public abstract void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime);

        public virtual void Update(GameTime gameTime)
        {
        }

        #endregion

        #region Scene

        /// <summary>
        /// Gets the object (this one or a part of it) that owns the body, or null.
        /// </summary>
        public virtual SceneObject ContainsBody(Body body)
        {
            // By default an object owns no body, so physics lookups pass over it.
            return null;
        }

        /// <summary>
        /// Loads the textures the object shares through the TextureCache. Called from the constructor.
        /// </summary>
        protected virtual void PreloadTextures(Dictionary<string, Texture2D> textureCache)
        {
        }

        /// <summary>
        /// Gets a copy of the object for the editor, or null if it cannot be copied.
        /// </summary>
        public virtual SceneObject Duplicate()
        {
            return null;
        }

        public virtual void Dispose()
        {
            // Dropping the handlers releases the subscribers, and later mouse calls reach no one.
            OnMouseDown = null;
            OnMouseUp = null;
            OnMouseOver = null;
            OnMouseOut = null;
        }

        public virtual void Rotate(float angleDegrees)
        {
            // Rotate takes degrees, but Rotation holds radians. Rotate(90) adds about 1.5708.
            Rotation += MathHelper.ToRadians(angleDegrees);
        }

        /// <summary>
        /// Changes the scale by the given amount (0.1 = 10% larger).
        /// </summary>
        public virtual void Resize(float percentage)
        {
        }

        #endregion

        #region Mouse and Gamepad

        public virtual void MouseOver(Vector2 mousePos)
        {
            // Hovering is set before the event fires, so handlers see the new state. It goes
            // through the virtual property, so overrides run too.
            Hovering = true;
            if (OnMouseOver != null)
                OnMouseOver(this, mousePos);
        }

        public virtual void MouseOut(Vector2 mousePos)
        {
            Hovering = false;
            if (OnMouseOut != null)
                OnMouseOut(this, mousePos);
        }

        public virtual void MouseDown(Vector2 mousePos)
        {
            if (OnMouseDown != null)
                OnMouseDown(this, mousePos);
        }

        public virtual void MouseUp(Vector2 mousePos)
        {
            if (OnMouseUp != null)
                OnMouseUp(this, mousePos);
        }

        public virtual void MouseDrag(Vector2 mousePos)
        {
        }

        public virtual void GamepadStateChange(GamePadState gamepadState)
        {
        }

        #endregion

        #region Load and Save

        /// <summary>
        /// Writes the attributes every scene object has (Pos, Rotation, SortDepth) into the node.
        /// Returns false if the object is not to be saved.
        /// </summary>
        public virtual bool SetXMLNode(XmlDocument document, XmlNode xmlNode)
        {
            // Writing with the invariant culture keeps the file readable on any locale. Rotation
            // is saved in radians.
            AppendAttribute(document, xmlNode, "Pos", SceneManagerFactory.ToString(Position));
            AppendAttribute(document, xmlNode, "Rotation", Rotation.ToString(Globals.InvariantCultureInfo));
            AppendAttribute(document, xmlNode, "SortDepth", sortDepth.ToString(Globals.InvariantCultureInfo));
            return true;
        }

        internal static void AppendAttribute(XmlDocument document, XmlNode xmlNode, string name, string value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value;
            xmlNode.Attributes.Append(attribute);
        }

        /// <summary>
        /// Reads the attributes written by SetXMLNode.
        /// </summary>
        public void SetGenericAttributesFromXmlNode(XmlNode node)
        {
            XmlAttribute attribute;
            // An attribute that is missing leaves the current value. Position and Rotation go
            // through their overridable properties, while sortDepth is set directly.
            if ((attribute = node.Attributes["Pos"]) != null)
                Position = SceneManagerFactory.ToVector2(attribute.Value);
            if ((attribute = node.Attributes["Rotation"]) != null)
                Rotation = System.Convert.ToSingle(attribute.Value, Globals.InvariantCultureInfo);
            if ((attribute = node.Attributes["SortDepth"]) != null)
                sortDepth = System.Convert.ToSingle(attribute.Value, Globals.InvariantCultureInfo);
        }

        #endregion
    }
}
