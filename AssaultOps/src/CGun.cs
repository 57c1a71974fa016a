/*
 * A weapon that, for player-owned guns, raycasts the bullet impact point on each update while
 * firing or ready, draws a laser line to it and records whether the aim rests on a non-teammate;
 * CPlayerDisplay.UpdateCrosshair reads that point and flag. Scenery hits restart a smoke emitter
 * at the contact point at full rate, and Update fades it by 2 per second. Around each shot,
 * collisions between the owner's group (Player or Bots) and Bullets are switched off, then back
 * on, so BeforeShootBullet and AfterShootBullet must bracket the shot in that order.
 */
using Engine;
using Engine.Audio;
using Engine.Online;
using Engine.Graphics;
using Engine.Games;
using Engine.Games.Action;
using Engine.Logic;
using Engine.Input;
using Engine.Physics;
using Engine.Xna;
using engine = Engine;
using xna = Microsoft.Xna.Framework;

namespace TaskForce
{
    public class CGun : CWeapon
    {
        private bool mSingleShot;
        /// <summary>
        /// Stays null when the weapon params carry no custom properties; every use checks for null
        /// first. Its Rate serves as smoke intensity in the range 0 to 1.
        /// </summary>
        private IParticleEmitter mSmoke;

        public CGun(int entityId, CWeaponParams param)
            : base(entityId, param)
        {
            AngleAnimationEnabled = false;
            IsAimingAtEnemy = false;

            // parse custom properties
            CPropertyParser propertyParser = param.GetCustomProperties();
            if (propertyParser != null)
            {
                // particle system resources
                string smokeParticleSystemName = propertyParser.GetStringProperty("SmokeParticleSystem");
                mSmoke = engine.Graphics.API.SceneManager.CreateParticleEmitter(smokeParticleSystemName, new TVector3());
            }

            // single shot weapon ?
            mSingleShot = param.SingleShot;
        }

        /// <summary>
        /// Gates only the idle red line and crosshair visibility; the white firing tracer is drawn
        /// whether or not this is set.
        /// </summary>
        public bool LaserGuideEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Written only by DrawLaserGuide, so it refreshes only for player-owned guns that are
        /// firing or ready, and otherwise keeps its last value.
        /// </summary>
        public TVector3 BulletImpactPoint
        {
            get;
            private set;
        }

        /// <summary>
        /// Cleared at the start of every Update before the laser guide can set it, so it describes
        /// the current frame only.
        /// </summary>
        public bool IsAimingAtEnemy
        {
            get;
            private set;
        }

        public override void Release()
        {
            // before releasing, prevent this particle sytem from being attached to any scene node
            if (mSmoke != null)
            {
                mSmoke.Rate = 0;
                mSmoke = null;
            }

            base.Release();
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);

            // clear flags
            IsAimingAtEnemy = false;

            // draw laser guide
            bool firing = IsFiring;
            if(OwnerType == CCharacterParams.EOwner.Player)
            {
                if (firing || IsReady)
                {
                    DrawLaserGuide(firing);
                }
            }

            // update smoke intensity
            const float kDecayFactor = 2.0f;
            // Worked example: with Rate 1.0 and a 0.1 s frame, decay is 0.2 and Rate becomes 0.8,
            // so the smoke dies out after 0.5 s. The clamp keeps Rate from going below zero.
            if (mSmoke != null && mSmoke.Rate > 0.0f)
            {
                float decay = kDecayFactor * elapsed.FloatSeconds;
                mSmoke.Rate = CMath.Clamp(mSmoke.Rate - decay, 0.0f, 1.0f);
            }
        }

        protected override void OnEnterFiringState()
        {
            base.OnEnterFiringState();
        }

        protected override int OnLoopFiringState(TTime elapsed)
        {
            return base.OnLoopFiringState(elapsed);
        }

        protected override void OnLeaveFiringState()
        {
            base.OnLeaveFiringState();
        }

