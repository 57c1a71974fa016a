// Plain stand-in for the unavailable engine: the action game. The game loop reads Content/*.xml, runs 100 ms frames from
// standard input, and plays levels of game modes on flat ground; online messages stay inside the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Engine.Audio;
using Engine.Gui;
using Engine.Graphics;
using Engine.Input;
using Engine.Logic;
using Engine.Online;

namespace Engine.Games.Action
{
    #region API

    // Forwarders to the subsystems' managers.
    public static class API
    {
        public static class SoundPlayer
        {
            public static void PlaySound(string sampleName)
            {
                Engine.Audio.API.SoundPlayer.PlaySound(sampleName);
            }

            public static void PlaySound(string sampleName, float pan)
            {
                Engine.Audio.API.SoundPlayer.PlaySound(sampleName);
            }
        }

        public static class SessionManager
        {
            public static ISession Session { get { return Engine.Online.API.SessionManager.Session; } }
        }

        public static class LayerManager
        {
            public static CLayer GetLayer(string name) { return Engine.Gui.API.LayerManager.GetLayer(name); }
            public static void OpenLayer(string name, object param) { Engine.Gui.API.LayerManager.OpenLayer(name, param); }
            public static void OpenLayer(CLayer layer, object param) { Engine.Gui.API.LayerManager.OpenLayer(layer, param); }
            public static void CloseLayer(string name) { Engine.Gui.API.LayerManager.CloseLayer(name); }
            public static void CloseLayer(CLayer layer) { Engine.Gui.API.LayerManager.CloseLayer(layer, false); }
        }

        public static class ControllerManager
        {
            public static T GetProfileData<T>(EControllerId controllerId) where T : CCommonProfileData
            {
                return Engine.Input.API.ControllerManager.GetProfileData<T>(controllerId);
            }
        }
    }

    #endregion

    #region CActionGame

    // The game loop: one frame of 100 ms a line of standard input (a leading number N: N frames).
    public class CActionGame : IDisposable
    {
        #region Constructors

        public CActionGame(string gameParamsName, string actionGameParamsName)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Content");
            XElement game = XDocument.Load(Path.Combine(folder, gameParamsName + ".xml")).Root;
            Data = XDocument.Load(Path.Combine(folder, actionGameParamsName + ".xml")).Root;

            Engine.Physics.API.Simulator.Reset();
            Engine.Logic.API.World.Clear();
            Engine.Games.API.ScoreBoardManager.Reset();

            CCommonProfileData profile = CReflectionHelper.Create<CCommonProfileData>(Attribute(Data, "ProfileClass"), GamerTag);
            profile.Load();
            Engine.Input.API.ControllerManager.SetController(new CController(profile));
            VoicePlayer = CReflectionHelper.Create<IVoicePlayer>(Attribute(Data, "VoicePlayerClass"));
            IInvitationHandler invitationHandler = CReflectionHelper.Create<IInvitationHandler>(Attribute(Data, "InvitationHandlerClass"));
            Engine.Online.API.SessionManager.Reset(GamerTag, invitationHandler);

            mFirstLayer = Attribute(game, "FirstLayer");
            List<CLayer> layers = new List<CLayer>();
            foreach (XElement element in game.Elements("Layer"))
            {
                CLayerParams param = new CLayerParams(element);
                layers.Add(CReflectionHelper.Create<CLayer>(param.ClassName, param));
            }
            Engine.Gui.API.LayerManager.Reset(layers);
        }

        #endregion

        #region Properties

        internal const string GamerTag = "Player1";
        internal static readonly TTime FrameTime = TTime.FromMilliseconds(100);
        internal static XElement Data { get; private set; }
        internal static IVoicePlayer VoicePlayer { get; private set; }

        // Test only: called at the start of every frame with its number, from 1.
        public static event System.Action<int> FrameStarted;

        #endregion

        #region Methods

        internal static string Attribute(XElement element, string name)
        {
            return element.Attribute(name).Value;
        }

