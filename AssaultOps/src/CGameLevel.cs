/*
 * Level logic hooked into the base CLevel state machine. At the final loading step it reads
 * spawn-point bone transforms, turns off player and bot collisions with group 3, and disables ammo
 * and health triggers. Each playing-state loop spawns at most one respawning local character, at
 * the spawn point farthest from any live character, and spins every enabled trigger's model. The
 * objective also counts a score limit, which only the host checks when online. Network messages
 * route trigger, damage, death and clock updates to the local character and credit kills to remote
 * ones.
 */
using System;
using Engine;
using Engine.Physics;
using Engine.Games;
using Engine.Games.Action;
using Engine.Audio;
using Engine.Graphics;
using Engine.Gui.API;
using Engine.Physics.API;
using Engine.Graphics.API;
using Engine.Online;
using Engine.Online.API;

namespace TaskForce
{
    public class CGameLevel : CLevel
    {
        #region Constructors

        public CGameLevel(CLevelParams param)
            : base(param)
        {
            // First set level-specific parameters
            mPlayerSpawnPoints = new CArray<TMatrix>();

            SceneManager.FlatShadowsDirection = new TVector3(-0.7f, 0.6f, -0.3f);
        }

        #endregion

        #region Member Variables/Constants

        /// <summary>
        /// World transforms of the spawn points, filled by InitSpawnPoints. When it is empty,
        /// SpawnPlayer never calls Spawn.
        /// </summary>
        private CArray<TMatrix> mPlayerSpawnPoints;

        #endregion

        #region Auxiliary Methods

        private void InitSpawnPoints()
        {
            string[] spawnPointIds = CStringHelper.SplitCommaSeparated(LevelParams.LocalCharacterSpawnPoints, true);
            // A null id list yields no spawn points. Ids whose bone is not found are skipped, so
            // "A,B,C" with no bone for B gives two entries.
            for (int i = 0; (spawnPointIds != null) && (i < spawnPointIds.Length); ++i)
            {
                TMatrix tr = TMatrix.Identity;
                if (GetSceneryModelBoneTransform(spawnPointIds[i], ref tr))
                {
                    mPlayerSpawnPoints.Add(tr);
                }
            }
        }

        #endregion

        #region CLevel Members

        protected override void Restart()
        {
            base.Restart();
        }

        protected override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        protected override void OnFinalLoadingStep()
        {
            // InitSpawnPoints runs after the base step, relying on scenery bones being findable by
            // GetSceneryModelBoneTransform at that point.
            base.OnFinalLoadingStep();

            // Now get the spawn points for the players
            InitSpawnPoints();

            // Disable collisions between players and items
            Simulator.EnableCollisions(TCollisionGroups.Player, 3, false);
            Simulator.EnableCollisions(TCollisionGroups.Bots, 3, false);

            // Disable level triggers at first (mainly avoid item triggers)
            DisableTriggers((int)ETriggerId.Ammo);
            DisableTriggers((int)ETriggerId.Health);
        }

        protected override void OnEnterPlayingState()
        {
            base.OnEnterPlayingState();
        }

        protected override int OnLoopPlayingState(TTime elapsed)
        {
            int charactersCount = this.CharactersCount;
            bool spawningLocalPlayer = false;

            // The loop stops at the first local respawning character, so several waiting
            // characters spawn one per loop. Remote characters are never spawned here.
            for (int i = 0; (i < charactersCount) && !spawningLocalPlayer; ++i)
            {
                CGameCharacter player = GetCharacter(i) as CGameCharacter;
                if ((player != null) && (!player.IsRemote) && (player.IsRespawning))
                {
                    // Spawn player
                    SpawnPlayer(player);
                    spawningLocalPlayer = true;
                }
            }

            // Animate items
            AnimateItems(this.StateMachine.CurrentStateLoopTime);

            return base.OnLoopPlayingState(elapsed);
        }

        protected override bool ObjectiveAchieved
        {
            // Either the base objective or a reached score limit ends the level as achieved.
            get { return base.ObjectiveAchieved || ScoreLimitReached; }
        }

