/*
 * Holds the game's shared state in static fields: the known players, the ones currently playing,
 * map locations, single-player and co-op high score tables, and fonts. LoadFromFile fills the
 * lists once from Game.xml, preferring a copy in the storage container and falling back to the
 * content folder. SaveToFile writes them back in the same four-section order the loader reads by
 * position. Players join through AddCurrentPlayer, which sets the global screen scale for the
 * first one, and UpdateHighScores ranks a finished game's score into the table for the current
 * mode.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml;
using FarseerGames.FarseerXNAGame.Scene;
using FarseerXNAGame.Components.Input;

namespace BennuGameObjects.Data
{
    public class GameData
    {
        /// <summary>
        /// Decides which high score table UpdateHighScores uses and whether a second player name is
        /// built.
        /// </summary>
        public static GameplayMode GameplayMode = GameplayMode.SinglePlayer;
        public static ControlScheme ControlScheme = ControlScheme.Default;

        /// <summary>
        /// These lists stay null until LoadFromFile runs. UpdateHighScores, SaveToFile and
        /// AddCurrentPlayer use them without null checks.
        /// </summary>
        private static List<GamePlayer> players = null;
        public static List<GamePlayer> Players
        {
            get { return players; }
            set { players = value; }
        }
        private static List<GamePlayer> currentPlayers = null;
        public static List<GamePlayer> CurrentPlayers
        {
            get { return currentPlayers; }
            set { currentPlayers = value; }
        }
        private static List<MapLocation> mapLocations = null;
        public static List<MapLocation> MapLocations
        {
            get { return mapLocations; }
            set { mapLocations = value; }
        }
        private static List<HighScore> highScores = null;
        public static List<HighScore> Highscores
        {
            get { return highScores; }
            set { highScores = value; }
        }
        private static List<HighScore> coopHighScores = null;
        public static List<HighScore> CoopHighscores
        {
            get { return coopHighScores; }
            set { coopHighScores = value; }
        }
        /// <summary>
        /// -1 means no entry has been placed; otherwise it holds the table index UpdateHighScores
        /// last inserted at.
        /// </summary>
        private static int newHighScore = -1;
        public static int NewHighScore
        {
            get { return newHighScore; }
            set { newHighScore = value; }
        }

        private static Dictionary<string, SpriteFont> fonts = new Dictionary<string, SpriteFont>();
        public static Dictionary<string, SpriteFont> Fonts
        {
            get { return fonts; }
            set { fonts = value; }
        }

        /// <summary>
        /// Only the first current player's Points are ranked, in co-op as well. The score goes
        /// before the first entry it strictly beats and the last entry is dropped, so the table
        /// keeps its length and ties don't displace. Example: with table 500, 300, 100 and a score
        /// of 300, the loop skips 500 and 300, inserts at index 2 (giving 500, 300, 300, 100),
        /// drops the 100, and sets NewHighScore to 2. An empty table, or a score beating nothing,
        /// leaves the table unchanged.
        /// </summary>
        public static void UpdateHighScores()
        {
            List<HighScore> scores;
            string name;
            int score = currentPlayers[0].Points;

            if (GameplayMode == BennuGameObjects.Data.GameplayMode.SinglePlayer)
            {
                name = currentPlayers[0].Name;
                scores = GameData.highScores;
            }
            else
            {
                // The co-op name joins both names with a plus sign, so at least two current
                // players are needed.
                name = currentPlayers[0].Name + "+" + currentPlayers[1].Name;
                scores = GameData.coopHighScores;
            }

            for (int i = 0; i < scores.Count; i++)
            {
                if (score > scores[i].Points)
                {
                    scores.Insert(i, new HighScore(name, score));
                    scores.RemoveAt(scores.Count - 1);
                    newHighScore = i;
                    break;
                }
            }

            if(GameplayMode == GameplayMode.SinglePlayer)
                GameData.highScores = scores;
            else
                GameData.coopHighScores = scores;
        }

        /// <summary>
        /// Runs only once: after a load mapLocations is non-null and later calls return at once.
        /// All lists are created empty first, because the path overload only appends to them.
        /// </summary>
        public static void LoadFromFile()
        {
            if (mapLocations != null) return;

            players = new List<GamePlayer>();
            currentPlayers = new List<GamePlayer>();
            mapLocations = new List<MapLocation>();
            highScores = new List<HighScore>();
            coopHighScores = new List<HighScore>();

            // Open a storage container.
            if (ProjectGlobals.GlobalSettings.Instance.StorageDevice != null)
            {
                // A saved Game.xml in the container takes precedence over the one shipped with the
                // content. If opening the container throws, the content file is loaded instead and
                // the device is marked CantAccess, which makes SaveToFile skip writing while that
                // state holds.
                try
                {
                    StorageContainer container = ProjectGlobals.GlobalSettings.Instance.StorageDevice.OpenContainer("Bennu");

                    if (File.Exists(container.Path + "/Content/Data/Game.xml"))
                    {
                        LoadFromFile(container.Path + "/Content/Data/Game.xml");
                    }
                    else
                    {
                        LoadFromFile("Content/Data/Game.xml");
                    }

                    container.Dispose();
                }
                catch (Exception)
                {
                    LoadFromFile("Content/Data/Game.xml");
                    ProjectGlobals.GlobalSettings.Instance.StorageDeviceState = ProjectGlobals.StorageDeviceState.CantAccess;
                }
            }
            else
            {
                LoadFromFile("Content/Data/Game.xml");
            }
        }

        /// <summary>
        /// Reads the four sections of the root element by position: players, map locations, high
        /// scores and co-op high scores. ChildNodes[1] is the root because the file starts with the
        /// XML declaration that SaveToFile writes. Any failure is swallowed, keeping whatever
        /// entries were read before it. Current players are never read from the file.
        /// </summary>
        public static void LoadFromFile(string path)
        {
            try
            {
                FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read);

                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(stream);
                stream.Close();

                XmlNode cur;

                cur = doc.ChildNodes[1].ChildNodes[0];
                foreach (XmlNode node in cur.ChildNodes)
                {
                    players.Add(GamePlayer.FromXmlNode(node));
                }

                cur = doc.ChildNodes[1].ChildNodes[1];
                foreach (XmlNode node in cur.ChildNodes)
                {
                    mapLocations.Add(MapLocation.FromXmlNode(node));
                }

                cur = doc.ChildNodes[1].ChildNodes[2];
                foreach (XmlNode node in cur.ChildNodes)
                {
                    highScores.Add(HighScore.FromXmlNode(node));
                }

                cur = doc.ChildNodes[1].ChildNodes[3];
                foreach (XmlNode node in cur.ChildNodes)
                {
                    coopHighScores.Add(HighScore.FromXmlNode(node));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true even when nothing is written. That happens while storage is being accessed
        /// or can't be accessed, and when there is no storage device, in which case the document is
        /// built and discarded. Only an exception gives false.
        /// </summary>
        public static bool SaveToFile()
        {
            try
            {
                if (ProjectGlobals.GlobalSettings.Instance.StorageDeviceState == ProjectGlobals.StorageDeviceState.BeingAccessed ||
                    ProjectGlobals.GlobalSettings.Instance.StorageDeviceState == ProjectGlobals.StorageDeviceState.CantAccess)
                {
                    // Asynchronous signin is taking place or storage device can't be accessed
                    return true;
                }

                XmlDocument doc = new XmlDocument();
                XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", null, "yes");
                doc.AppendChild(dec);

                XmlNode nodeRoot = doc.CreateNode(XmlNodeType.Element, "Game", "");
                doc.AppendChild(nodeRoot);

                // The current screen scale is copied into the first current player before
                // serializing, so it is saved with that player's entry.
                if (currentPlayers.Count > 0)
                {
                    currentPlayers[0].ScreenScale = ProjectGlobals.GlobalSettings.Instance.Scale;
                }

                XmlNode nodeGamePlayers = doc.CreateNode(XmlNodeType.Element, "GamePlayers", "");
                nodeRoot.AppendChild(nodeGamePlayers);

                XmlNode newNode;

                foreach (GamePlayer gp in players)
                {
                    newNode = doc.CreateNode(XmlNodeType.Element, gp.GetType().Name, "");
                    gp.SetXMLNode(doc, newNode);
                    nodeGamePlayers.AppendChild(newNode);
                }

                nodeGamePlayers = doc.CreateNode(XmlNodeType.Element, "MapLocations", "");
                nodeRoot.AppendChild(nodeGamePlayers);

                foreach (MapLocation gp in mapLocations)
                {
                    newNode = doc.CreateNode(XmlNodeType.Element, gp.GetType().Name, "");
                    gp.SetXMLNode(doc, newNode);
                    nodeGamePlayers.AppendChild(newNode);
                }

                nodeGamePlayers = doc.CreateNode(XmlNodeType.Element, "HighScores", "");
                nodeRoot.AppendChild(nodeGamePlayers);

                foreach (HighScore gp in highScores)
                {
                    newNode = doc.CreateNode(XmlNodeType.Element, gp.GetType().Name, "");
                    gp.SetXMLNode(doc, newNode);
                    nodeGamePlayers.AppendChild(newNode);
                }

                nodeGamePlayers = doc.CreateNode(XmlNodeType.Element, "CoopHighScores", "");
                nodeRoot.AppendChild(nodeGamePlayers);

                foreach (HighScore gp in coopHighScores)
                {
                    newNode = doc.CreateNode(XmlNodeType.Element, gp.GetType().Name, "");
                    gp.SetXMLNode(doc, newNode);
                    nodeGamePlayers.AppendChild(newNode);
                }

                if (ProjectGlobals.GlobalSettings.Instance.StorageDevice != null)
                {
                    StorageContainer container = ProjectGlobals.GlobalSettings.Instance.StorageDevice.OpenContainer("Bennu");
                    string path = container.Path + "/Content/Data/";

                    // The Content/Data folder is created inside the container on first save, so
                    // the path the loader checks exists afterwards.
                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);

                    doc.Save(path + "Game.xml");
                    container.Dispose();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Each call overwrites the entries under the same three keys.
        /// </summary>
        public static void LoadGraphicsContent(ContentManager contentManager)
        {
            fonts["Canaith"] = contentManager.Load<SpriteFont>("Content\\Fonts\\Canaith");
            fonts["CanaithMid"] = contentManager.Load<SpriteFont>("Content\\Fonts\\CanaithMid");
            fonts["CanaithBig"] = contentManager.Load<SpriteFont>("Content\\Fonts\\CanaithBig");
        }

        /// <summary>
        /// Returns true only when a known player is added to the current players. If that gamer tag
        /// is already current, it returns false without adding. An unknown tag creates a new player
        /// with default keyboard keys, a gamepad on the given index, the default scale and Normal
        /// difficulty, adds it to both lists, and also returns false. The first current player sets
        /// the global screen scale: their saved scale, or the default for a new player.
        /// </summary>
        public static bool AddCurrentPlayer(string gamerTag, PlayerIndex playerIndex)
        {
            foreach (GamePlayer gp in players)
            {
                if (gp.Name == gamerTag)
                {
                    foreach (GamePlayer cgp in currentPlayers)
                    {
                        if (cgp.Name == gamerTag) return false;

                        // A current player already on the requested pad is moved off it. The loop
                        // assigns every other index in turn, so the last one sticks: a request for
                        // PlayerIndex.Four leaves them on Three, and any other request leaves them
                        // on Four.
                        if (cgp.GamepadData.PlayerIndex == playerIndex)
                        {
                            // Take a player's player index
                            for (int i = 0; i < 4; i++)
                            {
                                if (i == (int)playerIndex) continue;

                                cgp.GamepadData.PlayerIndex = (PlayerIndex)i;
                            }
                        }
                    }
                    currentPlayers.Add(gp);
                    if (currentPlayers.Count == 1)
                    {
                        ProjectGlobals.GlobalSettings.Instance.Scale = gp.ScreenScale;
                        ProjectGlobals.GlobalSettings.Instance.RecalculateScaleObjects();
                    }
                    return true;
                }
            }

            // Player wasn't found; add him
            GamePlayer player = new GamePlayer(
                gamerTag,
                0, 0,
                0, 0, 0, 0,
                1.0f, 1.0f,
                new KeyboardData(Keys.Left, Keys.Right, Keys.Enter, Keys.RightShift),
                new GamepadData(playerIndex), GamePlayer.ControlDevice.Gamepad,
                new SortedList<int, List<GamePlayerCompletedLevel>>(),
                new Dictionary<string, SortedList<int, List<GamePlayerCompletedLevel>>>(),
                ProjectGlobals.GlobalSettings.DEFAULT_SCREEN_SCALE, Difficulty.Normal);
            if (currentPlayers.Count == 0)
            {
                ProjectGlobals.GlobalSettings.Instance.Scale = ProjectGlobals.GlobalSettings.DEFAULT_SCREEN_SCALE;
                ProjectGlobals.GlobalSettings.Instance.RecalculateScaleObjects();
            }

            currentPlayers.Add(player);
            players.Add(player);
            return false;
        }

        /// <summary>
        /// Always returns four entries: the current players' pad indexes in order, with the
        /// remaining slots filled with PlayerIndex.Four.
        /// </summary>
        public static PlayerIndex[] GetPlayerIndexes()
        {
            PlayerIndex[] playerIndexes = new PlayerIndex[4];

            for (int i = 0; i < playerIndexes.Length; i++)
            {
                if (i < CurrentPlayers.Count)
                    playerIndexes[i] = CurrentPlayers[i].GamepadData.PlayerIndex;
                else
                    playerIndexes[i] = PlayerIndex.Four;
            }
            return playerIndexes;
        }

        /// <summary>
        /// Gives player one the pad that produced the input. With two current players who both have
        /// gamepad data, player two gets another connected controller, looked up relative to that
        /// pad, or Four when none is found. Needs at least one current player.
        /// </summary>
        public static void CheckControllers(GamepadInputComponent gamepadInputComponent, PlayerIndex inputPlayerIndex)
        {
            if (CurrentPlayers.Count == 2 &&
                CurrentPlayers[0].GamepadData != null &&
                CurrentPlayers[1].GamepadData != null)
            {
                PlayerIndex? otherIndex = gamepadInputComponent.GetOtherConnectedControllerIndex(inputPlayerIndex);
                if (otherIndex.HasValue)
                    CurrentPlayers[1].GamepadData.PlayerIndex = otherIndex.Value;
                else
                    CurrentPlayers[1].GamepadData.PlayerIndex = PlayerIndex.Four;
            }

            if (CurrentPlayers[0].GamepadData != null)
                CurrentPlayers[0].GamepadData.PlayerIndex = inputPlayerIndex;
        }
    }
}
