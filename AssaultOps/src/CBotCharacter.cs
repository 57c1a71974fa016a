using System;
using Engine;
using Engine.Audio;
using Engine.Games;
using Engine.Games.Action;
using Engine.Graphics;
using Engine.Input;
using Engine.Logic;
using Engine.Physics;
using Engine.Xna;
using engine = Engine;
using xna = Microsoft.Xna.Framework;

namespace TaskForce
{
    /// <summary>
    /// Bot-controlled character. Its own sub-state machine moves it through Patrol, Chase, Search,
    /// UndoChase and Dead, and it always chases the local player's shared data.
    /// </summary>
    public class CBotCharacter : CGameCharacter
    {
        /// <summary>
        /// Positions recorded while chasing, replayed by UndoChase to walk back along the same
        /// route.
        /// </summary>
        private CPositionBuffer mUndoBuffer;
        private TSharedCharacterData mLocalCharacterData;
        /// <summary>
        /// Highest bot entity id, used as the modulus that takes turns between bots for sight
        /// raycasts.
        /// </summary>
        private int mMaxEntityId;
        /// <summary>
        /// Last raycast result of this bot, returned on loops where it is not this bot's turn to
        /// cast.
        /// </summary>
        private bool mPlayerWasInSight;
        private TTime mFiringDelay;
        /// <summary>
        /// Time accumulated since the last shot. A shot fires only once this exceeds mFiringDelay.
        /// </summary>
        private TTime mFiringTime;

        public CBotCharacter(CCharacterParams param)
            : base(param)
        {
            mUndoBuffer = new CPositionBuffer(2.0f);
            mMaxEntityId = 0;
            mPlayerWasInSight = false;

            CapsuleCollisionGroupId = TCollisionGroups.Bots;

            // set default properties
            InCameraFrustum = false;
            WeaponAutoReloading = true;

            // configure initial values according to the level difficulty
            switch (CharacterParams.LevelDifficulty)
            {
                // Easy fires at most every 2000 ms with half max damage. Hard keeps full damage.
                // No case sets mFiringDelay for any other difficulty value.
                case (int)EDifficulty.Easy: mFiringDelay = TTime.FromMilliseconds(2000); ScaleMaxDamage(0.5f); break;
                case (int)EDifficulty.Medium: mFiringDelay = TTime.FromMilliseconds(1000); ScaleMaxDamage(0.75f); break;
                case (int)EDifficulty.Hard: mFiringDelay = TTime.FromMilliseconds(500); break;
            }

            // reset
            Reset();

            // configure local sub-state machine
            SubStateMachine.AddState(
                new TState((int)ESubState.Patrol, OnEnterPatrolSubState, OnLoopPatrolSubState, OnLeavePatrolSubState));
            // States are only registered here; the machine is started with Patrol in
            // OnEnterPlayingState.
            SubStateMachine.AddState(
                new TState((int)ESubState.Chase, OnEnterChaseSubState, OnLoopChaseSubState, OnLeaveChaseSubState));
            SubStateMachine.AddState(
                new TState((int)ESubState.Search, OnEnterSearchSubState, OnLoopSearchSubState, OnLeaveSearchSubState));
            SubStateMachine.AddState(
                new TState((int)ESubState.UndoChase, OnEnterUndoChaseSubState, OnLoopUndoChaseSubState, OnLeaveUndoChaseSubState));
            SubStateMachine.AddState(
                new TState((int)ESubState.Dead, OnEnterDeadSubState, OnLoopDeadSubState, OnLeaveDeadSubState));
        }

        public bool InCameraFrustum
        {
            get;
            set;
        }

        /// <summary>
        /// Hides the bot, rewinds the guide and forgets the chase route. Runs from the constructor
        /// and from Restart.
        /// </summary>
        private void Reset()
        {
            Visible = false;

            IBotGuide botGuide = BotGuide;
            if (botGuide.HasSpline)
            {
                // init guide
                botGuide.ResetToFirstNode();
            }

            // clear undo buffer
            mUndoBuffer.Clear();
        }

        public override void Release()
        {
            base.Release();
        }

