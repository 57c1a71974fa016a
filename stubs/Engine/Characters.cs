// Plain stand-in for the unavailable engine: characters, their weapons, cameras, triggers and bot guides. Characters are
// capsules moving on flat ground; animations are ids with a time; bullets are rays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Engine.AI;
using Engine.Animation;
using Engine.Audio;
using Engine.Graphics;
using Engine.Input;
using Engine.Logic;
using Engine.Online;
using Engine.Physics;

namespace Engine.Games.Action
{
    #region Character data

    public class CCharacterTemplate
    {
        internal CCharacterTemplate(XElement element)
        {
            Element = element;
        }

        public float WalkSpeed { get { return CData.Float(Element, "WalkSpeed", 2f); } }
        public float RunSpeed { get { return CData.Float(Element, "RunSpeed", 4f); } }

        public CPropertyParser GetCustomProperties()
        {
            return new CPropertyParser(CData.String(Element, "CustomProperties"));
        }

        internal XElement Element { get; private set; }
    }

    public class CBotParams
    {
        internal CBotParams(XElement element)
        {
            Element = element;
        }

        public float AttackDistance { get { return CData.Float(Element, "AttackDistance", 8f); } }

        internal XElement Element { get; private set; }
    }

    public class CCharacterParams
    {
        public enum EOwner
        {
            Player,
            Bot
        }

        internal enum EKind
        {
            Local,
            Remote,
            Bot
        }

        public int EntityId { get; internal set; }
        public int LocalIndex { get; internal set; }
        public byte OnlineId { get; internal set; }
        public int GameModeId { get; internal set; }
        public int StageId { get; internal set; }
        public int LevelDifficulty { get; internal set; }
        public bool PublishScores { get; internal set; }
        public CPropertyParser CustomLevelProperties { get; internal set; }
        public CCharacterTemplate Template { get; internal set; }
        public CBotParams BotParams { get; internal set; }
        public CArray<TSharedCharacterData> SharedData { get; internal set; }

        internal EKind Kind { get; set; }
        internal string Name { get; set; }
        internal TVector3 StartPosition { get; set; }
        internal TVector3 StartForward { get; set; }
        internal CLevel Level { get; set; }
    }

    // What every character can see of the others.
    public struct TSharedCharacterData
    {
        public int mEntityId;
        public bool mIsLocal;
        public bool mIsRemote;
        public bool mIsDead;
        public TVector3 mPosition;
        public float mCapsuleHeight;
        public float mCapsuleRadius;

        public TVector3 GetHeadPosition(float heightFactor)
        {
            return mPosition + new TVector3(0f, mCapsuleHeight * heightFactor, 0f);
        }
    }

    #endregion

    #region CCharacter

    public class CCharacter : CEntity
    {
        #region Nested Types

        private enum EState
        {
            Waiting = 1,
            Playing,
            Finished
        }

        #endregion

        #region Constructors

        public CCharacter(CCharacterParams param)
            : base(param.EntityId)
        {
            mParams = param;
            StateMachine = new CStateMachine();
            StateMachine.AddState(new TState((int)EState.Waiting, OnEnterWaitingState, OnLoopWaitingState, OnLeaveWaitingState));
            StateMachine.AddState(new TState((int)EState.Playing, OnEnterPlayingState, OnLoopPlayingState, OnLeavePlayingState));
            StateMachine.AddState(new TState((int)EState.Finished, OnEnterFinishedState, OnLoopFinishedState, null));
            SubStateMachine = new CStateMachine();

            XElement template = param.Template.Element;
            mMaxDamage = mBaseMaxDamage = CData.Int(template, "MaxDamage", 100);
            Team = CData.Int(template, "Team", 0);
            mBody = new CCapsuleBody
            {
                BodyId = param.EntityId,
                Height = CData.Float(template, "CapsuleHeight", 1.8f),
                Radius = CData.Float(template, "CapsuleRadius", 0.4f),
                GroupId = TCollisionGroups.Player,
                Enabled = true,
                Position = param.StartPosition
            };
            Engine.Physics.API.Simulator.Bodies.Add(mBody);
            mForward = param.StartForward.IsZero ? new TVector3(0f, 0f, 1f) : param.StartForward.GetNormalized();
            if (param.Kind == CCharacterParams.EKind.Bot)
            {
                mBotGuide = new CBotGuide();
            }
            foreach (string weaponName in CStringHelper.SplitCommaSeparated(CData.String(template, "Weapons") ?? "", true))
            {
                CWeaponParams weaponParams = new CWeaponParams(CData.Named("Weapon", weaponName));
                CWeapon weapon = CReflectionHelper.Create<CWeapon>(CActionGame.Attribute(weaponParams.Element, "Class"),
                    Engine.Logic.API.World.CreateEntityId(), weaponParams);
                weapon.Owner = this;
                mWeapons.Add(weapon);
            }
        }

