/*
 * Extends the engine character with game rules: online role flags, an optional team-play flag, a
 * level score and time, blood and impact effects, and a death sub-state. The constructor reads the
 * online session and the level and template properties. It then registers the death-animation
 * handler, selects a first weapon, and creates the blood emitter and two sound sources, which
 * later methods look up by enum id. Bullet hits pass through OnBulletImpact, which ignores remote,
 * dead or same-team targets and then emits blood, adds damage, and either switches the sub-state
 * machine to Dead or plays a hit animation. While playing, each loop copies the level time and
 * fades the blood emitter back to zero.
 */
using Engine;
using Engine.Animation;
using Engine.Audio;
using Engine.Graphics;
using Engine.Logic;
using Engine.Physics;
using Engine.Games.Action;
using Engine.Online;

namespace TaskForce
{
    public class CGameCharacter : CCharacter
    {
        /// <summary>
        /// Integer ids for SubStateMachine. IsDead, IsRespawning and OnBulletImpact cast Dead to
        /// int, so the order of these members defines the ids that the machine sees.
        /// </summary>
        protected enum ESubState
        {
            Alive,
            Dead,
            Patrol,
            Chase,
            Search,
            UndoChase,
        }
        public CGameCharacter(CCharacterParams param) : base(param)
        {
            // Base.
            mHandBoneIndex = GetBoneIndex("Bip01_R_Hand");

            // Team play stays off unless the level's custom properties turn it on below.
            TeamPlay = false;

            // The session can be null; the host and client flags check for that, so without a
            // session both end up false.
            ISession session = Engine.Online.API.SessionManager.Session;

            // Online properties.
            PlayingOnline = param.GameModeId == (int)EGameMode.Online;
            // Online play depends only on the game mode id. The host and client flags also need a
            // session, so online play with no session gives true, false, false.
            PlayingOnlineAsHost = PlayingOnline && session != null && session.IsHost;
            PlayingOnlineAsClient = PlayingOnline && session != null && !session.IsHost;

            // Initialize variables.
            LevelTime = new TTime();
            LevelScore = 0;

            // Parse custom properties from level parameters.
            CPropertyParser customLevelProperties = param.CustomLevelProperties;

            if (customLevelProperties != null)
            {
                // IsSameTeam reads this flag; while it is false, every shooter counts as an
                // opponent.
                TeamPlay = customLevelProperties.GetBoolProperty("TeamPlay");
            }
            // Register animation event handlers.
            RegisterAnimationEventHandlers((int)EAnimationId.Death, FallAnimationEventHandler, FallAnimationEventHandler);

            // Select initial weapon.
            SelectFirstWeapon();

            // Create overall samples and particle systems.
            CPropertyParser properties = param.Template == null ? null : param.Template.GetCustomProperties();

            // Without a template or its custom properties, no Blood emitter is added here. The
            // later blood code checks the emitter lookup for null before using it.
            if (properties != null)
            {
                // Particle systems.
                string name = properties.GetStringProperty("BloodParticleSystem");
                // The emitter is registered under the Blood id with a zero offset;
                // EmitBloodParticles later moves it and raises its rate.
                AddParticleEmitter((int)EParticleEmitterId.Blood, name, TVector3.Zero);
            }

            // Audio sources.
            AddSoundSource((int)ESoundId.Fall, "Fall");
            // Sources are keyed by ESoundId so that PlaySound, PlaySound3D and StopSound can find
            // them; Fall is played from the death-animation handler.
            AddSoundSource((int)ESoundId.Impact, "PlayerImpact");
        }
        #region Methods [protected internal]

        public override void Release()
        {
            // Base.
            base.Release();
        }
        protected override void Restart()
        {
            // Base.
            base.Restart();
        }
        protected override void InitCameras()
        {
            // Base.
            base.InitCameras();
        }
        protected override void EnableDisplay(bool enable)
        {
            // Base.
            base.EnableDisplay(enable);
        }
        #endregion
        #region Properties [protected]

        protected bool PlayingOnline { get; private set; }
        protected bool PlayingOnlineAsHost { get; private set; }
        protected bool PlayingOnlineAsClient { get; private set; }
        /// <summary>
        /// Overwritten each playing-state loop with the state machine's loop time, so it holds the
        /// time spent in the current playing state rather than a running sum of frames.
        /// </summary>
        protected TTime LevelTime { get; private set; }
        #endregion
        #region Properties [public]

        /// <summary>
        /// Changes only through IncreaseLevelScore (+100) and DecreaseLevelScore (−25), so it can
        /// go negative: from 0, one decrease gives −25.
        /// </summary>
        public int LevelScore { get; private set; }
        public bool TeamPlay { get; private set; }
        public bool IsDead { get { return (int)ESubState.Dead == SubStateMachine.CurrentStateId; } }
        /// <summary>
        /// True only in the Dead sub-state once its loop time, in whole seconds as IntSeconds gives
        /// them, exceeds 5. At exactly 5 it is still false.
        /// </summary>
        public bool IsRespawning
        {
            get
            {
                if (SubStateMachine.CurrentStateId == (int)ESubState.Dead)
                {
                    return (SubStateMachine.CurrentStateLoopTime.IntSeconds > 5);
                }
                return (false);
            }
        }
        #endregion
        #region Methods [private]

