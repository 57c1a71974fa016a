// Plain stand-in for the unavailable engine: levels and their character managers. A level is flat ground with the
// bones, bots and items its data names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Engine.Logic;
using Engine.Online;

namespace Engine.Games.Action
{
    #region CLevel

    public class CLevel : CArena
    {
        #region Nested Types

        private enum EState
        {
            Playing = 1,
            Finishing,
            Results
        }

        #endregion

        #region Constructors

        public CLevel(CLevelParams param)
        {
            LevelParams = param;
            mElement = param.Element;
            StateMachine = new CStateMachine();
            StateMachine.AddState(new TState((int)EState.Playing, OnEnterPlayingState, OnLoopPlayingState, null));
            StateMachine.AddState(new TState((int)EState.Finishing, OnEnterFinishingState, OnLoopFinishingState, null));
            StateMachine.AddState(new TState((int)EState.Results, OnEnterResultsState, null, null));
        }

        #endregion

        #region Properties

        internal const string DisplayLayerName = "PlayerDisplay";

        protected CLevelParams LevelParams { get; private set; }
        protected CStateMachine StateMachine { get; private set; }
        protected bool IsOnline { get { return mGameMode.OnlineMode; } }
        protected int ScoreLimit { get { return mScoreLimit; } }
        protected int CharactersCount { get { return mCharacters.Count; } }
        protected int TriggersCount { get { return mTriggers.Count; } }
        protected virtual bool ObjectiveAchieved { get { return mCharacters.Exists(c => c.ObjectiveAchievedInternal); } }

        internal bool IsPlaying { get { return StateMachine.CurrentStateId == (int)EState.Playing; } }
        internal bool Finished { get { return StateMachine.CurrentStateId >= (int)EState.Finishing; } }
        internal bool InResults { get { return StateMachine.CurrentStateId == (int)EState.Results; } }
        internal bool Success { get; private set; }
        internal CArray<TSharedCharacterData> SharedData { get { return mSharedData; } }
        internal CLevelParams ParamsInternal { get { return LevelParams; } }

        #endregion

        #region Methods [protected]

        protected CCharacter GetCharacter(int index)
        {
            return index >= 0 && index < mCharacters.Count ? mCharacters[index] : null;
        }

        protected CCharacter GetLocalCharacter(int localIndex)
        {
            return LocalCharacter(localIndex);
        }

        protected CCharacter GetRemoteCharacter(byte onlineId)
        {
            return mCharacters.Find(c => c.IsRemote && c.OnlineIdInternal == onlineId);
        }

        protected CTrigger GetTrigger(int index)
        {
            return index >= 0 && index < mTriggers.Count ? mTriggers[index] : null;
        }

        protected CTrigger FindTrigger(int uniqueId)
        {
            return mTriggers.Find(t => t.UniqueId == uniqueId);
        }

        protected void DisableTriggers(int triggerId)
        {
            foreach (CTrigger trigger in mTriggers)
            {
                if (trigger.Id == triggerId)
                {
                    trigger.Disable();
                }
            }
        }

        // Tells the other players that the match is over.
        protected void SendMatchOverMessage()
        {
            ISession session = Engine.Online.API.SessionManager.Session;
            if (session != null)
            {
                session.SendMessageToAllPlayers(0, new CMessage(CMessageCodes.MatchOver, true, true, false));
            }
        }

        protected virtual void Restart()
        {
        }

        // A frame: the session's messages, the characters, the level's state, the shared data and the triggers.
        protected virtual void Update(TTime elapsed)
        {
            ReceiveMessages();
            foreach (CCharacter character in mCharacters.ToArray())
            {
                character.Update(elapsed);
            }
            StateMachine.Update(elapsed);
            RefreshSharedData();
            if (IsPlaying)
            {
                CheckTriggers();
            }
        }

        protected virtual void OnFinalLoadingStep()
        {
        }

        protected virtual void OnEnterPlayingState()
        {
            foreach (CCharacter character in mCharacters)
            {
                character.BeginPlaying();
            }
            PlayVoice(0, false);
        }

        // Finishes the level at its time limit (zero: none), when its objective is achieved or when the host's match is
        // over.
        protected virtual int OnLoopPlayingState(TTime elapsed)
        {
            bool timeUp = mTimeLimit > TTime.Zero && StateMachine.CurrentStateLoopTime >= mTimeLimit;
            if (ObjectiveAchieved)
            {
                Success = true;
                return (int)EState.Finishing;
            }
            return timeUp || mMatchOver ? (int)EState.Finishing : (int)EState.Playing;
        }

        protected virtual void OnEnterFinishingState()
        {
            foreach (CCharacter character in mCharacters)
            {
                character.EndPlaying();
            }
            PlayVoice(1, true);
        }

        private int OnLoopFinishingState(TTime elapsed)
        {
            return (int)EState.Results;
        }