        #endregion

        #region Properties [public]

        public TVector3 Position
        {
            get { return mBody.Position; }
            set { mBody.Position = new TVector3(value.X, 0f, value.Z); }
        }

        public int Team { get; private set; }
        public bool IsRemote { get { return mParams.Kind == CCharacterParams.EKind.Remote; } }
        public bool IsBot { get { return mParams.Kind == CCharacterParams.EKind.Bot; } }
        public bool IsPlaying { get { return StateMachine.CurrentStateId == (int)EState.Playing; } }

        #endregion

        #region Properties [protected]

        protected string Name { get { return mParams.Name; } }
        protected byte OnlineId { get { return mParams.OnlineId; } }
        protected EControllerId ControllerId { get { return 0; } }
        protected CCharacterParams CharacterParams { get { return mParams; } }
        protected CCharacterTemplate CharacterTemplate { get { return mParams.Template; } }
        protected CStateMachine StateMachine { get; private set; }
        protected CStateMachine SubStateMachine { get; private set; }
        protected CCharacterDisplayLayer Display { get; private set; }
        protected IWeapon ActiveWeapon { get { return mActiveWeapon < mWeapons.Count ? mWeapons[mActiveWeapon] : null; } }
        protected IBotGuide BotGuide { get { return mBotGuide; } }
        protected IPathFinder PathFinder { get { return mPathFinder; } }

        protected TVector3 ForwardVector
        {
            get { return mForward; }
            set
            {
                TVector3 forward = new TVector3(value.X, 0f, value.Z);
                if (!forward.IsZero)
                {
                    mForward = forward.GetNormalized();
                }
            }
        }

        protected TAngle Orientation { get { return mForward.AngleXZ; } }
        protected TVector3 LinearVelocity { get; set; }
        // Showing the character again (on spawn) lets its capsule collide again.
        protected bool Visible { set { if (value) mBody.Enabled = true; } }
        protected bool InterpolateModelPosition { get; set; }
        protected bool DefaultAnimationEnabled { get; set; }
        protected bool UpperAnimationIsActive { get { return mUpperAnimationId != 0; } }
        protected float UpperAnimationTimeRelative { get { return Math.Min(1f, mUpperAnimationTime.FloatSeconds / UpperAnimationLength); } }
        protected bool WeaponAutoReloading { get; set; }
        protected float CapsuleHeight { get { return mBody.Height; } }
        protected float CapsuleRadius { get { return mBody.Radius; } }
        protected bool CapsuleEnabled { get { return mBody.Enabled; } set { mBody.Enabled = value; } }
        protected int CapsuleCollisionGroupId { get { return mBody.GroupId; } set { mBody.GroupId = value; } }
        protected int Damage { get { return mDamage; } }
        protected int MaxDamage { get { return mMaxDamage; } }
        protected bool FullDamage { get { return mDamage >= mMaxDamage; } }

        #endregion

        #region Properties [internal]

        internal bool IsLocal { get { return mParams.Kind == CCharacterParams.EKind.Local; } }
        internal string NameInternal { get { return mParams.Name; } }
        internal byte OnlineIdInternal { get { return mParams.OnlineId; } }
        internal CCharacterParams CharacterParamsInternal { get { return mParams; } }
        internal bool ObjectiveAchievedInternal { get { return ObjectiveAchieved; } }

        internal TSharedCharacterData SharedData
        {
            get
            {
                return new TSharedCharacterData
                {
                    mEntityId = Id,
                    mIsLocal = IsLocal,
                    mIsRemote = IsRemote,
                    mIsDead = FullDamage,
                    mPosition = Position,
                    mCapsuleHeight = mBody.Height,
                    mCapsuleRadius = mBody.Radius
                };
            }
        }

        #endregion

        #region Methods [public]

        public virtual void Spawn(TVector3 position, TVector3 direction)
        {
            Position = position;
            ForwardVector = direction;
        }

        public void SelectNextWeapon()
        {
            SelectWeapon((mActiveWeapon + 1) % Math.Max(1, mWeapons.Count));
        }