        protected void IncreaseLevelScore()
        {
            LevelScore += 100;
        }
        protected void DecreaseLevelScore()
        {
            LevelScore -= 25;
        }
        #endregion
        #region Methods [public]

        /// <summary>
        /// Empty hook for subclasses; this class does nothing here.
        /// </summary>
        public virtual void OnEnemyKilled()
        {
        }
        public override void Update(TTime elapsed)
        {
            // Base.
            base.Update(elapsed);
        }
        #endregion
        #region Event handlers [protected]

        protected override void OnPause(bool pause)
        {
            // Base.
            base.OnPause(pause);
        }
        protected override void OnEnterWaitingState()
        {
            // Base.
            base.OnEnterWaitingState();
        }
        protected override int OnLoopWaitingState(TTime elapsed)
        {
            return base.OnLoopWaitingState(elapsed);
        }
        protected override void OnLeaveWaitingState()
        {
            // Base.
            base.OnLeaveWaitingState();
        }
        protected override void OnEnterPlayingState()
        {
            // Base.
            base.OnEnterPlayingState();

            // Disable.
            DefaultAnimationEnabled = false;
        }
        /// <summary>
        /// Runs the base loop first and returns its result unchanged. The extra work only refreshes
        /// LevelTime and fades the blood emitter.
        /// </summary>
        protected override int OnLoopPlayingState(TTime elapsed)
        {
            // Base.
            int result = base.OnLoopPlayingState(elapsed);

            LevelTime = StateMachine.CurrentStateLoopTime;

            // Fade-out particle systems.
            IParticleEmitter blood = GetParticleEmitter((int)EParticleEmitterId.Blood);
            // The rate falls by 2 per second and is clamped to 0..1, so a hit that sets it to 1
            // stops emitting after half a second. At 60 updates per second, each frame removes
            // about 0.033.
            if (blood != null && blood.Rate > 0f)
            {
                float change = 2f * elapsed.FloatSeconds;
                blood.Rate = CMath.Clamp(blood.Rate - change, 0f, 1f);
            }
            return result;
        }
        /// <summary>
        /// Leaving the playing state cuts blood emission at once instead of waiting for the fade.
        /// </summary>
        protected override void OnLeavePlayingState()
        {
            // Base.
            base.OnLeavePlayingState();

            // Disable particle systems.
            IParticleEmitter blood = GetParticleEmitter((int)EParticleEmitterId.Blood);
            if (blood != null)
            {
                blood.Rate = 0f;
            }
        }
        protected override void OnEnterFinishedState()
        {
            // Base.
            base.OnEnterFinishedState();
        }
        protected override int OnLoopFinishedState(TTime elapsed)
        {
            // Base.
            return base.OnLoopFinishedState(elapsed);
        }
        #region Methods [private]

        /// <summary>
        /// Plays only if the source exists, is stopped, and its StoppedTime is at least
        /// stoppedTime, so a source that is still playing is never restarted. The fall handler
        /// passes a default TTime as the threshold.
        /// </summary>
        protected void PlaySound(ESoundId id, TTime stoppedTime)
        {
            CSource source = GetSoundSource((int)id);
            if (source != null && source.IsStopped && source.StoppedTime >= stoppedTime)
            {
                source.Play();
            }
        }
        /// <summary>
        /// Same gating as PlaySound, but the source plays at the given world position.
        /// </summary>
        protected void PlaySound3D(ESoundId id, TTime stoppedTime, TVector3 position)
        {
            CSource source = GetSoundSource((int)id);
            if (source != null && source.IsStopped && source.StoppedTime >= stoppedTime)
            {
                source.Play3D(position);
            }
        }
        /// <summary>
        /// Stops the source only if it exists and is not already stopped.
        /// </summary>
        protected void StopSound(ESoundId id)
        {
            CSource source = GetSoundSource((int)id);
            if (source != null && !source.IsStopped)
            {
                source.Stop();
            }
        }
        #endregion
        #endregion
        #region Properties [protected internal]

        /// <summary>
        /// Takes Position and raises Y by 65% of the capsule height: with a capsule height of 2,
        /// the result is 1.3 above Position, and X and Z are unchanged.
        /// </summary>
        public TVector3 HeadPosition
        {
            get
            {
                TVector3 position = Position;

                position.Y += CapsuleHeight * 0.65f;

                return position;
            }
        }
        #endregion
        #region Methods [protected internal]