        // Gathers the results, stores and submits the scores, saves the profile, then shows the results dialog.
        protected virtual void OnEnterResultsState()
        {
            CLevelResults results = new CLevelResults(LevelParams.GameModeId, LevelParams.LevelDescription, Success);
            foreach (CCharacter character in mCharacters)
            {
                results.Add(character.GetLevelResultsInternal(Success));
                if (!character.IsRemote)
                {
                    character.StoreResults(LevelParams.Index, Success);
                }
            }
            Engine.Input.API.ControllerManager.GetProfileData<CCommonProfileData>(0).Save();
            Engine.Gui.API.LayerManager.OpenLayer(LevelParams.ResultsDialogName, results);
        }

        protected virtual void OnMessageReceived(CMessage msg, ISession session)
        {
        }

        #endregion

        #region Methods [internal]

        internal CCharacter LocalCharacter(int localIndex)
        {
            return mCharacters.Find(c => c.CharacterParamsInternal.LocalIndex == localIndex && c.IsLocal);
        }

        // Loads a level of a game mode: its class, characters, triggers and display; then it plays.
        internal static CLevel Load(CLevelParams param, CGameMode gameMode)
        {
            CLevel level = CReflectionHelper.Create<CLevel>(CActionGame.Attribute(param.Element, "Class"), param);
            level.mGameMode = gameMode;
            level.mScoreLimit = gameMode.LevelScoreLimit;
            level.mTimeLimit = gameMode.LevelTimeLimit;
            CCharacterManager manager = CReflectionHelper.Create<CCharacterManager>(CActionGame.Attribute(param.Element, "CharacterManager"), param);
            foreach (XElement item in param.Element.Elements("Item"))
            {
                level.AddTrigger(CData.String(item, "Template"), CData.Vector(item, "Position", TVector3.Zero));
            }
            level.mManager = manager;
            level.mCharacters.AddRange(manager.CreateCharacters(level, gameMode.OnlineMode));
            level.OnFinalLoadingStep();
            Engine.Gui.API.LayerManager.OpenLayer(DisplayLayerName, null);
            level.Restart();
            foreach (CCharacter character in level.mCharacters)
            {
                character.Load();
            }
            level.RefreshSharedData();
            level.StateMachine.Begin((int)EState.Playing);
            return level;
        }

        internal void Tick(TTime elapsed)
        {
            Update(elapsed);
        }

        internal void Pause(bool pause)
        {
            foreach (CCharacter character in mCharacters)
            {
                character.Pause(pause);
            }
        }

        internal void ApplyProfileSettings()
        {
            foreach (CCharacter character in mCharacters)
            {
                if (character.IsLocal)
                {
                    character.ApplyProfileSettingsInternal();
                }
            }
        }

        internal void RemoveCharacter(string playerName)
        {
            CCharacter character = mCharacters.Find(c => c.NameInternal == playerName);
            if (character != null)
            {
                mCharacters.Remove(character);
                character.Release();
                RefreshSharedData();
            }
        }

        internal void Release()
        {
            foreach (CCharacter character in mCharacters)
            {
                character.Release();
            }
            mCharacters.Clear();
            mTriggers.Clear();
        }

        internal CTrigger AddTrigger(string templateName, TVector3 position)
        {
            CTrigger trigger = new CTrigger(CData.Named("Item", templateName), position, mTriggers.Count + 1);
            mTriggers.Add(trigger);
            return trigger;
        }

        internal void PlayVoice(int index, bool finished)
        {
            string[] voices = CStringHelper.SplitCommaSeparated(CData.String(LevelParams.Element, "Voices") ?? "", true);
            if (index < voices.Length)
            {
                if (finished) CActionGame.VoicePlayer.Play(voices[index], 0f);
                else CActionGame.VoicePlayer.Play(voices[index]);
            }
        }

        private void RefreshSharedData()
        {
            mSharedData.Clear();
            foreach (CCharacter character in mCharacters)
            {
                mSharedData.Add(character.SharedData);
            }
        }

        // Characters that stand on an enabled trigger get it.
        private void CheckTriggers()
        {
            foreach (CCharacter character in mCharacters.ToArray())
            {
                foreach (CTrigger trigger in mTriggers.ToArray())
                {
                    if (trigger.Enabled && !character.IsRemote && character.Touches(trigger))
                    {
                        character.OnTriggerInternal(trigger);
                    }
                }
            }
        }

        // Messages that reach the local player while the level plays.
        private void ReceiveMessages()
        {
            ISession session = Engine.Online.API.SessionManager.Session;
            IPlayer local = session != null && IsOnline ? session.FirstLocalPlayer : null;
            while (local != null && local.MessagesAvailable)
            {
                CMessage msg = local.RetrieveMessage();
                CCharacter sender = GetRemoteCharacter(msg.SenderId);
                mMatchOver |= msg.Code == CMessageCodes.MatchOver;
                if (sender == null && msg.Code == CMessageCodes.PlayerJoined)
                {
                    sender = AddRemoteCharacter(session.GetPlayerById(msg.SenderId));
                }
                if (sender != null)
                {
                    sender.QueueMessage(msg);
                }
                OnMessageReceived(msg, session);
            }
        }

