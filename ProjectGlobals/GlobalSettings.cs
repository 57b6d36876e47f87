using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace ProjectGlobals
{
    public class GlobalSettings
    {
        /// <summary>
        /// Represents the actual screen resolution of the game
        /// </summary>
        public const int SCREEN_RESOLUTION_X = 800;
        public const int SCREEN_RESOLUTION_Y = 600;

        /// <summary>
        /// Represents the screen scale of the game. These will affect how
        /// the objects are drawn only.
        /// </summary>
        public const float DEFAULT_SCREEN_SCALE = 0.9f;

        public StorageDeviceState StorageDeviceState;
        public StorageDevice StorageDevice;

        private Matrix screenMatrix;
        private Matrix zoomScreenMatrix;

        private Rectangle scissorRectangle;

        private float screenScale;
        private float screenZoom;

        private Random random = new Random();

        /// <summary>
        /// Created when the type is first used. Its constructor builds the matrices once.
        /// </summary>
        private static GlobalSettings globalSettings = new GlobalSettings();  

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static GlobalSettings Instance
        {
            get
            {
                return globalSettings;
            }
        }

        #region Accessors

        /// <summary>
        /// Gets the screen matrix.
        /// </summary>
        /// <value>The screen matrix.</value>
        public Matrix ScreenMatrix
        {
            get
            {
                return screenMatrix;
            }
        }

        /// <summary>
        /// Gets the zoom screen matrix.
        /// </summary>
        /// <value>The zoom screen matrix.</value>
        public Matrix ZoomScreenMatrix
        {
            get
            {
                return zoomScreenMatrix;
            }
        }

        /// <summary>
        /// Gets the scissor rectangle.
        /// </summary>
        /// <value>The scissor rectangle.</value>
        public Rectangle ScissorRectangle
        {
            get
            {
                return scissorRectangle;
            }
        }

        /// <summary>
        /// Setting Scale or Zoom does not rebuild the matrices. Call RecalculateScaleObjects
        /// afterwards.
        /// </summary>
        public float Scale
        {
            get
            {
                return screenScale;
            }
            set
            {
                screenScale = value;
            }
        }

        public float Zoom
        {
            get
            {
                return screenZoom;
            }
            set
            {
                screenZoom = value;
            }
        }

        public Random Random
        {
            get
            {
                return random;
            }
            set
            {
                random = value;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalSettings"/> class.
        /// </summary>
        public GlobalSettings()
        {
            // Starts at scale 0.85 with no zoom.
            screenScale = 0.85f;
            screenZoom = 0f;

            StorageDeviceState = StorageDeviceState.Undetermined;

            RecalculateScaleObjects();
        }

        /// <summary>
        /// Recalculates the scale objects. This method should be called
        /// when the screen scale or zoom changes.
        /// </summary>
        public void RecalculateScaleObjects()
        {
            // The matrix scales about the screen centre by scale minus zoom. Scale 0.85 with zoom
            // 0.1 gives 0.75. At 0.85, (0,0) maps to (60, 45).
            screenMatrix =
                Matrix.CreateTranslation(new Vector3(-(SCREEN_RESOLUTION_X / 2f), -(SCREEN_RESOLUTION_Y / 2f), 0f)) *
                Matrix.CreateScale(screenScale - screenZoom) *
                Matrix.CreateTranslation(new Vector3(SCREEN_RESOLUTION_X / 2f, SCREEN_RESOLUTION_Y / 2f, 0f));

            // Same as screenMatrix, but with the scale alone and no zoom.
            zoomScreenMatrix =
                Matrix.CreateTranslation(new Vector3(-(SCREEN_RESOLUTION_X / 2f), -(SCREEN_RESOLUTION_Y / 2f), 0f)) *
                Matrix.CreateScale(screenScale) *
                Matrix.CreateTranslation(new Vector3(SCREEN_RESOLUTION_X / 2f, SCREEN_RESOLUTION_Y / 2f, 0f));

            // At 0.85 this is 680 by 510.
            float width = SCREEN_RESOLUTION_X * screenScale;
            float height = SCREEN_RESOLUTION_Y * screenScale;

            // The scaled screen area is inset by 1.5 and truncated. At 0.85 that gives x 61, y 46,
            // width 678, height 508.
            scissorRectangle =
                new Rectangle(
                    (int)((SCREEN_RESOLUTION_X - width) / 2f + 1.5f),                
                    (int)((SCREEN_RESOLUTION_Y - height) / 2f + 1.5f),
                    (int)(width - 1.5f),
                    (int)(height - 1.5f));
        }
    }

    public enum StorageDeviceState
    {
        Undetermined,
        NoSelection,
        DoNotSave,
        CouldNotLoad,
        Selected,
        Saved,
        Attempting,
        Declined,
        Waiting,
        NotFound,
        LoadingDataIO_Error,
        CantAccess,
        BeingAccessed
    }
}
