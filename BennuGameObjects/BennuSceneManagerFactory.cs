/*
 * Builds BennuSceneManager instances from level XML files under Content/Data/Levels and writes
 * them back in the same layout. LoadLevel reads the file and lets the inherited
 * LoadSceneAttributes set the physics simulator and screen offset. It then reads the level's
 * timeout, border and camera attributes, creates the manager, and turns each child element of the
 * root into a scene object or player bird through GetSceneObjects. Element names are matched
 * against type names, and each type's static FromXmlNode builds the object. SaveLevel writes
 * objects in the same order loading adds them, so objects flagged SaveBeforeBirds come before the
 * birds in the file and are added before them on reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Xna.Framework;
using BennuGameObjects.GUI.Points;
using FarseerGames.FarseerXNAGame.Components.Input;
using FarseerXNAGame.Components.Input;
using FarseerGames.FarseerXNAGame.Scene;
using BennuGameObjects.PlayerBirdObjects;
using BennuGameObjects.Scene.Blocks;
using BennuGameObjects.Scene;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerXNAGame;
using FarseerGames.FarseerXNAGame.Components.Sound;
using FarseerGames.FarseerXNAGame.Utilities;

namespace BennuGameObjects
{
    public class BennuSceneManagerFactory : SceneManagerFactory
    {
        private string levelName = null;

        protected void LoadLevelAttributes(XmlAttributeCollection levelAttributes, Vector2 screenOffset, out Int32 timeout, out int normalTimeout, out Boolean hasBorders, out Vector2[] cameraPoints)
        {
            XmlAttribute levelAttribute;
            levelAttribute = levelAttributes["Timeout"];
            if (levelAttribute != null)
            {
                timeout = Convert.ToInt32(levelAttribute.Value);
            }
            else
            {
                // Without a Timeout attribute the level gets -1, and NormalTimeout then inherits
                // that -1 as well.
                timeout = -1;
            }

            levelAttribute = levelAttributes["NormalTimeout"];
            if (levelAttribute != null)
            {
                normalTimeout = Convert.ToInt32(levelAttribute.Value);
            }
            else
            {
                // NormalTimeout falls back to Timeout, so a file with only Timeout uses one value
                // for every difficulty.
                normalTimeout = timeout;
            }

            levelAttribute = levelAttributes["HasBorders"];
            if (levelAttribute != null)
            {
                hasBorders = Convert.ToBoolean(levelAttribute.Value);
            }
            else
            {
                // Levels have borders unless the file sets HasBorders to false.
                hasBorders = true;
            }

            levelAttribute = levelAttributes["CameraPoints"];
            if (levelAttribute != null)
            {
                // Points are separated by ';'. SaveLevelAttributes ends every point with ';', so
                // the last split entry is empty and is skipped below; e.g. "10, 20;30, 40;" splits
                // into three entries and yields two points.
                string[] points = levelAttribute.Value.Split(';');
                List<Vector2> cameraPointsList = new List<Vector2>();
                for (int i = 0; i < points.Length; i++)
                {
                    if (points[i] != "")
                    {
                        cameraPointsList.Add(ToVector2(points[i]));
                    }
                }
                // The screen offset is appended as the final camera point, which is why saving
                // drops the last point before writing. With two stored points the array holds
                // three entries.
                cameraPointsList.Add(screenOffset);
                cameraPoints = cameraPointsList.ToArray();
            }
            else
            {
                // The result is null, not an empty array; a file saved while the manager had no
                // Camera has no CameraPoints attribute.
                cameraPoints = null;
            }
        }

        /// <summary>
        /// Splits the root's child elements into player birds and other scene objects, keeping
        /// document order within each list.
        /// </summary>
        private void GetSceneObjects(SceneManager sceneManager, XmlNodeList xmlNodeList, out List<SceneObject> sceneObjects, out List<PlayerBird> playerBirds)
        {
            // Get the types from the Bennu Assembly and the Farseer Engine Assembly, we will us it later to choose the proper Type to build from XML
            Type[] types = System.Reflection.Assembly.GetCallingAssembly().GetTypes();
            Type[] typesFarseer = Globals.PerfLog.GetType().Assembly.GetTypes();
            // The calling assembly's types are copied first, so when both assemblies contain a
            // type with the same simple name, the search below picks the calling assembly's one.
            Type[] typesFST = new Type[typesFarseer.Length + types.Length];
            types.CopyTo(typesFST, 0);
            typesFarseer.CopyTo(typesFST, types.Length);

            sceneObjects = new List<SceneObject>();
            playerBirds = new List<PlayerBird>();

            foreach (XmlNode xmlNode in xmlNodeList)
            {

                // Check for special Instantiations
                switch (xmlNode.Name)
                {
                    case "PlayerBird":
                        // PlayerBird elements bypass the reflection lookup and go to their own
                        // list, so callers can add them to the manager separately from other
                        // objects.
                        playerBirds.Add(PlayerBird.FromXmlNode(sceneManager, xmlNode));
                        break;
                    default:
                        // Get the type to build from XML
                        Type type = null;
                        foreach (Type t in typesFST)
                        {
                            // Only the simple type name is compared, not the namespace; the first
                            // match in the combined array wins.
                            if (t.Name == xmlNode.Name)
                            {
                                type = t;
                                break;
                            }
                        }
                        // Elements whose name matches no type are skipped without error.
                        if (type != null)
                        {
                            // Gets the Static Method FromXmlNode of type and invoke it with the parameters sceneManager , xmlNode
                            System.Reflection.MethodInfo fromXmlNode = type.GetMethod("FromXmlNode");
                            // FromXmlNode is looked up by name and invoked as a static method with
                            // the scene manager and the element, so every matched type must define
                            // it with that parameter order and return something castable to
                            // SceneObject.
                            sceneObjects.Add((SceneObject)fromXmlNode.Invoke(null, new Object[] { sceneManager, xmlNode }));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the scene objects of a level without creating a new scene manager. The player
        /// birds it finds are discarded, and the file is always read from the non-CoOp folder.
        /// </summary>
        public List<SceneObject> LoadSceneObjectsFromLevelFile(SceneManager sceneManager, string name)
        {
            // Load Level XML matrix
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps the loader from fetching external resources referenced by the
            // file.
            doc.XmlResolver = null;
            // The path is built straight from the name; e.g. "Level1" reads
            // Content/Data/Levels/Level1.xml.
            doc.Load("Content/Data/Levels/" + name + ".xml");
            // The root node is the "Level" node
            XmlNode nodeLevel = doc.ChildNodes[1];
            List<SceneObject> sceneObjects;
            List<PlayerBird> playerBirds;


            GetSceneObjects(sceneManager, nodeLevel.ChildNodes, out sceneObjects, out playerBirds);

            return sceneObjects;
        }

        /// <summary>
        /// Loads a full level: it picks the file, applies scene and level attributes, builds the
        /// manager, adds objects in save order, hooks up each player's score manager and
        /// initializes the manager.
        /// </summary>
        public BennuSceneManager LoadLevel(Microsoft.Xna.Framework.Game game, SoundManagerComponent soundManagerComponent, GamepadInputComponent newGamepadInputComponent, KeyboardInputComponent newKeyboardInputComponent, MouseInputComponent newMouseInputComponent, TimeSpan timeElapsed, string name, Boolean isRestart, GameEditMode gameEditMode)
        {

            // Resets PlayerBird.NextIndex before any bird is read from XML in this load.
            PlayerBird.NextIndex = 0;

            // A non-null levelName overrides the name passed in, both here and in SaveLevel.
            if (levelName != null)
            {
                name = levelName;
            }

            BennuSceneManager sceneManager;
            PhysicsSimulator physicsSimulator = null;
            List<SceneObject> sceneObjects;
            List<PlayerBird> playerBirds;
            Vector2 screenOffset = Vector2.Zero;

            Int32 timeout;
            int normalTimeout;
            Boolean hasBorders;
            Vector2[] cameraPoints;

            // Load Level XML matrix
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // CoOp mode reads from the Coop subfolder, e.g. Content/Data/Levels/Coop/Level1.xml.
            // ChildNodes[1] is taken as the root because saved files begin with the XML
            // declaration at index 0.
            doc.Load("Content/Data/Levels/" + (Data.GameData.GameplayMode == Data.GameplayMode.CoOp ? "Coop/" : "") + name + ".xml");
            // The root node is the "Level" node
            XmlNode nodeLevel = doc.ChildNodes[1];

            // Check if it's a restart and there is a new level on restart
            if (isRestart)
            {
                // On a restart, an OnRestart attribute names a different level file that replaces
                // the one just read. That path has no CoOp subfolder, and the wait popup is shown
                // before it loads.
                if (nodeLevel.Attributes["OnRestart"] != null)
                {
                    Globals.WaitPopupManager.StartPopup(new ProjectGlobals.ProcessPopup(ProjectGlobals.ProcessPopupNames.PLEASE_WAIT, "Loading Please Wait", null), true, false, true, false);
                    doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load("Content/Data/Levels/" + nodeLevel.Attributes["OnRestart"].Value + ".xml");
                    // The root node is the "Level" node
                    nodeLevel = doc.ChildNodes[1];
                }
            }

            // LoadSceneAttributes must run first because it fills screenOffset, which
            // LoadLevelAttributes appends to the camera points.
            LoadSceneAttributes(nodeLevel.Attributes, ref physicsSimulator, ref screenOffset);
            LoadLevelAttributes(nodeLevel.Attributes, screenOffset, out timeout, out normalTimeout, out hasBorders, out cameraPoints);

            // The manager starts with normalTimeout only when the first current player plays on
            // Normal difficulty, and with timeout otherwise. Both raw values are stored on the
            // manager afterwards so SaveLevel writes them back unchanged.
            sceneManager = new BennuSceneManager(game, physicsSimulator, soundManagerComponent, newGamepadInputComponent, newKeyboardInputComponent, newMouseInputComponent, timeElapsed, Data.GameData.CurrentPlayers[0].CurrentDifficulty == Data.Difficulty.Normal ? normalTimeout : timeout, hasBorders, gameEditMode, isRestart, hasBorders, cameraPoints);
            sceneManager.LevelTimeout = timeout;
            sceneManager.LevelNormalTimeout = normalTimeout;

            GetSceneObjects(sceneManager, nodeLevel.ChildNodes, out sceneObjects, out playerBirds);

            // Objects flagged SaveBeforeBirds are added before the birds and the rest after them,
            // matching the order SaveLevel writes.
            foreach (SceneObject s in sceneObjects)
            {
                if (s.SaveBeforeBirds == true)
                {
                    sceneManager.AddSceneObject(s);
                }
            }

            foreach (PlayerBird p in playerBirds)
            {
                sceneManager.AddPlayerBird(p);
            }

            foreach (SceneObject s in sceneObjects)
            {
                if (s.SaveBeforeBirds == false)
                {
                    sceneManager.AddSceneObject(s);
                }
            }

            // Bird i is tied to current player i, so there must be at least as many current
            // players as there are birds in the level.
            for (int i = 0; i < sceneManager.PlayerBirds.Count; i++)
            {
                Data.GameData.CurrentPlayers[i].ScoreManager.ChangeLevel(sceneManager, sceneManager.PlayerBirds[i]);
            }

            // The screen offset is set only when the level has at least one bird.
            if (sceneManager.PlayerBirds.Count >= 1)
            {
                sceneManager.SetScreenOffset(false, false);
            }

            sceneManager.Initialize(game);

            // Forces a full collection after loading and waits for finalizers, so garbage left by
            // the load is reclaimed before play starts.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return sceneManager;
        }

        /// <summary>
        /// Writes the level attributes that LoadLevelAttributes reads; the timeouts use their
        /// default string form.
        /// </summary>
        protected void SaveLevelAttributes(XmlDocument document, XmlNode xmlNode, BennuSceneManager sceneManager)
        {
            XmlAttribute levelAttribute;
            levelAttribute = document.CreateAttribute("Timeout");
            levelAttribute.Value = sceneManager.LevelTimeout + "";
            xmlNode.Attributes.Append(levelAttribute);
            levelAttribute = document.CreateAttribute("NormalTimeout");
            levelAttribute.Value = sceneManager.LevelNormalTimeout + "";
            xmlNode.Attributes.Append(levelAttribute);
            levelAttribute = document.CreateAttribute("HasBorders");
            levelAttribute.Value = Convert.ToString(sceneManager.HasBorders);
            xmlNode.Attributes.Append(levelAttribute);
            // Without a Camera no CameraPoints attribute is written, and loading then yields null
            // camera points.
            if (sceneManager.Camera != null)
            {
                levelAttribute = document.CreateAttribute("CameraPoints");
                StringBuilder cameraPointsString = new StringBuilder();
                // the last point is the screen offset, which loading adds again
                foreach (Vector2 point in sceneManager.Camera.Points.Take(sceneManager.Camera.Points.Length - 1))
                {
                    // Each point is written as "X, Y;" with the invariant culture, e.g. (10.5, 20)
                    // becomes "10.5, 20;", so the decimal separator does not depend on the
                    // machine's culture.
                    cameraPointsString.Append(point.X.ToString(Globals.InvariantCultureInfo) + ", " + point.Y.ToString(Globals.InvariantCultureInfo));
                    cameraPointsString.Append(";");
                }
                levelAttribute.Value = cameraPointsString.ToString();
                xmlNode.Attributes.Append(levelAttribute);
            }
        }

        /// <summary>
        /// Writes the manager's level back to XML in the layout LoadLevel expects.
        /// </summary>
        public Boolean SaveLevel(BennuSceneManager sceneManager, string name)
        {
            if (levelName != null)
            {
                name = levelName;
            }
            // Saving Level XML matrix file
            XmlDocument document = new XmlDocument();
            // Declaration
            XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", null, "yes");
            // The declaration is appended before the root, which puts the root at ChildNodes[1],
            // where the loaders look for it.
            document.AppendChild(xmldecl);

            // The root node is the "Level" node
            XmlNode nodeRoot = document.CreateNode(XmlNodeType.Element, "Level", "");

            SaveSceneAttributes(document, nodeRoot, sceneManager);
            SaveLevelAttributes(document, nodeRoot, sceneManager);
            document.AppendChild(nodeRoot);

            // Create a XML Node for each scene object and store it in the appropriate node from the XML matrix
            XmlNode node;

            // First Save all scene objects that don't have to be saved after the player birds
            foreach (SceneObject sceneObject in sceneManager.SceneObjects)
            {
                // Birds, screen borders, score displays and AlphabetBuilding objects are not
                // written in this pass; birds get their own pass below.
                if (!(sceneObject is PlayerBird) && !(sceneObject is ScreenBorder) && !(sceneObject is BennuGameObjects.GUI.Points.ScoreDisplay) && !(sceneObject is AlphabetBuilding) && sceneObject.SaveBeforeBirds == true)
                {
                    // The element is named after the runtime type, which is the name
                    // GetSceneObjects matches on reload.
                    node = document.CreateNode(XmlNodeType.Element, sceneObject.GetType().Name, "");
                    // Objects whose SetXMLNode returns false are left out of the file.
                    if (sceneObject.SetXMLNode(document, node))
                    {
                        nodeRoot.AppendChild(node);
                    }
                }
            }

            // Save the player birds
            foreach (PlayerBird p in sceneManager.PlayerBirds)
            {
                node = document.CreateNode(XmlNodeType.Element, p.GetType().Name, "");
                // A bird's SetXMLNode result is not checked, so its element is always appended.
                p.SetXMLNode(document, node);
                nodeRoot.AppendChild(node);
            }

            // Save the other scene objects
            foreach (SceneObject sceneObject in sceneManager.SceneObjects)
            {
                if (!(sceneObject is PlayerBird) && !(sceneObject is ScreenBorder) && !(sceneObject is BennuGameObjects.GUI.Points.ScoreDisplay) && !(sceneObject is AlphabetBuilding) && !(sceneObject.SaveBeforeBirds))
                {
                    node = document.CreateNode(XmlNodeType.Element, sceneObject.GetType().Name, "");
                    if (sceneObject.SetXMLNode(document, node))
                    {
                        nodeRoot.AppendChild(node);
                    }
                }
            }

            // Save the file
            document.Save("Content/Data/Levels/" + (Data.GameData.GameplayMode == Data.GameplayMode.CoOp ? "Coop/" : "") + name + ".xml");
            // Returns true once Save completes; a failing save throws instead of returning false.
            return true;
        }
    }
}