        public void SelectPreviousWeapon()
        {
            SelectWeapon((mActiveWeapon + mWeapons.Count - 1) % Math.Max(1, mWeapons.Count));
        }

        public void FireWeapon(bool repeat)
        {
            CWeapon weapon = ActiveWeapon as CWeapon;
            if (weapon != null)
            {
                weapon.Fire(repeat);
            }
        }

        public void ReloadWeapon()
        {
            CWeapon weapon = ActiveWeapon as CWeapon;
            if (weapon != null && weapon.Reload())
            {
                OnWeaponReloading();
            }
        }

        // A frame: the weapons, the state machines, the animations, the movement and the sub-entities.
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            if (mPaused)
            {
                return;
            }
            foreach (CWeapon weapon in mWeapons)
            {
                weapon.Update(elapsed);
            }
            StateMachine.Update(elapsed);
            UpdateAnimations(elapsed);
            if (IsPlaying)
            {
                Position = Position + LinearVelocity * elapsed.FloatSeconds;
            }
            OnAttachWeapons();
            foreach (CEntity entity in mSubEntities)
            {
                entity.Update(elapsed);
            }
        }

        public override void Release()
        {
            foreach (CWeapon weapon in mWeapons)
            {
                weapon.Release();
            }
            foreach (CEntity entity in mSubEntities)
            {
                entity.Release();
            }
            Engine.Physics.API.Simulator.Bodies.Remove(mBody);
            base.Release();
        }

        #endregion

        #region Methods [protected]

        protected int GetBoneIndex(string boneName)
        {
            return boneName == null ? -1 : 0;
        }

        // The only bone is the right hand, at the capsule's side.
        protected bool GetBoneTransform(int boneIndex, ref TMatrix transform)
        {
            if (boneIndex < 0)
            {
                return false;
            }
            transform = TMatrix.CreateWorld(WeaponPosition, mForward);
            return true;
        }

        protected void RegisterAnimationEventHandlers(int animationId, CAnimationEventHandler handler1, CAnimationEventHandler handler2)
        {
            mAnimationHandlers[animationId] = new[] { handler1, handler2 };
        }

        // Plays an animation: upper-body animations (reload, hit, swap) over the main one.
        protected void PlayAnimation(int animationId, bool forceRestart)
        {
            if (UpperAnimations.Contains(animationId))
            {
                if (forceRestart || mUpperAnimationId != animationId)
                {
                    mUpperAnimationId = animationId;
                    mUpperAnimationTime = TTime.Zero;
                }
                return;
            }
            if (forceRestart || mAnimationId != animationId)
            {
                mAnimationId = animationId;
                mAnimationTime = TTime.Zero;
                mAnimationEvent = 0;
            }
        }

        protected void SetAnimationSpeed(float speed)
        {
        }

        protected void StopUpperAnimation()
        {
            mUpperAnimationId = 0;
        }

        protected void SelectFirstWeapon()
        {
            SelectWeapon(0);
        }

        protected void ResetWeapons()
        {
            foreach (CWeapon weapon in mWeapons)
            {
                weapon.ResetAmmo();
            }
        }

        protected void AddClipsToAllWeapons(int clips)
        {
            foreach (CWeapon weapon in mWeapons)
            {
                weapon.AddClips(clips);
            }
        }

        protected void SetWeaponTransform(TMatrix handTransform, TMatrix weaponWorld)
        {
        }

        protected void AddParticleEmitter(int id, string particleSystemName, TVector3 offset)
        {
            mEmitters[id] = Engine.Graphics.API.SceneManager.CreateParticleEmitter(particleSystemName, Position + offset);
        }

        protected IParticleEmitter GetParticleEmitter(int id)
        {
            IParticleEmitter emitter;
            return mEmitters.TryGetValue(id, out emitter) ? emitter : null;
        }

        protected void AddSoundSource(int id, string sampleName)
        {
            mSources[id] = new CSource(sampleName);
        }

        protected CSource GetSoundSource(int id)
        {
            CSource source;
            return mSources.TryGetValue(id, out source) ? source : null;
        }

        protected void AddSubEntity(CEntity entity)
        {
            mSubEntities.Add(entity);
        }

        protected void CreateTrigger(string templateName, TVector3 position)
        {
            mParams.Level.AddTrigger(templateName, position);
        }

        protected void IncreaseDamage(int points, bool notify)
        {
            mDamage = Math.Min(mMaxDamage, mDamage + points);
            if (notify)
            {
                OnIncreasedDamage(points);
            }
        }