        private bool ScoreLimitReached
        {
            get
            {
                bool scoreLimitReached = false;

                // Online, a client always gets false here. Only a host in a playing session scans
                // the characters, and bots are never counted.
                if (this.IsOnline)
                {
                    // Only hosting player can check for score limit to avoid several different end game
                    // scenarios coming from several computers at once
                    ISession session = SessionManager.Session;
                    if ((session != null) && session.IsPlaying && session.IsHost)
                    {
                        int numPlayers = CharactersCount;
                        for (int i = 0; (i < numPlayers) && !scoreLimitReached; ++i)
                        {
                            CGameCharacter gc = GetCharacter(i) as CGameCharacter;
                            if ((gc != null) && (!gc.IsBot) && (gc.LevelScore >= this.ScoreLimit))
                            {
                                scoreLimitReached = true;
                            }
                        }
                    }
                }
                else
                {
                    // Single player mode
                    CGameCharacter localPlayer = GetLocalCharacter(0) as CGameCharacter;
                    // Example: with ScoreLimit 20, a LevelScore of 20 already counts as reached,
                    // because the test is >=.
                    scoreLimitReached = (localPlayer != null) && (localPlayer.LevelScore >= this.ScoreLimit);
                }

                return scoreLimitReached;
            }
        }

        protected override void OnEnterFinishingState()
        {
            base.OnEnterFinishingState();

            if (this.IsOnline)
            {
                // Only online matches broadcast the match-over message. Single player just
                // finishes locally.
                SendMatchOverMessage();
            }
        }

        protected override void OnEnterResultsState()
        {
            base.OnEnterResultsState();
            // This layer stays open until CDemoGameMode.OnClose closes it.
            LayerManager.OpenLayer("BlackScreen", null);
        }

        #endregion

        #region SpawnPlayer

        /// <summary>
        /// Picks the spawn point whose nearest live character is farthest away. Example: if two
        /// points have nearest characters 5 and 12 units away, the second point wins. Ties keep the
        /// earlier point, since the test is strict.
        /// </summary>
        private void SpawnPlayer(CGameCharacter player)
        {
            // Choose safest spawn point
            TMatrix worldSpawn = TMatrix.Identity;
            int numSpawnPoints = mPlayerSpawnPoints.Size;
            // Starting at -1 lets the first point always win, because distances are never
            // negative. The value only stays -1 when there are no spawn points.
            float maxDistance = -1.0f;

            for (int i = 0; i < numSpawnPoints; ++i)
            {
                TMatrix tr = mPlayerSpawnPoints.Get(i);
                float distToPlayers = GetDistanceToPlayers(tr.Translation);
                if (distToPlayers > maxDistance)
                {
                    maxDistance = distToPlayers;
                    worldSpawn = tr;
                }
            }

            if (maxDistance >= 0)
            {
                // Choose safest spawn point
                TVector3 spawnPoint = worldSpawn.Translation;
                TVector3 spawnDir = worldSpawn.Forward;
                // Zeroing Y before normalizing keeps the character facing horizontally, whatever
                // the bone's pitch.
                spawnDir.Y = 0;
                player.Spawn(spawnPoint, spawnDir.GetNormalized());
            }
        }

        /// <summary>
        /// Returns the distance to the nearest character that is not dead, bots included. With no
        /// live characters it returns CMath.LargeFloat, so every spawn point ties and the first one
        /// is used.
        /// </summary>
        private float GetDistanceToPlayers(TVector3 point)
        {
            float minDist = CMath.LargeFloat;

            int numPlayers = this.CharactersCount;
            for (int i = 0; i < numPlayers; ++i)
            {
                CGameCharacter player = GetCharacter(i) as CGameCharacter;
                if ((player != null) && (!player.IsDead))
                {
                    float dist = (point - player.Position).Length;
                    minDist = CMath.Min(minDist, dist);
                }
            }

            return minDist;
        }

        #endregion

        #region Network Messages