        // Opens the first layer and runs frames until the input ends or no layer is open.
        public void Run()
        {
            Engine.Gui.API.LayerManager.OpenLayer(mFirstLayer, null);
            Engine.Gui.API.LayerManager.ProcessClosing();
            Engine.Gui.API.LayerManager.Render();

            CInputFrame input = new CInputFrame();
            int frame = 0;
            string line;
            while (Engine.Gui.API.LayerManager.OpenLayers.Count > 0 && (line = Console.In.ReadLine()) != null)
            {
                int frames = input.Parse(line);
                for (int i = 0; i < frames && Engine.Gui.API.LayerManager.OpenLayers.Count > 0; i++)
                {
                    if (i > 0)
                    {
                        input.Repeat();
                    }
                    if (FrameStarted != null)
                    {
                        FrameStarted(++frame);
                    }
                    RunFrame(input);
                }
            }
        }

        private static void RunFrame(CInputFrame input)
        {
            CLayer inputLayer = Engine.Gui.API.LayerManager.InputLayer;
            if (inputLayer != null)
            {
                inputLayer.HandleInput(input);
                Engine.Gui.API.LayerManager.ProcessClosing();
            }
            foreach (CLayer layer in Engine.Gui.API.LayerManager.OpenLayers)
            {
                if (layer.IsOpen)
                {
                    layer.Update(FrameTime);
                    Engine.Gui.API.LayerManager.ProcessClosing();
                }
            }
            Engine.Gui.API.LayerManager.Render();
        }

        public void Dispose()
        {
        }

        #endregion

        #region Member Variables

        private string mFirstLayer;