        protected void DecreaseDamage(int points)
        {
            mDamage = Math.Max(0, mDamage - points);
        }

        protected void ClearDamage()
        {
            mDamage = 0;
        }

        protected void ScaleMaxDamage(float factor)
        {
            mMaxDamage = (int)(mBaseMaxDamage * factor);
        }

        protected void ResetLinearVelocity()
        {
            LinearVelocity = new TVector3();
        }

        protected void SnapOrientation()
        {
        }

        // Moves the bot's guide on to its next node.
        protected void AdvanceBotGuide(TTime elapsed, float distance)
        {
            if (mBotGuide != null)
            {
                mBotGuide.Advance();
            }
        }

        // Hands the messages from this character's player to OnMessageReceived, after moving it as its position and
        // spawn messages say.
        protected void ReceiveMessages()
        {
            ISession session = Engine.Online.API.SessionManager.Session;
            while (mMessages.Count > 0)
            {
                CMessage msg = mMessages.Dequeue();
                CPlayerPositionMessage position = msg as CPlayerPositionMessage;
                if (position != null && msg.Code == CMessageCodes.PlayerSpawn)
                {
                    Spawn(position.Position, position.Forward);
                }
                else if (position != null)
                {
                    Position = position.Position;
                    ForwardVector = position.Forward;
                    PlayAnimation(position.MainAnimationId, false);
                }
                OnMessageReceived(msg, session);
            }
        }

        protected void SendMessageToPlayer(CMessage msg, byte onlineId)
        {
            ISession session = Engine.Online.API.SessionManager.Session;
            IPlayer player = session != null ? session.GetPlayerById(onlineId) : null;
            if (player != null)
            {
                session.SendMessageToPlayer(0, msg, player);
            }
        }

        protected void SendPositionMessageToAllPlayers(TTime elapsed)
        {
            SendToAll(new CPlayerPositionMessage(CMessageCodes.PlayerPosition, Position, mForward, mAnimationId));
        }

        // The host's clock, once a second.
        protected void SendClockMessageToAllPlayers(TTime elapsed, TTime clock)
        {
            ISession session = Engine.Online.API.SessionManager.Session;
            if (session != null && session.IsHost && clock.IntSeconds != mLastClockSecond)
            {
                mLastClockSecond = clock.IntSeconds;
                SendToAll(new CClockMessage(clock));
            }
        }

        protected void SendTriggerMessageToAllPlayers(CTrigger trigger)
        {
            SendToAll(new CTriggerMessage(trigger.UniqueId));
        }

        protected void SendSpawnMessageToAllPlayers(TVector3 position, TVector3 direction)
        {
            SendToAll(new CPlayerPositionMessage(CMessageCodes.PlayerSpawn, position, direction, mAnimationId));
        }

        protected void SendPlayerDeadMessageToAllPlayers(byte killerId)
        {
            SendToAll(new CPlayerDeadMessage(killerId, OnlineId));
        }

        protected void ShowOnlineNotification(string text, TTime duration)
        {
            CLevelParams level = mParams.Level != null ? mParams.Level.ParamsInternal : null;
            string layerName = level != null && level.NotificationLayerName != null ? level.NotificationLayerName : "OnlineNotificationWindow";
            Engine.Gui.CNotificationWindow window = Engine.Gui.API.LayerManager.GetLayer(layerName) as Engine.Gui.CNotificationWindow;
            if (window != null && window.IsOpen)
            {
                window.AddNotification(text, duration.Milliseconds);
            }
        }

        #endregion

        #region Virtual Methods

        protected virtual void Restart()
        {
            Position = mParams.StartPosition;
            ForwardVector = mParams.StartForward;
            ResetLinearVelocity();
            ClearDamage();
            StateMachine.Begin((int)EState.Waiting);
        }

        protected virtual void InitCameras()
        {
        }

        protected virtual void EnableDisplay(bool enable)
        {
            Display = enable ? Engine.Gui.API.LayerManager.GetLayer(CLevel.DisplayLayerName) as CCharacterDisplayLayer : null;
        }

        protected virtual void ApplyProfileSettings()
        {
        }

        protected virtual void OnPause(bool pause)
        {
        }

        protected virtual void OnEnterWaitingState()
        {
        }

        protected virtual int OnLoopWaitingState(TTime elapsed)
        {
            return (int)EState.Waiting;
        }