        protected override void OnMessageReceived(CMessage msg, ISession session)
        {
            if (msg != null)
            {
                // Null messages and unlisted codes are dropped without effect.
                switch (msg.Code)
                {
                    case (int)EPredefinedMessage.TriggerActivated:
                        SyncTrigger(msg as CTriggerMessage, session);
                        break;
                    case (int)EPredefinedMessage.PlayerDamage:
                        // When receiving a message with another player's shot damage,
                        // check if the local player is the recipient of the message
                        OnPlayerDamageMessage(msg as CPlayerDamageMessage);
                        break;
                    case (int)EPredefinedMessage.PlayerDead:
                        // When receiving a player dead message, check
                        //  (a) if the local player died (respawn)
                        //  (b) another player was killed (add kill to score)
                        OnPlayerDeadMessage(msg as CPlayerDeadMessage);
                        break;
                    case (int)EPredefinedMessage.Clock:
                        SyncClock(msg as CClockMessage, session);
                        break;
                    default:
                        break;
                }
            }
        }

        private void SyncTrigger(CTriggerMessage msg, ISession session)
        {
            // Triggers sync only while the session is playing. A UniqueId with no matching trigger
            // is ignored.
            if ((msg != null) && (session != null) && (session.IsPlaying))
            {
                // Find the correct trigger
                CTrigger trigger = FindTrigger(msg.UniqueId);

                // Find the local character for this client
                CLocalCharacter player = GetLocalCharacter(0) as CLocalCharacter;
                if ((player != null) && (trigger != null))
                {
                    player.SyncTrigger(trigger);
                }
            }
        }

        private void SyncClock(CClockMessage msg, ISession session)
        {
            // The host ignores clock messages. Only a client in a playing session passes the clock
            // to its local character.
            if ((msg != null) && (session != null) && (!session.IsHost) && (session.IsPlaying))
            {
                // Find the local character for this client
                CLocalCharacter player = GetLocalCharacter(0) as CLocalCharacter;
                if (player != null)
                {
                    player.SyncClock(msg.Clock);
                }
            }
        }

        private void OnPlayerDamageMessage(CPlayerDamageMessage msg)
        {
            CLocalCharacter lc = GetLocalCharacter(0) as CLocalCharacter;
            if (lc != null)
            {
                // rc is null when ShooterId matches no remote character. It is still passed on, so
                // the local character's handler deals with that case.
                CRemoteCharacter rc = GetRemoteCharacter(msg.ShooterId) as CRemoteCharacter;
                lc.OnPlayerDamageMessage(msg, rc);
            }
        }

        /// <summary>
        /// One death message does two jobs: the local character handles it, and a remote killer
        /// gets a kill credited. A killer that is not a remote character is not credited here.
        /// </summary>
        private void OnPlayerDeadMessage(CPlayerDeadMessage msg)
        {
            if (msg != null)
            {
                // Find the local character for this client
                CLocalCharacter lc = GetLocalCharacter(0) as CLocalCharacter;
                if (lc != null)
                {
                    lc.OnPlayerDeadMessage(msg);
                }
                
                // Find the remote character (if it exists)
                CRemoteCharacter rc = GetRemoteCharacter(msg.KillerId) as CRemoteCharacter;
                if (rc != null)
                {
                    rc.OnEnemyKilled();
                }
            }
        }

        #endregion

        #region Items

        private void AnimateItems(TTime loopTime)
        {
            // Get item spin quaternion
            const float spinRate = 45;      // Degrees/sec
            // Example: 2 seconds of loop time at 45 degrees per second gives 90 degrees. Every
            // enabled trigger gets the same heading.
            TAngle angle = new TAngle(loopTime.FloatSeconds * spinRate, TAngle.EUnits.Degrees);
            TVector3 spinDir = angle.GetDirectionXZ();

            int numTriggers = this.TriggersCount;
            for (int i = 0; i < numTriggers; ++i)
            {
                CTrigger trigger = GetTrigger(i);
                // Disabled triggers, such as the ammo and health triggers right after loading,
                // keep their current orientation.
                if ((trigger != null) && (trigger.Enabled))
                {
                    TVector3 pos = trigger.ModelTransform.Translation;
                    // Only the rotation changes. The translation is carried over, so items spin in
                    // place.
                    trigger.ModelTransform = TMatrix.CreateWorld(pos, spinDir);
                }
            }
        }

        #endregion
    }
}