        #endregion
    }

    #endregion

    #region CData

    // Reading values from the data files.
    internal static class CData
    {
        public static float Float(XElement element, string name, float defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? float.Parse(attribute.Value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static int Int(XElement element, string name, int defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? int.Parse(attribute.Value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string String(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? attribute.Value : null;
        }

        public static TVector3 Vector(string text)
        {
            string[] parts = text.Split(',');
            return new TVector3(float.Parse(parts[0], CultureInfo.InvariantCulture),
                float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
        }

        public static TVector3 Vector(XElement element, string name, TVector3 defaultValue)
        {
            string text = String(element, name);
            return text != null ? Vector(text) : defaultValue;
        }

        public static XElement Named(string elementName, string name)
        {
            return CActionGame.Data.Elements(elementName).First(e => String(e, "Name") == name);
        }
    }

    #endregion

    #region IGameMode

    public interface IGameMode
    {
        CLevelParams CurrentLevelParams { get; }
        TTime LevelTimeLimit { get; set; }
        int LevelScoreLimit { get; set; }
        void SelectLevel(int levelIndex);
        void StartLevel();
        void PauseLevel(bool pause);
        void QuitLevel(bool closingAllLayers);
        void ApplyProfileSettings();
        void OnCancelLevelSetup();
    }

    #endregion

    #region CGameMode

    // A game mode layer: its levels are those of the data's GameMode whose Id its GameMode attribute names.
    public class CGameMode : CLayer, IGameMode
    {
        #region Constructors

        public CGameMode(CLayerParams param)
            : base(param)
        {
            CaptureInput = param.GetInt("CaptureInput", 1) != 0;
            mGameModeId = param.GetInt("GameMode", 1);
            XElement gameMode = CActionGame.Data.Elements("GameMode").FirstOrDefault(g => CData.Int(g, "Id", 0) == mGameModeId);
            int index = 0;
            foreach (XElement level in gameMode != null ? gameMode.Elements("Level") : Enumerable.Empty<XElement>())
            {
                mLevels.Add(new CLevelParams(level, mGameModeId, index++));
            }
            mEpilogue = new CPropertyParser(param.CustomData).GetStringProperty("Epilogue");
            SelectLevel(0);
        }

        #endregion

        #region Properties

        public CLevelParams CurrentLevelParams { get { return mLevelIndex < mLevels.Count ? mLevels[mLevelIndex] : null; } }
        public TTime LevelTimeLimit { get { return mTimeLimit; } set { mTimeLimit = value; mLimitsSet = true; } }
        public int LevelScoreLimit { get { return mScoreLimit; } set { mScoreLimit = value; mLimitsSet = true; } }

        protected bool CaptureInput { get; private set; }
        protected bool IsOnlineMode { get; set; }
        protected bool IsOnlineHost { get; set; }
        protected string ParentMenuName { get; set; }
        protected bool LevelActive { get { return mLevel != null; } }
        protected bool LevelFinished { get { return mLevel != null && mLevel.Finished; } }
        protected bool LevelObjectiveAchieved { get { return mLevel != null && mLevel.Finished && mLevel.Success; } }
        protected int CurrentLevelIndex { get { return mLevelIndex; } }
        protected int LevelCount { get { return mLevels.Count; } }
        protected virtual IFreeCamera FreeCamera { get { return null; } }

        internal override bool CapturesInput { get { return CaptureInput; } }
        internal bool OnlineMode { get { return IsOnlineMode; } }

        #endregion

        #region Methods

        // Selects a level; it takes its data's time and score limits until a menu sets others.
        public void SelectLevel(int levelIndex)
        {
            mLevelIndex = Math.Clamp(levelIndex, 0, Math.Max(0, mLevels.Count - 1));
            CLevelParams level = CurrentLevelParams;
            if (level != null && !mLimitsSet)
            {
                mTimeLimit = TTime.FromMilliseconds(level.DefaultTimeLimit);
                mScoreLimit = level.DefaultScoreLimit;
            }
        }

        // Opens the loading screen; the level loads in a later frame.
        public void StartLevel()
        {
            if (mLevel != null)
            {
                QuitLevel(false);
            }
            mLoadingFrames = 2;
            mCompletedLastLevel = false;
            Engine.Gui.API.LayerManager.OpenLayer("LoadingScreen", CurrentLevelParams);
            if (IsOnlineMode)
            {
                Engine.Gui.API.LayerManager.OpenLayer(CurrentLevelParams.NotificationLayerName, null);
            }
        }

        public void PauseLevel(bool pause)
        {
            mPaused = pause;
            if (mLevel != null)
            {
                mLevel.Pause(pause);
            }
        }

        public virtual void QuitLevel(bool closingAllLayers)
        {
            mLoadingFrames = 0;
            if (mLevel != null)
            {
                mCompletedLastLevel = mLevel.Finished && mLevel.Success && mLevelIndex == mLevels.Count - 1;
                mLevel.Release();
                mLevel = null;
                mResultsOpened = false;
                Engine.Gui.API.LayerManager.CloseLayer(CLevel.DisplayLayerName);
                Engine.Gui.API.LayerManager.CloseLayer(CurrentLevelParams.ResultsDialogName);
            }
            mPaused = false;
        }

        public void ApplyProfileSettings()
        {
            if (mLevel != null)
            {
                mLevel.ApplyProfileSettings();
            }
        }

        public void OnCancelLevelSetup()
        {
            CloseThisLayer();
        }

        protected void AddInputActionGroup(CActionGroup group)
        {
            mInputGroups.Add(group);
        }

        protected CCharacter GetLocalCharacter(EControllerId controllerId)
        {
            return mLevel != null ? mLevel.LocalCharacter((int)controllerId) : null;
        }

        protected void MoveToNextLevel()
        {
            SelectLevel(mLevelIndex + 1);
        }

        protected void RemoveCharacter(string playerName)
        {
            if (mLevel != null)
            {
                mLevel.RemoveCharacter(playerName);
            }
        }

        protected void OnPause(TAction action, EControllerId controllerId)
        {
            if (mLevel != null && mLevel.IsPlaying)
            {
                Engine.Gui.API.LayerManager.OpenLayer("PauseMenu", this);
            }
        }

        internal override void HandleInput(CInputFrame input)
        {
            if (mLevel != null && !mPaused)
            {
                foreach (CActionGroup group in mInputGroups)
                {
                    group.Dispatch(input);
                }
            }
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            if (mLoadingFrames > 0 && --mLoadingFrames == 0)
            {
                Engine.Gui.API.LayerManager.CloseLayer("LoadingScreen");
                mLevel = CLevel.Load(CurrentLevelParams, this);
            }
            else if (mLevel != null && !mPaused)
            {
                mLevel.Tick(elapsed);
                if (mLevel != null && mLevel.InResults)
                {
                    bool open = Engine.Gui.API.LayerManager.LayerIsOpen(CurrentLevelParams.ResultsDialogName);
                    if (mResultsOpened && !open)
                    {
                        QuitLevel(false);
                    }
                    mResultsOpened = open;
                }
            }
        }

        protected override void OnClose(bool closingAllLayers)
        {
            if (mLevel != null || mLoadingFrames > 0)
            {
                QuitLevel(closingAllLayers);
            }
            base.OnClose(closingAllLayers);
            if (!closingAllLayers)
            {
                if (mCompletedLastLevel && mEpilogue != null)
                {
                    Engine.Gui.API.LayerManager.OpenLayer(mEpilogue, null);
                }
                if (!Engine.Gui.API.LayerManager.LayerIsOpen(ParentMenuName))
                {
                    Engine.Gui.API.LayerManager.OpenLayer(ParentMenuName, null);
                }
            }
            mCompletedLastLevel = false;
        }

        #endregion

        #region Member Variables

        private int mGameModeId;
        private List<CLevelParams> mLevels = new List<CLevelParams>();
        private int mLevelIndex;
        private TTime mTimeLimit;
        private int mScoreLimit;
        private bool mLimitsSet;
        private List<CActionGroup> mInputGroups = new List<CActionGroup>();
        private CLevel mLevel;
        private int mLoadingFrames;
        private bool mPaused;
        private bool mResultsOpened;
        private bool mCompletedLastLevel;
        private string mEpilogue;

        #endregion
    }

    #endregion

    #region CLevelParams

    public class CLevelParams
    {
        internal CLevelParams(XElement element, int gameModeId, int index)
        {
            Element = element;
            GameModeId = gameModeId;
            Index = index;
            Difficulty = CData.Int(element, "Difficulty", 1);
        }

        public string LevelDescription { get { return CData.String(Element, "Description"); } }
        public string LocalCharacterSpawnPoints { get { return CData.String(Element, "LocalCharacterSpawnPoints"); } }
        public string NotificationLayerName { get { return CData.String(Element, "NotificationLayer"); } }
        public int Difficulty { get; set; }

        public CPropertyParser GetCustomProperties()
        {
            return new CPropertyParser(CData.String(Element, "CustomProperties"));
        }

        internal XElement Element { get; private set; }
        internal int GameModeId { get; private set; }
        internal int Index { get; private set; }
        internal int DefaultTimeLimit { get { return CData.Int(Element, "TimeLimit", 0); } }
        internal int DefaultScoreLimit { get { return CData.Int(Element, "ScoreLimit", 0); } }
        internal bool PublishScores { get { return CData.String(Element, "PublishScores") == "true"; } }
        internal string ResultsDialogName { get { return CData.String(Element, "ResultsDialog") ?? "LevelResultsDialog"; } }
    }

    #endregion

    #region CArena

    // The level's scenery: only its named bones (spawn points) from the data.
    public class CArena
    {
        public bool GetSceneryModelBoneTransform(string boneName, ref TMatrix transform)
        {
            XElement bone = mElement.Elements("Bone").FirstOrDefault(b => CData.String(b, "Name") == boneName);
            if (bone == null)
            {
                return false;
            }
            transform = TMatrix.CreateWorld(CData.Vector(bone, "Position", TVector3.Zero), CData.Vector(bone, "Forward", new TVector3(0f, 0f, 1f)));
            return true;
        }

        internal XElement mElement;
    }

    #endregion

    #region CLevelResults

    public class CLevelResults
    {
        public struct TEntry
        {
            public string mPlayerName;
            public int mScore;
            public TTime mTime;
            public int mTeam;

            public TEntry(string playerName)
            {
                mPlayerName = playerName;
                mScore = 0;
                mTime = new TTime();
                mTeam = 0;
            }

            public bool Valid { get { return mPlayerName != null; } }
        }

        internal CLevelResults(int gameModeId, string description, bool objectiveAchieved)
        {
            GameModeId = gameModeId;
            LevelDescription = description;
            ObjectiveAchieved = objectiveAchieved;
        }

        public int GameModeId { get; private set; }
        public string LevelDescription { get; private set; }
        public bool ObjectiveAchieved { get; private set; }
        public int NumEntries { get { return mEntries.Count; } }

        public void SortByScore()
        {
            mEntries = mEntries.OrderByDescending(e => e.mScore).ToList();
        }

        public TEntry GetEntry(int index)
        {
            return index >= 0 && index < mEntries.Count ? mEntries[index] : new TEntry();
        }

        // The index-th entry of a team.
        public TEntry GetEntry(int team, int index)
        {
            List<TEntry> entries = mEntries.FindAll(e => e.mTeam == team);
            return index >= 0 && index < entries.Count ? entries[index] : new TEntry();
        }

        public int ComputeTeamScore(int team)
        {
            return mEntries.Where(e => e.mTeam == team).Sum(e => e.mScore);
        }

        internal void Add(TEntry entry)
        {
            if (entry.Valid)
            {
                mEntries.Add(entry);
            }
        }

        private List<TEntry> mEntries = new List<TEntry>();
    }

    #endregion

    #region EPredefinedMessage and messages

    public enum EPredefinedMessage
    {
        StartMatch = 300,
        LevelSetup,
        CharacterSetup,
        TriggerActivated,
        PlayerDamage,
        PlayerDead,
        Clock
    }

    // Codes the engine gives the messages the game does not name.
    internal static class CMessageCodes
    {
        public const int PlayerPosition = 308;
        public const int PlayerSpawn = 309;
        public const int PlayerJoined = 310;
        public const int MatchOver = 311;
    }

    public class CPlayerDamageMessage : CMessage
    {
        public CPlayerDamageMessage() { Code = (int)EPredefinedMessage.PlayerDamage; }
        public int DamagePoints { get; set; }
        public byte ShooterId { get; set; }
        public TVector3 ContactPoint { get; set; }
    }

    public class CPlayerDeadMessage : CMessage
    {
        public CPlayerDeadMessage(byte killerId, byte victimId) { Code = (int)EPredefinedMessage.PlayerDead; KillerId = killerId; VictimId = victimId; }
        public byte KillerId { get; private set; }
        public byte VictimId { get; private set; }
    }

    public class CPlayerJoinedMessage : CMessage
    {
        public CPlayerJoinedMessage() { Code = CMessageCodes.PlayerJoined; }
    }

    public class CPlayerPositionMessage : CMessage
    {
        public CPlayerPositionMessage(int code, TVector3 position, TVector3 forward, int mainAnimationId)
        {
            Code = code;
            Position = position;
            Forward = forward;
            MainAnimationId = mainAnimationId;
        }

        public int MainAnimationId { get; private set; }
        internal TVector3 Position { get; private set; }
        internal TVector3 Forward { get; private set; }
    }

    public class CTriggerMessage : CMessage
    {
        public CTriggerMessage(int uniqueId) { Code = (int)EPredefinedMessage.TriggerActivated; UniqueId = uniqueId; }
        public int UniqueId { get; private set; }
    }

    public class CClockMessage : CMessage
    {
        public CClockMessage(TTime clock) { Code = (int)EPredefinedMessage.Clock; Clock = clock; }
        public TTime Clock { get; private set; }
    }

    public class CLevelSetupMessage : CMessage
    {
        public CLevelSetupMessage() { Code = (int)EPredefinedMessage.LevelSetup; }
        public int MatchType { get; set; }
        public int TimeLimit { get; set; }
        public int ScoreLimit { get; set; }
    }

    public class CCharacterSetupMessage : CMessage
    {
        public CCharacterSetupMessage() { Code = (int)EPredefinedMessage.CharacterSetup; }
        public byte PlayerId { get; set; }
        public byte[] AvatarDescription { get; set; }
        public int CharacterTemplateIndex { get; set; }
        public int Team { get; set; }
    }

    #endregion

    #region CCharacterSetupMenu and CCharacterDisplayLayer

    public class CCharacterSetupMenu : CMenu
    {
        public CCharacterSetupMenu(CLayerParams param)
            : base(param)
        {
        }
    }

    // The heads-up display of a local character.
    public class CCharacterDisplayLayer : CLayer
    {
        public CCharacterDisplayLayer(CLayerParams param)
            : base(param)
        {
        }

        // Writes "first/second" (two and three digits) over the label's text.
        protected void UpdateDoubleCounterDisplay(CLabel label, int first, int second)
        {
            if (label != null)
            {
                label.Text.Clear();
                label.Text.Append(Math.Max(0, first).ToString("D2")).Append('/').Append(Math.Max(0, second).ToString("D3"));
            }
        }
    }

    #endregion
}