        protected virtual void OnLeaveWaitingState()
        {
        }

        protected virtual void OnEnterPlayingState()
        {
        }

        protected virtual int OnLoopPlayingState(TTime elapsed)
        {
            SubStateMachine.Update(elapsed);
            return (int)EState.Playing;
        }

        protected virtual void OnLeavePlayingState()
        {
            ResetLinearVelocity();
        }

        protected virtual void OnEnterFinishedState()
        {
        }

        protected virtual int OnLoopFinishedState(TTime elapsed)
        {
            return (int)EState.Finished;
        }

        protected virtual void OnAttachWeapons()
        {
        }

        protected virtual void OnWeaponChanged()
        {
        }

        protected virtual void OnWeaponReloading()
        {
        }

        protected virtual void OnWeaponExhausted(IWeapon weapon)
        {
        }

        protected virtual void OnTrigger(CTrigger trigger)
        {
        }

        protected virtual void OnBulletImpact(TVector3 contactPoint, int damagePoints, int shooterEntityId, byte shooterOnlineId)
        {
        }

        protected virtual void OnIncreasedDamage(int points)
        {
        }

        protected virtual void OnMessageReceived(CMessage msg, ISession session)
        {
        }

        protected virtual bool ObjectiveAchieved { get { return false; } }

        protected virtual CLevelResults.TEntry GetLevelResults(bool success)
        {
            return new CLevelResults.TEntry();
        }

        protected virtual void StoreLevelResultsInProfile(int levelIndex, bool success)
        {
        }

        protected virtual void SubmitScores(bool success)
        {
        }

        #endregion

        #region Methods [internal]

        // Brings the character into the level: start position, cameras, display.
        internal void Load()
        {
            Restart();
            InitCameras();
            if (IsLocal)
            {
                EnableDisplay(true);
            }
        }

        internal void BeginPlaying()
        {
            StateMachine.ChangeState((int)EState.Playing);
        }

        internal void EndPlaying()
        {
            StateMachine.ChangeState((int)EState.Finished);
        }

        internal void Pause(bool pause)
        {
            mPaused = pause;
            ResetLinearVelocity();
            OnPause(pause);
        }

        internal void ApplyProfileSettingsInternal()
        {
            ApplyProfileSettings();
        }

        internal void OnTriggerInternal(CTrigger trigger)
        {
            OnTrigger(trigger);
        }

        internal void OnBulletImpactInternal(TVector3 contactPoint, int damagePoints, int shooterEntityId, byte shooterOnlineId)
        {
            OnBulletImpact(contactPoint, damagePoints, shooterEntityId, shooterOnlineId);
        }

        internal void OnWeaponExhaustedInternal(IWeapon weapon)
        {
            OnWeaponExhausted(weapon);
        }

        internal CLevelResults.TEntry GetLevelResultsInternal(bool success)
        {
            return GetLevelResults(success);
        }

        internal void StoreResults(int levelIndex, bool success)
        {
            StoreLevelResultsInProfile(levelIndex, success);
            if (mParams.PublishScores)
            {
                SubmitScores(success);
            }
        }

        internal void QueueMessage(CMessage msg)
        {
            mMessages.Enqueue(msg);
        }

        internal bool Touches(CTrigger trigger)
        {
            TVector3 d = trigger.ModelTransform.Translation - Position;
            d.Y = 0f;
            return d.Length <= mBody.Radius + CTrigger.Radius;
        }

        internal TVector3 WeaponPosition
        {
            get { return Position + new TVector3(0f, mBody.Height * 0.7f, 0f) + mForward * (mBody.Radius + 0.1f); }
        }

        internal TVector3 Forward { get { return mForward; } }
        internal bool AutoReloading { get { return WeaponAutoReloading; } }

        private void SelectWeapon(int index)
        {
            if (index != mActiveWeapon && index < mWeapons.Count)
            {
                mActiveWeapon = index;
                OnWeaponChanged();
            }
        }

        private void SendToAll(CMessage msg)
        {
            ISession session = Engine.Online.API.SessionManager.Session;
            if (session != null && session.IsPlaying)
            {
                session.SendMessageToAllPlayers(0, msg);
            }
        }