        // A player who joined the match in progress gets his remote character.
        private CCharacter AddRemoteCharacter(IPlayer player)
        {
            CCharacter character = mManager.CreateRemoteCharacter(this, player, mCharacters.Count);
            mCharacters.Add(character);
            character.Load();
            character.BeginPlaying();
            RefreshSharedData();
            return character;
        }

        #endregion

        #region Member Variables

        private CGameMode mGameMode;
        private CCharacterManager mManager;
        private bool mMatchOver;
        private int mScoreLimit;
        private TTime mTimeLimit;
        private List<CCharacter> mCharacters = new List<CCharacter>();
        private List<CTrigger> mTriggers = new List<CTrigger>();
        private CArray<TSharedCharacterData> mSharedData = new CArray<TSharedCharacterData>();

        #endregion
    }

    #endregion

    #region CCharacterManager

    // Creates a level's characters: the local one from the profile's template, a remote one for each remote player of
    // the session, and the bots of the data.
    public class CCharacterManager
    {
        public CCharacterManager(CLevelParams param)
        {
            mParams = param;
        }

        protected virtual int GetLocalCharacterTemplateIndex()
        {
            return 0;
        }

        protected virtual int GetRemoteCharacterTemplateIndex(IPlayer remotePlayer)
        {
            return 0;
        }

        protected virtual TMatrix GetStartingPosition(CCharacterParams characterParams, int index, int numCharacters, CArena arena)
        {
            return TMatrix.Identity;
        }

        internal List<CCharacter> CreateCharacters(CLevel level, bool online)
        {
            ISession session = Engine.Online.API.SessionManager.Session;
            List<IPlayer> players = new List<IPlayer>();
            for (int i = 0; online && session != null && i < session.AllPlayersCount; i++)
            {
                players.Add(session.GetPlayerByIndex(i));
            }
            if (players.Count == 0)
            {
                players.Add(null);
            }
            List<XElement> bots = mParams.Element.Elements("Bot").ToList();

            List<CCharacterParams> all = players.ConvertAll(player => PlayerParams(level, player));
            for (int i = 0; i < all.Count; i++)
            {
                SetStart(all[i], i, all.Count, level);
            }
            foreach (XElement bot in bots)
            {
                CCharacterParams param = NewParams(level, CData.Named("Template", CData.String(bot, "Template")));
                param.Kind = CCharacterParams.EKind.Bot;
                param.LocalIndex = -1;
                param.Name = CData.String(bot, "Template") + (all.Count + 1);
                param.BotParams = new CBotParams(bot);
                param.StartPosition = CData.Vector(bot, "Position", TVector3.Zero);
                param.StartForward = CData.Vector(bot, "Forward", new TVector3(0f, 0f, 1f));
                all.Add(param);
            }

            return all.ConvertAll(Create);
        }

        // The character of a player who joined the match in progress, at the index-th spawn point.
        internal CCharacter CreateRemoteCharacter(CLevel level, IPlayer player, int index)
        {
            CCharacterParams param = PlayerParams(level, player);
            SetStart(param, index, index + 1, level);
            return Create(param);
        }

        private CCharacterParams PlayerParams(CLevel level, IPlayer player)
        {
            List<XElement> templates = CActionGame.Data.Elements("Template").ToList();
            bool local = player == null || player.IsLocal;
            int templateIndex = local ? GetLocalCharacterTemplateIndex() : GetRemoteCharacterTemplateIndex(player);
            CCharacterParams param = NewParams(level, templates[Math.Clamp(templateIndex, 0, templates.Count - 1)]);
            param.Kind = local ? CCharacterParams.EKind.Local : CCharacterParams.EKind.Remote;
            param.LocalIndex = local ? 0 : -1;
            param.OnlineId = player != null ? player.Id : (byte)0;
            param.Name = player != null ? player.Name : CActionGame.GamerTag;
            return param;
        }

        private void SetStart(CCharacterParams param, int index, int numCharacters, CLevel level)
        {
            TMatrix start = GetStartingPosition(param, index, numCharacters, level);
            param.StartPosition = start.Translation;
            param.StartForward = start.Forward;
        }

        private static CCharacter Create(CCharacterParams param)
        {
            string className = CActionGame.Attribute(CActionGame.Data, param.Kind + "CharacterClass");
            return CReflectionHelper.Create<CCharacter>(className, param);
        }

        private CCharacterParams NewParams(CLevel level, XElement template)
        {
            CCharacterParams param = new CCharacterParams();
            param.EntityId = Engine.Logic.API.World.CreateEntityId();
            param.GameModeId = mParams.GameModeId;
            param.StageId = mParams.Index;
            param.LevelDifficulty = mParams.Difficulty;
            param.PublishScores = mParams.PublishScores;
            param.CustomLevelProperties = mParams.GetCustomProperties();
            param.Template = new CCharacterTemplate(template);
            param.SharedData = level.SharedData;
            param.Level = level;
            return param;
        }

        private CLevelParams mParams;
    }

    #endregion
}
