/*
 * Holds one player's saved profile (name, volumes, screen scale, difficulty, control bindings,
 * points and per-location lists of won levels) and sends progress reads and writes to a
 * single-player or co-op set according to GameData.GameplayMode. Co-op progress is kept per second
 * player, keyed by the name of GameData.CurrentPlayers[1]. During play, GetHighestPlayableWorld
 * works out unlocks, and AdvanceToNextLevel records a win, banks its points from the ScoreManager
 * and picks the next level through GetFirstNonCompletedLevel. SetXMLNode writes the same
 * attributes and the same four child elements, in a fixed order, that FromXmlNode reads back by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FarseerGames.FarseerXNAGame;
using BennuGameObjects.GUI.Points;
using BennuGameObjects.Menu.Options;
using BennuGameObjects.PlayerBirdObjects;

namespace BennuGameObjects.Data {
    public class GamePlayer {
        /// <summary>
        /// Fraction of a location's levels that must be won before the next location opens; for
        /// example, 6 of 8 levels gives 0.75, which is enough.
        /// </summary>
        private const float WORLD_UNLOCK_PERCENTAGE = .75f;

        #region ControlDevice enum
        public enum ControlDevice { Keyboard, Gamepad };
        #endregion

        #region Fields
        //Points Information
        private ScoreManager scoreManager;

        //Save Data
        private string name;
        private float fxVolume;
        private float musicVolume;
        private int points;
        private int coopPoints;
        /// <summary>
        /// Single-player progress: the key is the map location index and the value lists the levels
        /// won there, in the order they were won, with the points earned. Several lookups below use
        /// Count as a key bound, so they treat keys as running 0, 1, 2 without gaps.
        /// </summary>
        private SortedList<int, List<GamePlayerCompletedLevel>> completedLevels;
        /// <summary>
        /// Co-op progress, one sorted list per second player's name, in the same shape as
        /// completedLevels.
        /// </summary>
        private Dictionary<string, SortedList<int, List<GamePlayerCompletedLevel>>> coopCompletedLevels;
        private float screenScale;
        private int currentSingleMapLocation;
        private int currentSingleLevel;
        private int currentCoopMapLocation;
        private int currentCoopLevel;
        private Difficulty currentDifficulty;

        //Temp Save Data
        private int worldUnblocked;
        /// <summary>
        /// Like worldUnblocked, this is not written to XML; -1 means none, and
        /// GetHighestPlayableWorld sets these when a win opens a new location or finishes one.
        /// </summary>
        private int completedWorld;

        //Controller Data
        private KeyboardData keyboardData;
        private GamepadData gamepadData;
        private ControlDevice selectedControlDevice;

        //Player Bird
        private PlayerBird playerBird;
        #endregion

        #region Property Region
        /// <summary>
        /// Returns the progress set for the active mode. In co-op it looks up the second current
        /// player's name and stores an empty list the first time that pairing is seen, so callers
        /// can always index into or add to the result.
        /// </summary>
        public SortedList<int, List<GamePlayerCompletedLevel>> CompletedLevels {
            get {
                if (GameData.GameplayMode == GameplayMode.SinglePlayer)
                    return completedLevels;

                //Get the completed levels for co-op
                if (!coopCompletedLevels.ContainsKey(GameData.CurrentPlayers[1].Name))
                    coopCompletedLevels[GameData.CurrentPlayers[1].Name] = new SortedList<int, List<GamePlayerCompletedLevel>>();

                return coopCompletedLevels[GameData.CurrentPlayers[1].Name];
			}
        }

        public ScoreManager ScoreManager {
            get { return scoreManager; }
        }

		public PlayerBird PlayerBird {
			get { return playerBird; }
            set { playerBird = value; }
		}

		public string Name {
            get { return name; }
            set { name = value; }
        }

        public float FXVolume {
            get { return fxVolume; }
            set { fxVolume = value; }
        }

        public float MusicVolume {
			get { return musicVolume; }
            set { musicVolume = value; }
		}

        /// <summary>
        /// Which field is read or written depends on the mode at the moment of the call, so
        /// changing GameplayMode changes which saved position is seen; CurrentLevel below follows
        /// the same rule.
        /// </summary>
        public int CurrentMapLocation {
            get {
                return (GameData.GameplayMode == GameplayMode.SinglePlayer) ? currentSingleMapLocation : currentCoopMapLocation;
            }
            set {
                if (GameData.GameplayMode == GameplayMode.SinglePlayer)
                    currentSingleMapLocation = value;
                else
                    currentCoopMapLocation = value;
            }
        }

        public int CurrentLevel {
            get {
                return (GameData.GameplayMode == GameplayMode.SinglePlayer) ? currentSingleLevel : currentCoopLevel;
            }
            set {
                if (GameData.GameplayMode == GameplayMode.SinglePlayer)
                    currentSingleLevel = value;
                else
                    currentCoopLevel = value;
            }
        }

        /// <summary>
        /// Read-only; the totals grow only in AdvanceToNextLevel and are zeroed by ResetProgress.
        /// </summary>
        public int Points {
            get { return (GameData.GameplayMode == GameplayMode.SinglePlayer) ? points : coopPoints; }
        }

        public int WorldUnblocked {
            get { return worldUnblocked; }
            set { worldUnblocked = value; }
        }

        public int CompletedWorld {
            get { return completedWorld; }
            set { completedWorld = value; }
        }

        public KeyboardData KeyboardData {
            get { return keyboardData; }
        }

        public GamepadData GamepadData {
            get { return gamepadData; }
            set { gamepadData = value; }
        }

        public ControlDevice SelectedControlDevice {
            get { return selectedControlDevice; }
            set { selectedControlDevice = value;  }
        }

        public float ScreenScale {
            get { return screenScale; }
            set { screenScale = value; } 
        }

        public Difficulty CurrentDifficulty {
            get { return currentDifficulty; }
            set { currentDifficulty = value; }
        }
        #endregion

        /// <summary>
        /// Stores the passed collections as they are (no copies are made), builds a ScoreManager
        /// bound to this player, and starts with no pending unlock and no finished world.
        /// </summary>
        public GamePlayer(string newName, int newCurrentSingleMapLocation, int newCurrentSingleLevel, 
            int newCurrentCoopMapLocation, int newCurrentCoopLevel, int newPoints, int newCoopPoints,
            float newFXVolume, float newMusicVolume, KeyboardData newKeyboardData, GamepadData newGamepadData,
            ControlDevice newSelectedControlDevice, SortedList<int, List<GamePlayerCompletedLevel>> newCompletedLevels, 
            Dictionary<string, SortedList<int, List<GamePlayerCompletedLevel>>> newCoopCompletedLevels, float newScreenScale,
            Difficulty newCurrentDifficulty) {

            name = newName;
            currentSingleMapLocation = newCurrentSingleMapLocation;
            currentSingleLevel = newCurrentSingleLevel;
            currentCoopMapLocation = newCurrentCoopMapLocation;
            currentCoopLevel = newCurrentCoopLevel;
			points = newPoints;
            coopPoints = newCoopPoints;
            fxVolume = newFXVolume;
            musicVolume = newMusicVolume;
            keyboardData = newKeyboardData;
            gamepadData = newGamepadData;
            selectedControlDevice = newSelectedControlDevice;
            completedLevels = newCompletedLevels;
            coopCompletedLevels = newCoopCompletedLevels;
            screenScale = newScreenScale;
            currentDifficulty = newCurrentDifficulty;

            //Set up the score manager
            scoreManager = new ScoreManager(this);

            //We'll start with no new worlds unlocked
            worldUnblocked = -1;
            completedWorld = -1;
        }

        /// <summary>
        /// Sums the won levels across every location of the active mode's progress.
        /// </summary>
        public int GetCompletedLevelCount() {
            int levelCount = 0;
            foreach (List<GamePlayerCompletedLevel> levels in CompletedLevels.Values)
                levelCount += levels.Count;
            return levelCount;
        }

        /// <summary>
        /// True when the current level appears in the current location's list for the active mode;
        /// a location with no entry counts as not completed.
        /// </summary>
        public bool CompletedCurrentLevelBefore() {
            if (CompletedLevels.ContainsKey(CurrentMapLocation)) {
                foreach (GamePlayerCompletedLevel completedLevel in CompletedLevels[CurrentMapLocation])
                    if (completedLevel.Level == CurrentLevel)
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the index of the furthest map location the player can enter. With justWonLevel
        /// the current level is counted as won if it is not yet recorded, so this can run before
        /// AdvanceToNextLevel stores the win. It sets completedWorld when this win finishes the
        /// location, and it sets worldUnblocked and returns it at once when this win is the one
        /// that lifts the location to WORLD_UNLOCK_PERCENTAGE.
        /// </summary>
        public int GetHighestPlayableWorld(bool justWonLevel) {
            float completedCount;
            float percentageCompleted;

            //Add the number of levels completed
            bool currentLevelWonBefore = false;
            // completedCount is a float so that the percentage below is not integer division.
            if (CompletedLevels.ContainsKey(CurrentMapLocation)) {
                foreach (GamePlayerCompletedLevel completedLevel in CompletedLevels[CurrentMapLocation]) {
                    if (completedLevel.Level == CurrentLevel) {
                        currentLevelWonBefore = true;
                        break;
                    }
                }

                completedCount = CompletedLevels[CurrentMapLocation].Count;
            } else {
                completedCount = 0;
            }

            // The pending win is counted once; a replayed level adds nothing.
            if (justWonLevel && !currentLevelWonBefore)
                ++completedCount;

            //Calculate the percentage completed
            percentageCompleted = completedCount / GameData.MapLocations[CurrentMapLocation].LevelCount;


            //Check if won world
            if (percentageCompleted == 1 && !currentLevelWonBefore) {
                // Only a fresh win of the last missing level marks the location finished; for
                // example, with 7 of 8 won before, winning the eighth sets completedWorld.
                if (justWonLevel)
                    completedWorld = CurrentMapLocation;
            }

            int output = CurrentMapLocation;
            if (percentageCompleted >= WORLD_UNLOCK_PERCENTAGE &&
                CurrentMapLocation + 1 < GameData.MapLocations.Count) {

                // Detects the win that crosses the threshold. For example, with LevelCount 8 and 5
                // won before, a new win gives 6/8 = 0.75 while (6-1)/8 = 0.625 was below it, so
                // the next location is flagged as newly unlocked and returned.
                if (justWonLevel &&
                        !currentLevelWonBefore &&
                        ((completedCount - 1) / (float)GameData.MapLocations[CurrentMapLocation].LevelCount < WORLD_UNLOCK_PERCENTAGE)) {
                    worldUnblocked = CurrentMapLocation + 1;
                    return worldUnblocked;
                }

                // Otherwise the next location is open, and each later location that is itself at
                // least 75% won opens the one after it, stopping at the first that is not.
                // CompletedLevels[i] is read by key while i is bounded by Count, and i stays below
                // the last location, so output never exceeds MapLocations.Count - 1.
                ++output;
                for (int i = CurrentMapLocation + 1; i < CompletedLevels.Count && i < GameData.MapLocations.Count - 1; i++) {
                    percentageCompleted = (float)CompletedLevels[i].Count / (float)GameData.MapLocations[i].LevelCount;

                    if (percentageCompleted >= WORLD_UNLOCK_PERCENTAGE) {
                        ++output;
                    } else
                        break;
                }
            }

            return output;
        }

        /// <summary>
        /// Returns the entry added most recently to the location keyed Count - 1, or null when
        /// nothing is won. List order is the order of winning, so this is the latest win there, not
        /// necessarily the highest level number.
        /// </summary>
        public GamePlayerCompletedLevel GetHighestCompletedLevel() {
            int completedLevels = CompletedLevels.Count;
            if (completedLevels == 0)
                return null;
            return CompletedLevels[completedLevels - 1][CompletedLevels[completedLevels - 1].Count - 1];
        }

        /// <summary>
        /// Searches mapLocation for a level not yet won, starting just after levelIndex and
        /// wrapping to 0, and stops before it reaches levelIndex again. It returns -1 when every
        /// other level is won and 0 when the location has no entry yet. For example, with
        /// LevelCount 4, won {0, 2, 3} and levelIndex 2, it tests 3 (won), wraps to 0 (won), then
        /// returns 1.
        /// </summary>
        private int GetFirstNonCompletedLevel(int mapLocation, int levelIndex) {
            if (CompletedLevels.Count == 0 || !CompletedLevels.ContainsKey(mapLocation))
                return 0;
            List<GamePlayerCompletedLevel> mapLocations = CompletedLevels[mapLocation];

            // The first candidate is not checked against LevelCount, so levelIndex = LevelCount -
            // 1 returns LevelCount; AdvanceToNextLevel treats that result, like -1, as nothing
            // left in this location.
            int levelToTest = levelIndex + 1;
            while (levelToTest != levelIndex) {
                bool hasLevel = false;
                for (int i = 0; i < mapLocations.Count; i++) {
                    if (mapLocations[i].Level == levelToTest) {
                        hasLevel = true;
                        break;
                    }
                }

                if (!hasLevel)
                    return levelToTest;

                if (levelToTest < GameData.MapLocations[mapLocation].LevelCount - 1)
                    ++levelToTest;
                else {
                    // With levelIndex -1 the while condition can never end the scan, so reaching
                    // the last level ends it here after a single pass.
                    if (levelIndex == -1)
                        break;
                    levelToTest = 0;
                }
                    
            }

            return -1;
        }

        /// <summary>
        /// Records the current level as won (once) and banks its points into the active mode's
        /// total. It then moves CurrentMapLocation and CurrentLevel to the next unplayed level:
        /// first later in this location (wrapping), then in later locations, then in earlier ones.
        /// It returns false when nothing is left anywhere.
        /// </summary>
        public bool AdvanceToNextLevel(bool returnToMainMenu) {
            // Creating the list here means the current location always has one to check and add
            // to.
            if (!CompletedLevels.ContainsKey(CurrentMapLocation))
                CompletedLevels[CurrentMapLocation] = new List<GamePlayerCompletedLevel>();

            //Add the points if the player didn't win the level before
            bool levelWonBefore = false;
            foreach (GamePlayerCompletedLevel completedLevel in CompletedLevels[CurrentMapLocation])
                if (completedLevel.Level == CurrentLevel) {
                    levelWonBefore = true;
                    break;
                }

            // Points are banked only for a first win, so replays never raise the total.
            if (!levelWonBefore) {
                if (GameData.GameplayMode == GameplayMode.SinglePlayer)
                    points += scoreManager.CurrentLevelPoints;
                else
                    coopPoints += scoreManager.CurrentLevelPoints;

                //Add the current level to the game level
                List<GamePlayerCompletedLevel> mapLocation = CompletedLevels[CurrentMapLocation];
                mapLocation.Add(new GamePlayerCompletedLevel(CurrentLevel, scoreManager.CurrentLevelPoints));
                // Resets the level's points so the next level counts from zero. After that, unless
                // the player is returning to the main menu, the first current player's pending
                // unlock flag is cleared.
                scoreManager.CurrentLevelPoints = 0;

                //Reset the world unlocked
                if (!returnToMainMenu)
                    GameData.CurrentPlayers[0].WorldUnblocked = -1;
            }

            //Now actually figure out the next level to load
            List<MapLocation> mapLocations = GameData.MapLocations;
            MapLocation tempLoc = mapLocations[CurrentMapLocation];

            // The search never tests the level just won; -1 or LevelCount means nothing is left in
            // this location.
            CurrentLevel = GetFirstNonCompletedLevel(CurrentMapLocation, CurrentLevel);
            if (CurrentLevel == -1 || CurrentLevel == tempLoc.LevelCount) {
                if (CurrentMapLocation > mapLocations.Count)
                    return false;

                // Forward scan: a location with no entries yields level 0, so the first untouched
                // later location is chosen.
                CurrentMapLocation += 1;
                while (CurrentMapLocation < mapLocations.Count) {
                    CurrentLevel = GetFirstNonCompletedLevel(CurrentMapLocation, -1);
                    if (CurrentLevel >= 0)
                        return true;
                    CurrentMapLocation += 1;
                }
                // Steps back into range and scans backwards to pick up levels skipped in earlier
                // locations.
                CurrentMapLocation -= 1;

                while (CurrentMapLocation >= 0) {
                    CurrentLevel = GetFirstNonCompletedLevel(CurrentMapLocation, -1);
                    if (CurrentLevel >= 0)
                        return true;

                    CurrentMapLocation -= 1;
                }
                // Every level is won; the position is left on the last location, and CurrentLevel
                // keeps the -1 from the last search.
                CurrentMapLocation = mapLocations.Count - 1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wipes only the active mode's progress and points; in co-op this clears the records of
        /// every second player, not just the current partner. The position reset goes through the
        /// properties, so it also touches only the active mode.
        /// </summary>
        public void ResetProgress() {
            if (GameData.GameplayMode == GameplayMode.SinglePlayer) {
                completedLevels.Clear();
                points = 0;
            } else {
                coopCompletedLevels.Clear();
                coopPoints = 0;
            }

            CurrentMapLocation = 0;
            CurrentLevel = 0;
        }

        #region Xml Methods
        /// <summary>
        /// Rebuilds a progress list from a CompletedLevels element. Each child becomes a location
        /// keyed by its position (0, 1, 2...) and holds one entry per child element, read from its
        /// Level and Points attributes. A missing attribute makes .Value throw a
        /// NullReferenceException.
        /// </summary>
        private static SortedList<int, List<GamePlayerCompletedLevel>> GetCompletedLevelsFromXmlNode(XmlNode node) {
            SortedList<int, List<GamePlayerCompletedLevel>> completedLevels = new SortedList<int, List<GamePlayerCompletedLevel>>();

            string temp;
            Int32 level;
            Int64 points;

            for (int i = 0; i < node.ChildNodes.Count; i++) {
                completedLevels[i] = new List<GamePlayerCompletedLevel>();

                XmlNode mapLocation = node.ChildNodes[i];
                for (int j = 0; j < mapLocation.ChildNodes.Count; j++) {
                    XmlNode completedLevel = mapLocation.ChildNodes[j];
                    
                    temp = completedLevel.Attributes["Level"].Value;
                    level = Convert.ToInt32(temp);

                    temp = completedLevel.Attributes["Points"].Value;
                    points = Convert.ToInt64(temp);

                    completedLevels[i].Add(new GamePlayerCompletedLevel(level, points));
                }
            }

            return completedLevels;
        }

        /// <summary>
        /// Reads each child element into the dictionary under its SecondPlayer attribute; if a name
        /// repeats, the last one read is kept.
        /// </summary>
        private static Dictionary<string, SortedList<int, List<GamePlayerCompletedLevel>>> GetCompletedCoopLevelsFromXmlNode(XmlNode node) {
            Dictionary<string, SortedList<int, List<GamePlayerCompletedLevel>>> coopCompletedLevels =
                new Dictionary<string, SortedList<int, List<GamePlayerCompletedLevel>>>();

            foreach (XmlNode coopCompletedLevel in node.ChildNodes) {
                coopCompletedLevels[coopCompletedLevel.Attributes["SecondPlayer"].Value] = 
                    GetCompletedLevelsFromXmlNode(coopCompletedLevel);
            }

            return coopCompletedLevels;
        }

        /// <summary>
        /// Builds a player from a saved element and returns null if Name, Points, CoopPoints,
        /// ControlDevice, FXVolume or MusicVolume is missing. Positions default to 0, ScreenScale
        /// to the global default and CurrentDifficulty to Normal. Child elements are read by
        /// position, not by name: 0 keyboard, 1 gamepad, 2 single-player progress, 3 co-op
        /// progress.
        /// </summary>
        public static GamePlayer FromXmlNode(XmlNode node) {
            XmlAttribute name = node.Attributes["Name"];
            if (name == null)
                return null;

            string playerName = name.Value;

            name = node.Attributes["CurrentSingleMapLocation"];
            int currentSingleMapLocation = name == null ? 0 : Convert.ToInt32(name.Value);

            name = node.Attributes["CurrentSingleLevel"];
            int currentSingleLevel = name == null ? 0 : Convert.ToInt32(name.Value);

            name = node.Attributes["CurrentCoopMapLocation"];
            int currentCoopMapLocation = name == null ? 0 : Convert.ToInt32(name.Value);

            name = node.Attributes["CurrentCoopLevel"];
            int currentCoopLevel = name == null ? 0 : Convert.ToInt32(name.Value);

            name = node.Attributes["Points"];
            if (name == null)
                return null;
            int points = Convert.ToInt32(name.Value);

            name = node.Attributes["CoopPoints"];
            if (name == null)
                return null;
            int coopPoints = Convert.ToInt32(name.Value);

            name = node.Attributes["ControlDevice"];
            if (name == null)
                return null;
            // Enum names are matched case-insensitively; an unknown name makes Enum.Parse throw.
            ControlDevice selectedControlDevice = (ControlDevice)Enum.Parse(typeof(ControlDevice), name.Value, true);
            
            name = node.Attributes["FXVolume"];
            if (name == null)
                return null;
            // The invariant culture matches how SetXMLNode formats these values, so the decimal
            // separator round-trips.
            float fxVolume = Convert.ToSingle(name.Value, Globals.InvariantCultureInfo);

            name = node.Attributes["MusicVolume"];
            if (name == null)
                return null;
            float musicVolume = Convert.ToSingle(name.Value, Globals.InvariantCultureInfo);

            //This is optional
            name = node.Attributes["ScreenScale"];
            float screenScale = name == null ? ProjectGlobals.GlobalSettings.DEFAULT_SCREEN_SCALE : Convert.ToSingle(name.Value, Globals.InvariantCultureInfo);

            //Likewise optional
            name = node.Attributes["CurrentDifficulty"];
            Difficulty currentDifficulty = name == null ? Difficulty.Normal : 
                (Difficulty)Enum.Parse(typeof(Difficulty), name.Value, true);

            KeyboardData keyboardData = KeyboardData.FromXmlNode(node.ChildNodes[0]);
            GamepadData gamepadData = GamepadData.FromXmlNode(node.ChildNodes[1]);

            //Lastly get the completed levels
            GamePlayer data = new GamePlayer(playerName, currentSingleMapLocation, 
                currentSingleLevel, currentCoopMapLocation, currentCoopLevel, points, coopPoints, fxVolume, 
                musicVolume, keyboardData, gamepadData, selectedControlDevice, GetCompletedLevelsFromXmlNode(node.ChildNodes[2]),
                GetCompletedCoopLevelsFromXmlNode(node.ChildNodes[3]), screenScale, currentDifficulty);

            return data;
        }

        /// <summary>
        /// Writes one MapLocation child per location in ascending key order. The keys themselves
        /// are not written, so reading back numbers locations by position, which gives the same
        /// keys only when they run 0, 1, 2. Returns the new node so the co-op writer can tag it.
        /// </summary>
        private XmlNode SetCompletedLevelsOnXmlNode(SortedList<int, List<GamePlayerCompletedLevel>> completedLevels, XmlDocument document, XmlNode xmlNode) {
            XmlNode completedLevelsNode;
            completedLevelsNode = document.CreateNode(XmlNodeType.Element, "CompletedLevels", "");

            XmlNode mapLocation, completedLevel;
            XmlAttribute attribute;
            foreach (List<GamePlayerCompletedLevel> levels in completedLevels.Values) {
                mapLocation = document.CreateNode(XmlNodeType.Element, "MapLocation", "");
                foreach (GamePlayerCompletedLevel level in levels) {
                    completedLevel = document.CreateNode(XmlNodeType.Element, "CompletedLevel", "");

                    attribute = document.CreateAttribute("Level");
                    attribute.Value = "" + level.Level;
                    completedLevel.Attributes.Append(attribute);

                    attribute = document.CreateAttribute("Points");
                    attribute.Value = "" + level.Points;
                    completedLevel.Attributes.Append(attribute);

                    mapLocation.AppendChild(completedLevel);
                }

                completedLevelsNode.AppendChild(mapLocation);
            }

            xmlNode.AppendChild(completedLevelsNode);
            return completedLevelsNode;
        }

        /// <summary>
        /// Writes a CoopCompletedLevels element with one CompletedLevels child per second player,
        /// each tagged with the SecondPlayer attribute that GetCompletedCoopLevelsFromXmlNode uses
        /// as its key.
        /// </summary>
        private void SetCompletedCoopLevelsOnXmlNode(XmlDocument document, XmlNode xmlNode) {
            XmlNode completedLevelsNode;
            completedLevelsNode = document.CreateNode(XmlNodeType.Element, "CoopCompletedLevels", "");

            XmlNode completedLevels;
            XmlAttribute attribute;
            foreach (string secondPlayer in coopCompletedLevels.Keys) {
                completedLevels = SetCompletedLevelsOnXmlNode(coopCompletedLevels[secondPlayer], document, completedLevelsNode);

                attribute = document.CreateAttribute("SecondPlayer");
                attribute.Value = secondPlayer;
                completedLevels.Attributes.Append(attribute);
                completedLevelsNode.AppendChild(completedLevels);
            }

            xmlNode.AppendChild(completedLevelsNode);
        }

        /// <summary>
        /// Writes the saved fields as attributes on xmlNode, then appends four children in the
        /// order FromXmlNode expects: keyboard bindings, gamepad bindings, single-player progress
        /// and co-op progress. worldUnblocked and completedWorld are not saved.
        /// </summary>
        public void SetXMLNode(XmlDocument document, XmlNode xmlNode) {
            XmlAttribute attribute = document.CreateAttribute("Name");
            attribute.Value = name;
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("CurrentSingleMapLocation");
            attribute.Value = "" + currentSingleMapLocation;
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("CurrentSingleLevel");
            attribute.Value = "" + currentSingleLevel;
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("CurrentCoopMapLocation");
            attribute.Value = "" + currentCoopMapLocation;
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("CurrentCoopLevel");
            attribute.Value = "" + currentCoopLevel;
            xmlNode.Attributes.Append(attribute);

			attribute = document.CreateAttribute("Points");
			attribute.Value = "" + points;
			xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("CoopPoints");
            attribute.Value = "" + coopPoints;
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("ControlDevice");
            attribute.Value = Convert.ToString(selectedControlDevice);
            xmlNode.Attributes.Append(attribute);

            //Set the sound levels now as well
            attribute = document.CreateAttribute("FXVolume");
            attribute.Value = fxVolume.ToString(Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("MusicVolume");
            attribute.Value = musicVolume.ToString(Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);
            
            attribute = document.CreateAttribute("ScreenScale");
            attribute.Value = screenScale.ToString(Globals.InvariantCultureInfo);
            xmlNode.Attributes.Append(attribute);

            attribute = document.CreateAttribute("CurrentDifficulty");
            attribute.Value = "" + currentDifficulty;
            xmlNode.Attributes.Append(attribute);

            XmlNode gameSettings;
            // Element names come from the runtime type names; FromXmlNode ignores them and reads
            // the children by position.
            gameSettings = document.CreateNode(XmlNodeType.Element, keyboardData.GetType().Name, "");
            keyboardData.SetXMLNode(document, gameSettings);
            xmlNode.AppendChild(gameSettings);

            gameSettings = document.CreateNode(XmlNodeType.Element, gamepadData.GetType().Name, "");
            gamepadData.SetXMLNode(document, gameSettings);
            xmlNode.AppendChild(gameSettings);

            SetCompletedLevelsOnXmlNode(completedLevels, document, xmlNode);
            SetCompletedCoopLevelsOnXmlNode(document, xmlNode);
        }
        #endregion
    }
}