        // Advances the animations; the handlers registered for the main animation are called with their index, the
        // first when it starts and the second half a second later.
        private void UpdateAnimations(TTime elapsed)
        {
            if (mUpperAnimationId != 0)
            {
                mUpperAnimationTime += elapsed;
                if (mUpperAnimationTime.FloatSeconds >= UpperAnimationLength)
                {
                    mUpperAnimationId = 0;
                }
            }
            CAnimationEventHandler[] handlers;
            if (mAnimationHandlers.TryGetValue(mAnimationId, out handlers))
            {
                if (mAnimationEvent == 0 && handlers[0] != null)
                {
                    handlers[0](0);
                }
                if (mAnimationEvent <= 1 && mAnimationTime.FloatSeconds >= 0.5f && handlers[1] != null)
                {
                    handlers[1](1);
                    mAnimationEvent = 2;
                }
                else if (mAnimationEvent == 0)
                {
                    mAnimationEvent = 1;
                }
            }
            mAnimationTime += elapsed;
        }

        #endregion

        #region Member Variables

        private static readonly int[] UpperAnimations = { 8, 9, 11 };
        private const float UpperAnimationLength = 1f;

        private CCharacterParams mParams;
        private CCapsuleBody mBody;
        private TVector3 mForward;
        private int mDamage;
        private int mMaxDamage;
        private int mBaseMaxDamage;
        private bool mPaused;
        private int mLastClockSecond = -1;
        private List<CWeapon> mWeapons = new List<CWeapon>();
        private int mActiveWeapon;
        private CBotGuide mBotGuide;
        private CPathFinder mPathFinder = new CPathFinder();
        private List<CEntity> mSubEntities = new List<CEntity>();
        private Dictionary<int, IParticleEmitter> mEmitters = new Dictionary<int, IParticleEmitter>();
        private Dictionary<int, CSource> mSources = new Dictionary<int, CSource>();
        private Dictionary<int, CAnimationEventHandler[]> mAnimationHandlers = new Dictionary<int, CAnimationEventHandler[]>();
        private Queue<CMessage> mMessages = new Queue<CMessage>();
        private int mAnimationId;
        private TTime mAnimationTime;
        private int mAnimationEvent;
        private int mUpperAnimationId;
        private TTime mUpperAnimationTime;