        protected override void Restart()
        {
            base.Restart();

            // The sub-state machine is ended so the next OnEnterPlayingState begins it fresh from
            // Patrol.
            SubStateMachine.End();

            Reset();
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        protected override void OnPause(bool pause)
        {
            base.OnPause(pause);
        }

        /// <summary>
        /// Keeps the current forward vector when the path finder has no valid walk direction. Snap
        /// applies the orientation immediately.
        /// </summary>
        private void SetOrientation(bool snap)
        {
            if (PathFinder.ValidWalkDirection)
            {
                ForwardVector = PathFinder.WalkDirection;
                if (snap) SnapOrientation();
            }
        }

        /// <summary>
        /// Does nothing without a character template. Y is zeroed so bots only move horizontally.
        /// Velocity and animation use the same weapon factor, e.g. run speed 6 with weapon weight 2
        /// gives factor 0.5 and velocity 3.
        /// </summary>
        private void Walk(bool run, TVector3 direction)
        {
            if (CharacterTemplate != null)
            {
                // determine linear velocity according to direction
                float speed = run ? CharacterTemplate.RunSpeed : CharacterTemplate.WalkSpeed;
                TVector3 linearVelocity = direction * speed;
                linearVelocity.Y = 0;

                // adjust movement according to weapon
                float animSpeed = GetAnimationSpeedFromWeapon();
                LinearVelocity = linearVelocity * animSpeed;

                // play animation
                EAnimationId animId = run ? EAnimationId.Run : EAnimationId.Walk;
                PlayAnimation(animId, false);

                // set animation speed
                SetAnimationSpeed(animSpeed);
            }
        }

        /// <summary>
        /// Takes the first local entry that is not this bot and stops searching. If none matches,
        /// the previously cached data stays in use.
        /// </summary>
        private void CacheLocalCharacterData()
        {
            bool found = false;
            CArray<TSharedCharacterData> list = CharacterParams.SharedData;
            for (int count = list.Size, i = 0; i < count && !found; i++)
            {
                TSharedCharacterData data = list.Get(i);
                if (data.mIsLocal && data.mEntityId != Id)
                {
                    found = true;
                    mLocalCharacterData = data;
                }
            }
        }

        /// <summary>
        /// Only entries that are neither local nor remote count, so only bots contribute. Returns 0
        /// when there are none.
        /// </summary>
        private int FindMaxEntityId()
        {
            int max = 0;
            CArray<TSharedCharacterData> shCharData = CharacterParams.SharedData;
            for (int count = shCharData.Size, i = 0; i < count; i++)
            {
                TSharedCharacterData data = shCharData.Get(i);
                if (!data.mIsLocal && !data.mIsRemote)
                {
                    max = CMath.Max(max, data.mEntityId);
                }
            }
            return max;
        }

        protected override void OnWeaponChanged()
        {
            base.OnWeaponChanged();

            // play animation
            PlayAnimation(EAnimationId.Swap, true);
        }

        protected override void OnWeaponReloading()
        {
            // play reload animation
            PlayAnimation(EAnimationId.Reload, true);
        }

        /// <summary>
        /// Adds one clip each time the weapon runs out, so bots keep firing indefinitely.
        /// </summary>
        protected override void OnWeaponExhausted(IWeapon weapon)
        {
            // supply clips to weapon
            if (weapon != null)
            {
                weapon.AddClips(1);
            }
        }

        protected override void OnEnterPlayingState()
        {
            base.OnEnterPlayingState();

            PathFinder.StartPoint = Position;
            // Default sight target ahead of the bot; replaced by the next guide node when a spline
            // exists.
            PathFinder.EndPoint = Position + ForwardVector;

            // init guide
            IBotGuide botGuide = BotGuide;
            if (botGuide != null)
            {
                botGuide.SetSpline(CharacterParams);
                if (botGuide.HasSpline)
                {
                    // reset to the node nearest to the character position
                    botGuide.ResetToNearestNode(Position);

                    // explicit navigation
                    // place sight end point at the next node
                    PathFinder.EndPoint = botGuide.Position;
                }
            }

            // disable the default animation
            DefaultAnimationEnabled = false;

            // find maximum entity id
            mMaxEntityId = FindMaxEntityId();

            // set initial direction as key sight
            SetOrientation(true);

            // A zero-time update after orienting and before becoming visible, so the bot is not
            // shown before one update has run.
            Update(TTime.Zero);

            // make visible
            Visible = true;

            // start local state machine
            SubStateMachine.Begin((int)ESubState.Patrol);
        }

        /// <summary>
        /// Start point and player data are refreshed every loop so sight checks and chase targets
        /// follow current positions.
        /// </summary>
        protected override int OnLoopPlayingState(TTime elapsed)
        {
            int finishCode = base.OnLoopPlayingState(elapsed);

            // update start point and the display orientation
            PathFinder.StartPoint = Position;
            SetOrientation(false);

            // cache local character data
            CacheLocalCharacterData();

            return finishCode;
        }

        protected override void OnLeavePlayingState()
        {
            base.OnLeavePlayingState();

            // Read before SubStateMachine.End(), because IsDead depends on the sub-state machine's
            // current state.
            bool wasDead = IsDead;

            // stop local state machine
            SubStateMachine.End();

            // nobody is calling ResetLinearVelocity while this entity is disabled, so we do it now
            ResetLinearVelocity();

            // keep idle animation if this entity goes down gracefully
            if (!wasDead)
            {
                PlayAnimation(EAnimationId.Idle, false);
            }
        }

        protected override void OnEnterFinishedState()
        {
            base.OnEnterFinishedState();
        }

        protected override int OnLoopFinishedState(TTime elapsed)
        {
            // keep idle animation from a previous state
            return base.OnLoopFinishedState(elapsed);
        }

        /// <summary>
        /// Without a guide the end point is the bot's own position. The sight cache is cleared so a
        /// stale result cannot trigger a chase.
        /// </summary>
        private void OnEnterPatrolSubState()
        {
            // init end point
            PathFinder.EndPoint = BotGuide != null ? BotGuide.Position : Position;

            // player couldn't be seen from here
            mPlayerWasInSight = false;
        }

        /// <summary>
        /// Player in sight switches to Chase. With a spline the bot runs along the guide. Nodes
        /// count as reached within two capsule radii, e.g. radius 0.4 gives 0.8. Without a spline
        /// it stands idle.
        /// </summary>
        private int OnLoopPatrolSubState(TTime elapsed)
        {
            ESubState nextState = ESubState.Patrol;

            // try to locate local player
            if (PlayerInSight(ref mLocalCharacterData))
            {
                nextState = ESubState.Chase;
            }
            else
            {
                // patrol
                IBotGuide botGuide = BotGuide;
                if (botGuide != null && botGuide.HasSpline)
                {
                    PathFinder.EndPoint = botGuide.Position;
                    if (PathFinder.ValidWalkDirection)
                    {
                        Walk(true, PathFinder.WalkDirection);
                    }
                    float distance = CapsuleRadius * 2;
                    if (PathFinder.EndPointReached(distance))
                    {
                        AdvanceBotGuide(elapsed, distance);
                    }
                }
                else
                {
                    ResetLinearVelocity();
                    PlayAnimation(EAnimationId.Idle, false);
                }
            }

            return (int)nextState;
        }

        private void OnLeavePatrolSubState()
        {
        }

        /// <summary>
        /// Clearing the timer makes the first shot wait a full firing delay after the player is
        /// spotted.
        /// </summary>
        private void OnEnterChaseSubState()
        {
            PathFinder.EndPoint = mLocalCharacterData.mPosition;
            mFiringTime.Clear();
        }

        /// <summary>
        /// Shots need the timer to strictly exceed the delay, e.g. 1000 ms with 16 ms loops fires
        /// on the 63rd loop (1008 ms).
        /// </summary>
        private int OnLoopChaseSubState(TTime elapsed)
        {
            ESubState nextState = ESubState.Chase;
            mFiringTime += elapsed;

            bool playerInSight = PlayerInSight(ref mLocalCharacterData);
            bool firingInLoop = false;

            if (playerInSight)
            {
                // go for player
                PathFinder.EndPoint = mLocalCharacterData.mPosition;

                // attack only every X milliseconds
                if (!mLocalCharacterData.mIsDead && mFiringTime > mFiringDelay)
                {
                    FireWeapon(false);
                    mFiringTime.Clear();
                    firingInLoop = true;
                }
            }

            // Within attack distance the bot stops; it only leaves Chase for Search once the
            // player is out of sight.
            if (PathFinder.EndPointReached(CharacterParams.BotParams.AttackDistance))
            {
                PlayAnimation(EAnimationId.Idle, false);
                ResetLinearVelocity();

                // if the player is not in sight
                if (!playerInSight)
                {
                    // start looking for player
                    nextState = ESubState.Search;
                }
            }
            else if (PathFinder.ValidWalkDirection)
            {
                // Runs only when the player is out of sight and no shot fired this loop. Only
                // positions reached while moving are buffered for UndoChase.
                Walk(!firingInLoop && !playerInSight, PathFinder.WalkDirection);

                // store position in the undo buffer
                mUndoBuffer.StorePosition(Position);
            }

            return (int)nextState;
        }

        private void OnLeaveChaseSubState()
        {
        }

        private void OnEnterSearchSubState()
        {
            ResetLinearVelocity();
            PlayAnimation(EAnimationId.Idle, false);
        }

        /// <summary>
        /// Stands idle until the player reappears, or until the loop time's whole seconds exceed 4,
        /// then retraces the chase route.
        /// </summary>
        private int OnLoopSearchSubState(TTime elapsed)
        {
            ESubState nextState = ESubState.Search;

            // try to find player
            if (PlayerInSight(ref mLocalCharacterData))
            {
                nextState = ESubState.Chase;
            }
            else if (SubStateMachine.CurrentStateLoopTime.IntSeconds > 4)
            {
                nextState = ESubState.UndoChase;
            }

            return (int)nextState;
        }

        private void OnLeaveSearchSubState()
        {
        }

        /// <summary>
        /// An empty buffer leaves the end point unchanged.
        /// </summary>
        private void OnEnterUndoChaseSubState()
        {
            // set as destination the start of the undo buffer
            TVector3 dest = new TVector3();
            if (mUndoBuffer.RetrievePosition(ref dest))
            {
                PathFinder.EndPoint = dest;
            }
        }

        /// <summary>
        /// Each buffered position counts as reached within one capsule radius. An empty buffer
        /// returns the bot to Patrol.
        /// </summary>
        private int OnLoopUndoChaseSubState(TTime elapsed)
        {
            ESubState nextState = ESubState.UndoChase;

            // chase if player is in signt
            if (PlayerInSight(ref mLocalCharacterData))
            {
                nextState = ESubState.Chase;
            }
            else if (PathFinder.EndPointReached(CapsuleRadius))
            {
                TVector3 dest = new TVector3();
                if (mUndoBuffer.RetrievePosition(ref dest))
                {
                   // move to the next destination
                   PathFinder.EndPoint = dest;
                }
                else
                {
                    // patrol
                    nextState = ESubState.Patrol;
                }
            }
            else
            {
                Walk(true, PathFinder.WalkDirection);
            }

            return (int)nextState;
        }

        private void OnLeaveUndoChaseSubState()
        {
        }

        /// <summary>
        /// Items are dropped once, on entering this state.
        /// </summary>
        private void OnEnterDeadSubState()
        {
            // stop controlling animation with default logic
            DefaultAnimationEnabled = false;

            ResetLinearVelocity();
            StopUpperAnimation();
            PlayAnimation(EAnimationId.Death, false);

            // the entity dropping the items is the enemy which has just died
            DropItems();
        }

        /// <summary>
        /// Stays dead until Spawn changes the state.
        /// </summary>
        private int OnLoopDeadSubState(TTime elapsed)
        {
            return (int)ESubState.Dead;
        }

        private void OnLeaveDeadSubState()
        {
        }

        /// <summary>
        /// Bots take turns raycasting. With mMaxEntityId 3 the modulus is 4, so the bot with
        /// EntityId 2 casts at loop counts 2, 6, 10 and reuses its cached result in between. A dead
        /// player is never in sight and clears the cache.
        /// </summary>
        private bool PlayerInSight(ref TSharedCharacterData playerData)
        {
            bool inSight = false;

            if (playerData.mIsDead)
            {
                mPlayerWasInSight = false;
            }
            else
            {
                int loopCount = (SubStateMachine.CurrentStateLoopCount % (mMaxEntityId + 1));

                // only do it for one bot every time
                if (loopCount == CharacterParams.EntityId)
                {
                    // calculate sight vector
                    TVector3 start = HeadPosition;
                    TVector3 end = playerData.GetHeadPosition(0.65f);
                    TVector3 sightVector = end - start;
                    float sightDistance = sightVector.Length;

                    // make sure the direction is valid
                    // only raycast if the player is in the camera's frustrum
                    if (sightDistance > 0 && InCameraFrustum)
                    {
                        sightVector.Normalize();

                        // use the ray collision detector
                        ICollisionDetector collisionDetector = engine.Physics.API.Simulator.CollisionDetector;
                        // raycast only against scenery
                        collisionDetector.RayCollisionGroupId = TCollisionGroups.Scenery;
                        // player is in sight if the ray intersects absolutely nothing along its way on the scenery collision group
                        inSight = !collisionDetector.RayIntersectsAnything(start, sightVector, sightDistance);
                        // The default ray group is restored so later raycasts are not limited to
                        // scenery.
                        collisionDetector.RayCollisionGroupId = collisionDetector.DefaultRayCollisionGroupId;
                    }

                    mPlayerWasInSight = inSight;
                }
                else
                {
                    // once this bot has determined if the player is in sight or not
                    // there is no need to ray cast anymore in this frame because the same object is seen from the same point of view
                    // by all the bots
                    inSight = mPlayerWasInSight;
                }
            }

            return inSight;
        }

        /// <summary>
        /// Ignored unless the bot is dead. Position and guide are set before orienting, and the
        /// state machine returns to Patrol last.
        /// </summary>
        public override void Spawn(TVector3 position, TVector3 direction)
        {
            // if the bot is dead
            if (SubStateMachine.CurrentStateId == (int)ESubState.Dead)
            {
                Position = position;
                PathFinder.StartPoint = position;
                PathFinder.EndPoint = position + direction;

                // init guide
                IBotGuide botGuide = BotGuide;
                if (botGuide != null && botGuide.HasSpline)
                {
                    // reset to the node nearest to the spawn position
                    botGuide.ResetToNearestNode(position);

                    // explicit navigation
                    // place sight end point at the next node
                    PathFinder.EndPoint = botGuide.Position;
                }

                SetOrientation(true);

                Update(TTime.Zero);

                Visible = true;

                // turn off upper animation
                StopUpperAnimation();

                // play spawning animation
                PlayAnimation(EAnimationId.Spawn, false);

                // Cleared until the frustum flag is set again, so no sight raycast happens right
                // after spawning.
                InCameraFrustum = false;
                mUndoBuffer.Clear();
                ClearDamage();
                ResetWeapons();
                SelectFirstWeapon();


                // switch to alive state
                SubStateMachine.ChangeState((int)ESubState.Patrol);
            }
        }

        /// <summary>
        /// Kill credit is given only on the transition from alive to dead, so later hits on a
        /// corpse never credit anyone. A missing shooter entity gets no credit.
        /// </summary>
        protected override void OnBulletImpact(TVector3 contactPoint, int damagePoints, int shooterEntityId, byte shooterOnlineId)
        {
            // evaluate death before damage
            bool alive = !IsDead;

            // add damage first
            base.OnBulletImpact(contactPoint, damagePoints, shooterEntityId, shooterOnlineId);

            if (alive && IsDead)
            {
                CGameCharacter shooter = engine.Logic.API.World.GetEntityAs<CGameCharacter>(shooterEntityId);
                if (shooter != null)
                {
                    // credit the kill to the shooter
                    shooter.OnEnemyKilled();
                }
            }
        }
    }
}