        /// <summary>
        /// Passed as both handler arguments when the Death animation is registered. Event 0 plays
        /// the fall sound at the current position, event 1 disables the collision capsule, and any
        /// other index does nothing.
        /// </summary>
        protected void FallAnimationEventHandler(int eventIndex)
        {
            if (eventIndex == 0)
            {
                PlaySound3D(ESoundId.Fall, new TTime(), Position);
            }
            else
            if (eventIndex == 1)
            {
                CapsuleEnabled = false;
            }
        }
        /// <summary>
        /// Spawns an Ammo trigger offset by +0.5 on X and Y, and a Health trigger offset by +0.5 on
        /// Y and Z, from the character's position.
        /// </summary>
        protected void DropItems()
        {
            CreateTrigger("Ammo", Position + new TVector3(.5f, .5f, 0));
            CreateTrigger("Health", Position + new TVector3(0, .5f, .5f));
        }
        /// <summary>
        /// Puts the emitter at the character's position raised to the contact height, then moves it
        /// 10% toward the contact point and sets the rate to 1 for OnLoopPlayingState to fade. For
        /// example, position (0,0,0) and contact (1,1.5,0) give the level point (0,1.5,0), and the
        /// emitter lands at (0.1,1.5,0).
        /// </summary>
        protected void EmitBloodParticles(TVector3 contactPoint)
        {
            IParticleEmitter blood = GetParticleEmitter((int)EParticleEmitterId.Blood);
            if (blood != null)
            {
                TVector3 characterPosition = Position;
                characterPosition.Y = contactPoint.Y;

                blood.Position = characterPosition.Lerp(contactPoint, .1f);
                blood.Rate = 1f;
            }
        }
        protected void PlayImpactAnimation()
        {
            // A hit animation starts only when no upper-body animation is active or the current
            // one is past its halfway point, so rapid hits don't restart it every time.
            if (!UpperAnimationIsActive || UpperAnimationTimeRelative > 0.5f)
            {
                PlayAnimation(EAnimationId.Hit, true);
            }
        }
        /// <summary>
        /// Does nothing without an active weapon or when the hand bone transform can't be read.
        /// Otherwise it passes the hand matrix and a world matrix built from the weapon's flash
        /// position and the character's forward vector.
        /// </summary>
        protected override void OnAttachWeapons()
        {
            TMatrix handMatrix = TMatrix.Identity;
            IWeapon weapon = ActiveWeapon;

            if (weapon != null && GetBoneTransform(mHandBoneIndex, ref handMatrix))
            {
                TMatrix world = TMatrix.CreateWorld(weapon.FlashPosition, ForwardVector);
                SetWeaponTransform(handMatrix, world);
            }
        }
        /// <summary>
        /// Returns true only when team play is on and the looked-up character shares this Team.
        /// With team play off, everyone is an opponent, and a null lookup also counts as not on the
        /// team.
        /// </summary>
        public bool IsSameTeam(int otherEntityId)
        {
            if (TeamPlay)
            {
                CCharacter entity = Engine.Logic.API.World.GetEntityAs<CCharacter>(otherEntityId);
                if (entity == null)
                {
                    return false;
                }
                else
                {
                    return entity.Team == Team;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Hits on remote characters, on a dead character, and from teammates in team play are
        /// ignored here. Damage is added before FullDamage is checked, so the hit that fills the
        /// damage switches to Dead instead of playing the hit animation.
        /// </summary>
        protected override void OnBulletImpact(TVector3 contactPoint, int damagePoints, int shooterEntityId, byte shooterOnlineId)
        {
            if (!IsRemote && !IsDead && !IsSameTeam(shooterEntityId))
            {
                EmitBloodParticles(contactPoint);

                IncreaseDamage(damagePoints, true);
                if (FullDamage)
                {
                    SubStateMachine.ChangeState((int)ESubState.Dead);
                }
                else
                {
                    PlayImpactAnimation();
                }
            }
        }
        /// <summary>
        /// Wraps the int overload so that callers can pass an EAnimationId.
        /// </summary>
        protected void PlayAnimation(EAnimationId animId, bool forceRestart)
        {
            PlayAnimation((int)animId, forceRestart);
        }
        /// <summary>
        /// Returns the inverse of the weapon weight, with the weight floored at 0.1 so the speed is
        /// at most 10. Weight 2 gives 0.5, weight 0 gives 10, and no weapon gives 1.
        /// </summary>
        protected float GetAnimationSpeedFromWeapon()
        {
            IWeapon weapon = ActiveWeapon;
            if (weapon == null)
            {
                return 1f;
            }
            else
            {
                return 1f / CMath.Max(0.1f, weapon.Weight);
            }
        }
        #endregion
        #region Fields [private]

        /// <summary>
        /// Looked up once in the constructor from the right-hand bone name and used by
        /// OnAttachWeapons.
        /// </summary>
        private int mHandBoneIndex;
        #endregion
    }
}