        #endregion
    }

    #endregion

    #region CCameraGroup

    // A local player's cameras: a third-person camera orbiting its target, and a far overhead camera that ChangeCamera
    // switches to.
    public class CCameraGroup : CEntity
    {
        public CCameraGroup(int entityId, int localPlayerIndex, bool splitScreen)
            : base(entityId)
        {
            mThirdPerson = new CThirdPersonCamera(4f, 45f);
            mOverhead = new CThirdPersonCamera(15f, 80f);
        }

        public virtual void Activate()
        {
            mThirdPerson.Enabled = true;
            mOverhead.Enabled = false;
        }

        public virtual void ChangeCamera()
        {
            bool thirdPerson = mThirdPerson.Enabled;
            mOverhead.Target = mThirdPerson.Target;
            mThirdPerson.Enabled = !thirdPerson;
            mOverhead.Enabled = thirdPerson;
        }

        public ICamera GetCurrentCamera()
        {
            return mThirdPerson.Enabled ? mThirdPerson : mOverhead;
        }

        protected IThirdPersonCamera GetThirdPersonCamera()
        {
            return mThirdPerson;
        }

        private CThirdPersonCamera mThirdPerson;
        private CThirdPersonCamera mOverhead;
    }

    #endregion

    #region Weapons

    public class CWeaponParams
    {
        internal CWeaponParams(XElement element)
        {
            Element = element;
        }

        public bool SingleShot { get { return CData.String(Element, "SingleShot") == "true"; } }

        public CPropertyParser GetCustomProperties()
        {
            return new CPropertyParser(CData.String(Element, "CustomProperties"));
        }

        internal XElement Element { get; private set; }
    }

    public interface IWeapon
    {
        string Icon { get; }
        int CurrentClipAmmo { get; }
        int RemainingClipsAmmo { get; }
        bool IsFiring { get; }
        TVector3 FlashPosition { get; }
        float Weight { get; }
        void AddClips(int clips);
    }

    // A weapon: ready, firing (one shot a fire interval) and reloading; bullets are rays along the owner's forward vector.
    public class CWeapon : CEntity, IWeapon
    {
        #region Nested Types

        private enum EState
        {
            Ready = 1,
            Firing,
            Reloading
        }

        #endregion

        #region Constructors

        public CWeapon(int entityId, CWeaponParams param)
            : base(entityId)
        {
            mParams = param;
            mClipSize = CData.Int(param.Element, "ClipSize", 30);
            mClips = CData.Int(param.Element, "Clips", 3);
            mFireInterval = TTime.FromMilliseconds(CData.Int(param.Element, "FireInterval", 100));
            ResetAmmo();
        }

        #endregion

        #region Properties

        public string Icon { get { return CData.String(mParams.Element, "Icon"); } }
        public int CurrentClipAmmo { get; private set; }
        public int RemainingClipsAmmo { get; private set; }
        public bool IsFiring { get { return mState == EState.Firing; } }
        public bool IsReady { get { return mState == EState.Ready; } }
        public TVector3 FlashPosition { get { return Owner != null ? Owner.WeaponPosition : new TVector3(); } }
        public float Weight { get { return CData.Float(mParams.Element, "Weight", 1f); } }

        protected bool AngleAnimationEnabled { get; set; }
        protected CCharacterParams.EOwner OwnerType { get { return Owner != null && Owner.IsBot ? CCharacterParams.EOwner.Bot : CCharacterParams.EOwner.Player; } }
        protected int OwnerEntityId { get { return Owner != null ? Owner.Id : 0; } }
        protected TVector3 BulletRayOrigin { get { return FlashPosition; } }

        internal CCharacter Owner { get; set; }
        private float Range { get { return CData.Float(mParams.Element, "Range", 50f); } }

        #endregion

        #region Methods

        public void AddClips(int clips)
        {
            RemainingClipsAmmo += clips * mClipSize;
        }

        // Where a bullet fired now would hit: the nearest capsule the ray meets, else the end of the range.
        protected TVector3 DetectBulletImpact(ref ICollisionData collisionData)
        {
            TVector3 direction = Owner != null ? Owner.Forward : new TVector3(0f, 0f, 1f);
            float distance;
            CCapsuleBody body = Engine.Physics.API.Simulator.Detector.CastRay(BulletRayOrigin, direction, Range, out distance);
            collisionData = body;
            return BulletRayOrigin + direction * distance;
        }

        protected virtual void OnEnterFiringState()
        {
        }

        protected virtual int OnLoopFiringState(TTime elapsed)
        {
            return (int)EState.Firing;
        }

        protected virtual void OnLeaveFiringState()
        {
        }

        protected virtual void BeforeShootBullet()
        {
        }

        protected virtual void AfterShootBullet()
        {
        }

        protected virtual void OnSceneryBulletImpact(TVector3 contactPoint)
        {
        }

        // A frame: a shot when the trigger was pulled (or held, for an automatic weapon) and the fire interval has
        // passed; out of the firing state when it has passed without one; the end of a reload.
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            mSinceShot += elapsed;
            bool wantsShot = mPressed || (mHeld && !mParams.SingleShot);
            mPressed = mHeld = false;
            if (mState == EState.Reloading)
            {
                mReloading += elapsed;
                if (mReloading.Milliseconds >= ReloadTime)
                {
                    int loaded = Math.Min(mClipSize - CurrentClipAmmo, RemainingClipsAmmo);
                    CurrentClipAmmo += loaded;
                    RemainingClipsAmmo -= loaded;
                    mState = EState.Ready;
                }
                return;
            }
            if (wantsShot && mSinceShot >= mFireInterval && CurrentClipAmmo > 0)
            {
                if (mState != EState.Firing)
                {
                    mState = EState.Firing;
                    OnEnterFiringState();
                }
                Shoot();
                mSinceShot = TTime.Zero;
            }
            else if (wantsShot && CurrentClipAmmo == 0 && mState == EState.Ready)
            {
                if (!(Owner != null && Owner.AutoReloading && Reload()) && RemainingClipsAmmo == 0 && Owner != null)
                {
                    Owner.OnWeaponExhaustedInternal(this);
                }
            }
            else if (mState == EState.Firing && mSinceShot >= mFireInterval)
            {
                mState = EState.Ready;
                OnLeaveFiringState();
                if (CurrentClipAmmo == 0 && Owner != null && Owner.AutoReloading && !Reload() && RemainingClipsAmmo == 0)
                {
                    Owner.OnWeaponExhaustedInternal(this);
                }
            }
            if (mState == EState.Firing)
            {
                OnLoopFiringState(elapsed);
            }
        }

        internal void Fire(bool repeat)
        {
            if (repeat) mHeld = true;
            else mPressed = true;
        }

        // Starts reloading when the clip is not full and a clip is left; false otherwise.
        internal bool Reload()
        {
            if (mState != EState.Ready || CurrentClipAmmo >= mClipSize || RemainingClipsAmmo <= 0)
            {
                return false;
            }
            mState = EState.Reloading;
            mReloading = TTime.Zero;
            return true;
        }

        internal void ResetAmmo()
        {
            CurrentClipAmmo = mClipSize;
            RemainingClipsAmmo = mClips * mClipSize;
            mState = EState.Ready;
            mSinceShot = mFireInterval;
        }

        private void Shoot()
        {
            CurrentClipAmmo--;
            BeforeShootBullet();
            ICollisionData collisionData = null;
            TVector3 contact = DetectBulletImpact(ref collisionData);
            CCharacter target = collisionData != null ? Engine.Logic.API.World.GetEntityAs<CCharacter>(collisionData.BodyId) : null;
            if (target != null)
            {
                target.OnBulletImpactInternal(contact, CData.Int(mParams.Element, "Damage", 10), OwnerEntityId,
                    Owner != null ? Owner.OnlineIdInternal : (byte)0);
            }
            else
            {
                OnSceneryBulletImpact(contact);
            }
            AfterShootBullet();
        }

        #endregion

        #region Member Variables

        private const int ReloadTime = 1000;

        private CWeaponParams mParams;
        private EState mState;
        private int mClipSize;
        private int mClips;
        private TTime mFireInterval;
        private TTime mSinceShot;
        private TTime mReloading;
        private bool mPressed;
        private bool mHeld;

        #endregion
    }

    #endregion

    #region CTrigger

    // An item on the ground: its Id and amount come from the data's Item.
    public class CTrigger
    {
        internal CTrigger(XElement item, TVector3 position, int uniqueId)
        {
            Id = CData.Int(item, "Id", 0);
            ItemAmount = CData.Int(item, "Amount", 1);
            UniqueId = uniqueId;
            Enabled = true;
            ModelTransform = TMatrix.CreateWorld(position, new TVector3(0f, 0f, 1f));
        }

        internal const float Radius = 0.5f;

        public int Id { get; private set; }
        public bool Enabled { get; private set; }
        public int ItemAmount { get; private set; }
        public TMatrix ModelTransform { get; set; }

        internal int UniqueId { get; private set; }

        public void Disable()
        {
            Enabled = false;
        }
    }

    #endregion

    #region Bot guidance

    public interface IBotGuide
    {
        bool HasSpline { get; }
        TVector3 Position { get; }
        void SetSpline(CCharacterParams characterParams);
        void ResetToFirstNode();
        void ResetToNearestNode(TVector3 position);
    }

    // Walks the patrol path of the bot's data ("x,y,z;x,y,z;..."), node after node, round and round.
    internal class CBotGuide : IBotGuide
    {
        public bool HasSpline { get { return mNodes.Count > 0; } }
        public TVector3 Position { get { return HasSpline ? mNodes[mNode] : new TVector3(); } }

        public void SetSpline(CCharacterParams characterParams)
        {
            mNodes.Clear();
            string path = characterParams.BotParams != null ? CData.String(characterParams.BotParams.Element, "Path") : null;
            foreach (string node in (path ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                mNodes.Add(CData.Vector(node));
            }
            mNode = 0;
        }

        public void ResetToFirstNode()
        {
            mNode = 0;
        }

        public void ResetToNearestNode(TVector3 position)
        {
            for (int i = 0; i < mNodes.Count; i++)
            {
                if ((mNodes[i] - position).Length < (mNodes[mNode] - position).Length)
                {
                    mNode = i;
                }
            }
        }

        public void Advance()
        {
            if (HasSpline)
            {
                mNode = (mNode + 1) % mNodes.Count;
            }
        }

        private List<TVector3> mNodes = new List<TVector3>();
        private int mNode;
    }

    // Walks straight from the start point at the end point.
    internal class CPathFinder : IPathFinder
    {
        public TVector3 StartPoint { get; set; }
        public TVector3 EndPoint { get; set; }
        public bool ValidWalkDirection { get { return !Flat(EndPoint - StartPoint).IsZero; } }
        public TVector3 WalkDirection { get { return Flat(EndPoint - StartPoint).GetNormalized(); } }

        public bool EndPointReached(float distance)
        {
            return Flat(EndPoint - StartPoint).Length <= distance;
        }

        private static TVector3 Flat(TVector3 v)
        {
            return new TVector3(v.X, 0f, v.Z);
        }
    }

    #endregion
}
