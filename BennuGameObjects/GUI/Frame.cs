using System;
using ProjectGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using BennuGameObjects.Data;

namespace BennuGameObjects.GUI
{

    /// <summary>
    /// This class represents a background frame for a GUI element
    /// </summary>
    public class Frame :
        SceneObject
    {

        #region Constants

        /// <summary>
        /// Size of the texture
        /// </summary>
        public const float SQUARE_SIDE = 16;

        #endregion

        #region Structures

        /// <summary>
        /// Stores information about a GUI. Texture and position.
        /// </summary>
        protected struct SquareInfo
        {

            #region Attributes

            /// <summary>
            /// Texture of the component
            /// </summary>
            private Texture2D texture;

            /// <summary>
            /// Position of the component
            /// </summary>
            private Vector2 position;

            /// <summary>
            /// Rotation of the component
            /// </summary>
            private float orientation;

            #endregion

            #region Properties

            /// <summary>
            /// Texture of the object
            /// </summary>
            public Texture2D Texture
            {
                get
                {
                    return texture;
                }
            }

            /// <summary>
            /// Position of the component
            /// </summary>
            public Vector2 Position
            {
                get
                {
                    return position;
                }
            }

            /// <summary>
            /// Rotation of the component
            /// </summary>
            public float Orientation
            {
                get
                {
                    return orientation;
                }
            }

            #endregion

            #region Methods
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="newTexture"></param>
            /// <param name="newPosition"></param>
            /// <param name="newOrientation"></param>
            public SquareInfo(Texture2D newTexture, Vector2 newPosition, float newOrientation)
            {
                texture = newTexture;
                position = newPosition;
                orientation = newOrientation;
            }

            #endregion
        }

        /// <summary>
        /// Current state of the GUI
        /// </summary>
        public enum CurrentState
        {
            /// <summary>
            /// Start moves from Hidden to Waiting or FadingIn, and Update then runs FadingIn,
            /// Displaying, FadingOut and back to Hidden. Nothing is drawn in Waiting or Hidden.
            /// </summary>
            Waiting,
            FadingIn,
            Displaying,
            FadingOut,
            Hidden
        }
        #endregion
        #region Events

        /// <summary>
        /// OnDisplay
        /// </summary>
        public event NoArgsEvent OnDisplay;

        /// <summary>
        /// OnFadeInEnd
        /// </summary>
        public event NoArgsEvent OnFadeInEnd;

        /// <summary>
        /// OnFadeOut
        /// </summary>
        public event NoArgsEvent OnFadeOut;

        /// <summary>
        /// OnHide
        /// </summary>
        public event NoArgsEvent OnHide;
        #endregion
        #region Attributes

        /// <summary>
        /// Position of the GUI object
        /// </summary>
        protected Vector2 position;

        /// <summary>
        /// Stores information about the frame
        /// </summary>
        protected SquareInfo[,] drawingSquares;

        /// <summary>
        /// Time to wait until GUI starts fading
        /// </summary>
        protected float waitingTime;

        /// <summary>
        /// Time to stay displayed (after fade in, and before fade out)
        /// </summary>
        protected float displayTime;

        /// <summary>
        /// Fade time in millisecs
        /// </summary>
        protected float fadeTimeIn;

        /// <summary>
        /// Fade time in millisecs
        /// </summary>
        protected float fadeTimeOut;

        /// <summary>
        /// Fade speed: change amount each update
        /// </summary>
        protected float fadeSpeedIn;

        /// <summary>
        /// Fade speed: change amount each update
        /// </summary>
        protected float fadeSpeedOut;

        /// <summary>
        /// Number of squares in the X direction
        /// </summary>
        protected int sizeX;

        /// <summary>
        /// Number of squares in the Y direction
        /// </summary>
        protected int sizeY;

        /// <summary>
        /// Color value to use when drawing
        /// </summary>
        protected Color imageColor;

        /// <summary>
        /// Start time of current state
        /// </summary>
        protected DateTime startTime;

        /// <summary>
        /// Current state of the GUI object
        /// </summary>
        protected CurrentState currentState;

        /// <summary>
        /// Transparency
        /// </summary>
        protected byte transparency;

        /// <summary>
        /// Toggles frame drawing
        /// </summary>
        protected bool displayFrame;
        #endregion
        #region Properties

        /// <summary>
        /// Position of the component
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// Current state of the GUI
        /// </summary>
        public CurrentState State
        {
            get
            {
                return currentState;
            }
            set
            {
                currentState = value;
            }
        }

        /// <summary>
        /// FadeTimeIn in millisecs
        /// </summary>
        public float FadeTimeIn
        {
            get
            {
                return fadeTimeIn;
            }
            set
            {
                fadeTimeIn = value;
            }
        }

        /// <summary>
        /// FadeTimeOut in millisecs
        /// </summary>
        public float FadeTimeOut
        {
            get
            {
                return fadeTimeOut;
            }
            set
            {
                fadeTimeOut = value;
            }
        }

        /// <summary>
        /// FadeSpeedIn
        /// </summary>
        public float FadeSpeedIn
        {
            get
            {
                return fadeSpeedIn;
            }
            set
            {
                fadeSpeedIn = value;
            }
        }

        /// <summary>
        /// FadeSpeedOut
        /// </summary>
        public float FadeSpeedOut
        {
            get
            {
                return fadeSpeedOut;
            }
            set
            {
                fadeSpeedOut = value;
            }
        }

        /// <summary>
        /// Time to stay displayed
        /// </summary>
        public float DisplayTime
        {
            get
            {
                return displayTime;
            }
            set
            {
                displayTime = value;
            }
        }

        /// <summary>
        /// DisplayFrame
        /// </summary>
        public bool DisplayFrame
        {
            get
            {
                return displayFrame;
            }
            set
            {
                displayFrame = value;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Starts the GUI
        /// </summary>
        public void Start()
        {
            // A waitingTime of 0 or less skips Waiting, and with it OnDisplay, which is raised
            // only on leaving Waiting.
            if (waitingTime > 0.0f)
                currentState = CurrentState.Waiting;
            else
                currentState = CurrentState.FadingIn;

            // All timing uses wall-clock DateTime.Now rather than gameTime, so slow frames or time
            // the game spends paused still count.
            startTime = System.DateTime.Now;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newSceneManager"></param>
        /// <param name="newPosition"></param>
        /// <param name="newWaitingTime"></param>
        /// <param name="newDisplayTime"></param>
        public Frame(SceneManager newSceneManager, Vector2 newPosition, float newWaitingTime, float newDisplayTime) :
            base(newSceneManager)
        {
            position = newPosition;
            waitingTime = newWaitingTime;
            displayTime = newDisplayTime;

            // Durations are in milliseconds; speeds are alpha steps per Update call. At 60 updates
            // a second, 500 ms is about 30 steps of 6, reaching alpha 180 before the end of
            // fade-in snaps it to 255.
            fadeTimeIn = fadeTimeOut = 500;
            fadeSpeedIn = fadeSpeedOut = 6;

            // Alpha starts at 0 so the frame is invisible until it fades in.
            imageColor = new Color(255, 255, 255, 0);

            // This constructor builds no grid and drawingSquares stays null, so frame drawing has
            // to stay off.
            displayFrame = false;
            screenLayer = ScreenLayer.Top;
            // Nothing is shown until Start is called.
            currentState = CurrentState.Hidden;
            sortDepth = 0.9f;
            // Fixed frames are drawn in screen coordinates, ignoring the scene's scroll offset.
            isFixed = true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newPosition"></param>
        /// <param name="newWaitingTime"></param>
        /// <param name="newDisplayTime"></param>
        public Frame(SceneManager newSceneManager, Vector2 newPosition, int newSizeX, int newSizeY, float newWaitingTime, float newDisplayTime) : 
            this(newSceneManager, newPosition, newWaitingTime, newDisplayTime)
        {
            sizeX = newSizeX;
            sizeY = newSizeY;

            displayFrame = true;
            // Each cell is SQUARE_SIDE pixels, so 29 x 5 covers 464 x 80 pixels. Both sizes need
            // to be at least 3 so corners, top center and sides land in distinct cells. The
            // top-center tile sits at column (sizeX - 1) / 2, which is 14 for 29 columns, and the
            // top-edge loop skips that column.
            drawingSquares = new SquareInfo[sizeX, sizeY];

            //Corners
            drawingSquares[0, 0] = new SquareInfo(sceneManager.TextureCache["FrameCorner"],
                                   position, 0);
            // Tiles rotate about their top-left corner, so a rotated tile is placed one cell
            // further along to cover its own cell. Turned 90 degrees, the top-right corner placed
            // at x = 16 * sizeX fills column sizeX - 1.
            drawingSquares[sizeX - 1, 0] = new SquareInfo(sceneManager.TextureCache["FrameCorner"],
                                   position + new Vector2(SQUARE_SIDE * sizeX, 0), MathHelper.ToRadians(90));
            drawingSquares[0, sizeY - 1] = new SquareInfo(sceneManager.TextureCache["FrameCorner"],
                                   position + new Vector2(0, SQUARE_SIDE * sizeY), MathHelper.ToRadians(-90));
            drawingSquares[sizeX - 1, sizeY - 1] = new SquareInfo(sceneManager.TextureCache["FrameCorner"],
                                   position + new Vector2(SQUARE_SIDE * sizeX, SQUARE_SIDE * sizeY), MathHelper.ToRadians(180));

            //Top center
            drawingSquares[(sizeX - 1) / 2, 0] = new SquareInfo(sceneManager.TextureCache["FrameTopCenter"],
                                                 position + new Vector2(SQUARE_SIDE * ((sizeX - 1) / 2), 0), 0);

            //Rotated sides
            for (int i = 1; i < sizeY - 1; i++)
            {
                // Turned -90 degrees, a tile extends upward from its point, hence row i + 1. The
                // right side turns 90 degrees and extends left from x = 16 * sizeX.
                drawingSquares[0, i] = new SquareInfo(sceneManager.TextureCache["FrameSide"],
                                           position + new Vector2(0, SQUARE_SIDE * (i + 1)), MathHelper.ToRadians(-90));
                drawingSquares[sizeX - 1, i] = new SquareInfo(sceneManager.TextureCache["FrameSide"],
                                               position + new Vector2(SQUARE_SIDE * sizeX, SQUARE_SIDE * i), MathHelper.ToRadians(90));
            }

            //Straight sides
            for (int i = 1; i < sizeX - 1; i++)
                if (i != (sizeX - 1) / 2)
                    drawingSquares[i, 0] = new SquareInfo(sceneManager.TextureCache["FrameSide"],
                                           position + new Vector2(SQUARE_SIDE * i, 0), MathHelper.ToRadians(0));
            // A tile turned 180 degrees extends up and left, hence column i + 1 and y = 16 *
            // sizeY.
            for (int i = 1; i < sizeX - 1; i++)
                drawingSquares[i, sizeY - 1] = new SquareInfo(sceneManager.TextureCache["FrameSide"],
                                               position + new Vector2(SQUARE_SIDE * (i + 1), SQUARE_SIDE * sizeY), MathHelper.ToRadians(180));

            //Insides
            for (int i = 1; i < sizeX - 1; i++)
                for (int j = 1; j < sizeY - 1; j++)
                    drawingSquares[i, j] = new SquareInfo(sceneManager.TextureCache["FrameBackground"],
                                           position + new Vector2(SQUARE_SIDE * i, SQUARE_SIDE * j), MathHelper.ToRadians(0));
        }

        /// <summary>
        /// Draws the GUI
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="currentScreenLayer"></param>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            // Waiting and Hidden frames are not drawn.
            if (screenLayer != currentScreenLayer ||
                currentState == CurrentState.Hidden || currentState == CurrentState.Waiting)
                return;
            
            // Cells still at the default value have no texture and are skipped.
            if (displayFrame)
                foreach (SquareInfo square in drawingSquares)
                    if (square.Texture != null)
                        spriteBatch.Draw(
                            square.Texture,
                            square.Position - (isFixed ? Vector2.Zero : sceneManager.ScreenOffset),
                            null,
                            imageColor,
                            square.Orientation,
                            Vector2.Zero,
                            1f,
                            SpriteEffects.None,
                            sortDepth);
        }

        /// <summary>
        /// Starts the fading process
        /// </summary>
        public void StartFading()
        {
            // Can be called from any state, including mid fade-in. Alpha then falls from its
            // current value and the fade-out timer restarts. OnFadeOut fires now, not when the
            // fade ends.
            currentState = CurrentState.FadingOut;
            startTime = System.DateTime.Now;

            if (OnFadeOut != null)
                OnFadeOut();
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            switch (currentState)
            {
                case CurrentState.Waiting:
                    {
                        TimeSpan timeElapsed = DateTime.Now - startTime;

                        // OnDisplay runs while the state is still Waiting. A handler that changes
                        // State is overridden by the assignment that follows.
                        if (timeElapsed.TotalMilliseconds >= waitingTime)
                        {
                            if (OnDisplay != null)
                                OnDisplay();
                            
                            currentState = CurrentState.FadingIn;
                            startTime = System.DateTime.Now;
                        }
                    }
                    break;

                case CurrentState.FadingIn:
                    {
                        // Clamping in float before the byte cast keeps 252 + 6 at 255 instead of
                        // wrapping.
                        transparency = (byte)Math.Min(imageColor.A + fadeSpeedIn, 255);
                        imageColor.A = transparency;
                
                        TimeSpan timeElapsed = DateTime.Now - startTime;

                        // Fade-in ends on elapsed time, not on alpha, so alpha is forced to 255
                        // here whatever the steps reached.
                        if (timeElapsed.TotalMilliseconds >= fadeTimeIn)
                        {
                            transparency = 255;
                            imageColor.A = transparency;

                            if (OnFadeInEnd != null)
                                OnFadeInEnd();
                            
                            currentState = CurrentState.Displaying;
                            startTime = System.DateTime.Now;
                        }
                    }
                
                    break;

                case CurrentState.Displaying:
                    if (transparency != 255)
                        transparency = 255;

                    // A displayTime of 0 or less keeps the frame up until StartFading is called.
                    if (displayTime > 0.0f) //<0 = Display forever
                    {
                        TimeSpan timeElapsed = DateTime.Now - startTime;

                        if (timeElapsed.TotalMilliseconds >= displayTime)
                            StartFading();
                    }
                    break;     
                
                case CurrentState.FadingOut:
                    // The floor at 0 stops the byte cast from wrapping, so 4 - 6 stays 0. Alpha
                    // need not reach 0 before the time runs out, but Hidden is not drawn.
                    transparency = (byte)Math.Max(imageColor.A - fadeSpeedOut, 0);
                    imageColor.A = transparency;

                    if ((DateTime.Now - startTime).TotalMilliseconds >= fadeTimeOut)
                    {
                        // OnHide runs while the state is still FadingOut. A handler that restarts
                        // the frame is overridden by the Hidden assignment below.
                        if (OnHide != null)
                            OnHide();

                        currentState = CurrentState.Hidden;
                        transparency = 0;
                    }
                
                    break;

                case CurrentState.Hidden:
                    break;
            }

            
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Clearing the events drops the references to subscribers.
            OnDisplay = null;
            OnFadeInEnd = null;
            OnFadeOut = null;
            OnHide = null;
        }

        #endregion

    }

    /// <summary>
    /// This class represents the frame for the game
    /// </summary>
    public class LevelPausedFrame :
        Frame
    {

        #region Constants

        /// <summary>
        /// Number of squares in X direction
        /// </summary>
        private const int SIZE_X = 29;
        
        /// <summary>
        /// Number of squares in Y direction
        /// </summary>
        private const int SIZE_Y = 5;

        #endregion

        #region Attributes

        /// <summary>
        /// Message to display
        /// </summary>
        private string textToDisplay;

        /// <summary>
        /// Text color
        /// </summary>
        private Color textColor;

        #endregion

        #region Properties

        /// <summary>
        /// Text to display
        /// </summary>
        public string TextToDisplay
        {
            get
            {
                return textToDisplay;
            }
            set
            {
                textToDisplay = value;
            }
        }

        /// <summary>
        /// Color of the text
        /// </summary>
        public Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                textColor = value;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newSceneManager"></param>
        public LevelPausedFrame(SceneManager newSceneManager) :
            base(newSceneManager, new Vector2(168, 224), SIZE_X, SIZE_Y, 0, 0)
        {
            // The base call passes waiting and display times of 0. Start therefore goes straight
            // to FadingIn, and the frame stays up until StartFading is called.
            screenLayer = ScreenLayer.Overlay;
            textColor = new Color(255, 224, 208);
            // The text is drawn at depth 0.01, next to the frame's 0.02.
            sortDepth = 0.02f;
        }

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="currentScreenLayer"></param>
        /// <param name="gameTime"></param>
        public override void Draw(SpriteBatch spriteBatch, ScreenLayer currentScreenLayer, GameTime gameTime)
        {
            base.Draw(spriteBatch, currentScreenLayer, gameTime);
            
            // Only Hidden stops the text, and its colour is opaque. It therefore shows at full
            // strength during both fades while the frame behind it fades.
            if (screenLayer != currentScreenLayer ||
                currentState == CurrentState.Hidden)
                return;

            // 236 - 7 * Length centres a string of characters about 14 pixels wide on x = 236
            // within the 464-pixel frame. A 10-character message starts at position.X + 166.
            spriteBatch.DrawString(
                GameData.Fonts["Canaith"],
                textToDisplay,
                position + new Vector2(236 - 7 * textToDisplay.Length, 22),
                textColor,
                0.0f,
                Vector2.Zero,
                1.4f,
                SpriteEffects.None,
                0.01f);
        }

        #endregion

    }

}