        protected override void BeforeShootBullet()
        {
            if (OwnerType == CCharacterParams.EOwner.Player)
            {
                // Excludes the shooter's own group from bullet collisions so the shot does not hit
                // the characters of that group.
                engine.Physics.API.Simulator.EnableCollisions(TCollisionGroups.Player, TCollisionGroups.Bullets, false);
            }
            else if (OwnerType == CCharacterParams.EOwner.Bot)
            {
                engine.Physics.API.Simulator.EnableCollisions(TCollisionGroups.Bots, TCollisionGroups.Bullets, false);
            }
        }

        /// <summary>
        /// Restores the collisions that BeforeShootBullet switched off; if this step is skipped,
        /// that group can no longer be hit by bullets.
        /// </summary>
        protected override void AfterShootBullet()
        {
            if (OwnerType == CCharacterParams.EOwner.Player)
            {
                engine.Physics.API.Simulator.EnableCollisions(TCollisionGroups.Player, TCollisionGroups.Bullets, true);
            }
            else if (OwnerType == CCharacterParams.EOwner.Bot)
            {
                engine.Physics.API.Simulator.EnableCollisions(TCollisionGroups.Bots, TCollisionGroups.Bullets, true);
            }
        }

        protected override void OnSceneryBulletImpact(TVector3 contactPoint)
        {
            // emit smoke
            if (mSmoke != null)
            {
                mSmoke.Position = contactPoint;
                // A new scenery hit moves the single emitter and resets it to full rate, so each
                // gun shows only one smoke plume at a time.
                mSmoke.Rate = 1.0f;
            }
        }

        private void DrawLaserGuide(bool firing)
        {
            // only draw a laser guide for the player's gun

            // detect impact contact point
            TVector3 rayOrigin = BulletRayOrigin;
            ICollisionData impactCollData = null;
            // impactCollData is filled with the body that was hit, if any, and stays null
            // otherwise.
            BulletImpactPoint = DetectBulletImpact(ref impactCollData);

            TVector3 endPoint = BulletImpactPoint;

            // draw laser guide
            TColor initColor = firing ? new TColor(1, 1, 1, 0) : new TColor(1, 0, 0, 0.4f);
            // When firing, the tracer fades from transparent at its origin to 0.7 alpha at the
            // target; when idle, it is a uniform red at 0.4 alpha.
            TColor endColor = firing ? new TColor(1, 1, 1, 0.7f) : new TColor(1, 0, 0, 0.4f);
            if (firing)
            {
                TVector3 gap = endPoint - rayOrigin;
                // A zero gap cannot be normalized, so no tracer is drawn when the impact point
                // equals the ray origin.
                if (!gap.IsZero)
                {
                    TVector3 gapDir = gap.GetNormalized();
                    // Crossing with the up axis gives a horizontal sideways axis; the random
                    // factor lies in [-0.5, 0.5). For a factor of 0.4, the origin moves a quarter
                    // of the way to the target plus 0.02 sideways, and the end moves 0.06. A
                    // vertical gap gives a zero axis and no jitter.
                    TVector3 randAxis = gapDir.Cross(new TVector3(0, 1, 0));
                    TVector3 randLeap = randAxis * (CMath.GetRandomFloat() - 0.5f);
                    rayOrigin = rayOrigin + gap * 0.25f + randLeap * 0.05f;
                    endPoint = endPoint + randLeap * 0.15f;
                    engine.Graphics.API.SceneManager.DrawLine(rayOrigin, endPoint, initColor, endColor);
                }
            }
            else if (LaserGuideEnabled)
            {
                engine.Graphics.API.SceneManager.DrawLine(rayOrigin, endPoint, initColor, endColor);
            }

            // Only character-controller bodies count as targets, so aiming at scenery leaves
            // IsAimingAtEnemy false.
            if (impactCollData != null && impactCollData.IsCharacterController)
            {
                CCharacter impactChar = engine.Logic.API.World.GetEntityAs<CCharacter>(impactCollData.BodyId);
                CGameCharacter owner = engine.Logic.API.World.GetEntityAs<CGameCharacter>(OwnerEntityId);
                // Counts as same team only when both entities resolve and the owner plays in
                // teams; if a lookup fails or team play is off, the target is treated as an enemy.
                bool sameTeam = impactChar != null && owner != null && owner.TeamPlay && impactChar.Team == owner.Team;

                // update aiming target
                IsAimingAtEnemy = !sameTeam;
            }
        }
    }
}
