/*
 * Represents on this instance a character that another online instance simulates. Hits on it are
 * not applied here but sent as a damage message to the instance given by CharacterParams.OnlineId,
 * with only blood and an impact animation shown locally. A two-state sub-machine moves from Alive
 * to Dead once FullDamage holds; entering Dead stops movement and lowers the level score. Spawn
 * acts only in Dead and returns the character to Alive. Incoming messages are read on each update,
 * and position messages set the animation speed.
 */
using Engine;
using Engine.Audio;
using Engine.Games;
using Engine.Games.Action;
using Engine.Graphics;
using Engine.Input;
using Engine.Logic;
using Engine.Online;
using Engine.Physics;
using Engine.Xna;
using engine = Engine;
using xna = Microsoft.Xna.Framework;

namespace TaskForce
{
    public class CRemoteCharacter : CGameCharacter
    {
        /// <summary>
        /// Only messages with this code get extra handling here, beyond what the base class does.
        /// </summary>
        private const int kPlayerPositionMessageCode = 308;

        public CRemoteCharacter(CCharacterParams param) : base(param)
        {
            InterpolateModelPosition = true;
            CapsuleCollisionGroupId = TCollisionGroups.Bots;

            // configure local sub-state machine
            SubStateMachine.AddState(
                new TState((int)ESubState.Alive, OnEnterAliveSubState, OnLoopAliveSubState, OnLeaveAliveSubState));
            SubStateMachine.AddState(
                new TState((int)ESubState.Dead, OnEnterDeadSubState, OnLoopDeadSubState, OnLeaveDeadSubState));
        }

        public override void Release()
        {
            base.Release();
        }

        protected override void Restart()
        {
            base.Restart();

            SubStateMachine.End();
        }

        protected override void InitCameras()
        {
            base.InitCameras();
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);

            // Runs after the base update, so messages are read once per frame.
            ReceiveMessages();
        }

        protected override void OnEnterPlayingState()
        {
            base.OnEnterPlayingState();

            // start local state machine
            SubStateMachine.Begin((int)ESubState.Alive);

            // reset player score
            ResetItemCounter();
        }

        protected override int OnLoopPlayingState(TTime elapsed)
        {
            return base.OnLoopPlayingState(elapsed);
        }

        protected override void OnLeavePlayingState()
        {
            base.OnLeavePlayingState();

            // stop local state machine
            SubStateMachine.End();
        }

        protected override void OnEnterFinishedState()
        {
            base.OnEnterFinishedState();
        }

        protected override int OnLoopFinishedState(TTime elapsed)
        {
            return base.OnLoopFinishedState(elapsed);
        }

        private void OnEnterAliveSubState()
        {
        }

        private int OnLoopAliveSubState(TTime elapsed)
        {
            // update sound intensity
            PlaySounds(LinearVelocity.Length);

            // Checked on every loop. The Dead loop never leaves Dead on its own; only Spawn brings
            // the character back to Alive.
            if (FullDamage)
            {
                return (int)ESubState.Dead;
            }

            return (int)ESubState.Alive;
        }

        private void OnLeaveAliveSubState()
        {
        }

        private void OnEnterDeadSubState()
        {
            ResetLinearVelocity();

            // Each death lowers the level score by one step; GetLevelResults later floors the
            // reported score at zero.
            DecreaseLevelScore();
        }

        private int OnLoopDeadSubState(TTime elapsed)
        {
            return (int)ESubState.Dead;
        }

        private void OnLeaveDeadSubState()
        {
        }


        private void ResetItemCounter()
        {
        }

        protected override void OnIncreasedDamage(int points)
        {
            base.OnIncreasedDamage(points);
        }

        protected override void OnBulletImpact(
            TVector3 contactPoint, int damagePoints, int shooterEntityId, byte shooterOnlineId)
        {
            // ignore collisions suffered after death
            // ignore friendly fire
            if (!IsDead && !IsSameTeam(shooterEntityId))
            {
                CPlayerDamageMessage msg = new CPlayerDamageMessage();
                msg.DamagePoints = damagePoints;
                msg.ShooterId = shooterOnlineId;
                msg.ContactPoint = contactPoint;

                // send just to the instance that simulates this character
                SendMessageToPlayer(msg, CharacterParams.OnlineId);

                // show blood at the contact point
                EmitBloodParticles(contactPoint);

                // in addition to that, play an impact animation
                PlayImpactAnimation();
            }
        }

        public override void Spawn(TVector3 position, TVector3 direction)
        {
            // if the player is dead
            if (SubStateMachine.CurrentStateId == (int)ESubState.Dead)
            {
                Position = position;
                ForwardVector = direction;
                SnapOrientation();

                // Interpolation is off for this zero-time update, so the model jumps to the spawn
                // point instead of gliding from where it died. It is switched back on for later
                // movement.
                InterpolateModelPosition = false;
                Update(TTime.Zero);
                InterpolateModelPosition = true;
                Visible = true;
                ClearDamage();

                // switch to alive state
                SubStateMachine.ChangeState((int)ESubState.Alive);
            }
        }


        private void PlaySounds(float velocity)
        {
        }

        protected override void OnMessageReceived(CMessage msg, ISession session)
        {
            base.OnMessageReceived(msg, session);

            if (msg == null)
            {
                return;
            }

            switch (msg.Code)
            {
                case kPlayerPositionMessageCode:
                    CPlayerPositionMessage posMsg = msg as CPlayerPositionMessage;
                    if (posMsg != null)
                    {
                        // adjust movement according to remote weapon
                        float speed = 1.0f;
                        // Movement-type animations (run, walk, turns, stab) take the speed factor
                        // of the current weapon; any other animation id resets the speed to 1.0.
                        if (posMsg.MainAnimationId == (int)EAnimationId.Run
                            || posMsg.MainAnimationId == (int)EAnimationId.Walk
                            || posMsg.MainAnimationId == (int)EAnimationId.TurnLeft
                            || posMsg.MainAnimationId == (int)EAnimationId.TurnRight
                            || posMsg.MainAnimationId == (int)EAnimationId.Stab)
                        {
                            speed = GetAnimationSpeedFromWeapon();
                        }

                        SetAnimationSpeed(speed);
                    }
                    break;
            }
        }

        protected override CLevelResults.TEntry GetLevelResults(bool success)
        {
            CLevelResults.TEntry entry = new CLevelResults.TEntry(Name);
            entry.mTeam = Team;
            // A negative level score is reported as 0.
            entry.mScore = CMath.Max(0, LevelScore);
            return entry;
        }

        public override void OnEnemyKilled()
        {
            // Called on the shooter when a bot dies from its shot (see
            // CBotCharacter.OnBulletImpact), so a remote shooter gains level score for the kill.
            IncreaseLevelScore();
        }
    }
}
