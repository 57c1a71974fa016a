/*
 * Player HUD layer. On open it looks up its child windows by name, and its update methods then
 * write counters straight into the labels' StringBuilder text and position the crosshairs. Each
 * update skips quietly when its window was not found. The crosshair uses the CGun's
 * BulletImpactPoint and IsAimingAtEnemy, which the gun refreshes in its own Update, so it shows
 * the state from the gun's latest update.
 */
using System.Text;
using Engine;
using Engine.Input;
using Engine.Audio;
using Engine.Xna;
using Engine.Games;
using Engine.Games.Action;
using Engine.Gui;
using engine = Engine;
using xna = Microsoft.Xna.Framework;

namespace TaskForce
{
    public class CPlayerDisplay : CCharacterDisplayLayer
    {
        // window that contains the icon of the current weapon
        private CWindow mWeaponIcon;

        // labels containing counters
        private CLabel mAmmoDigits;
        private CLabel mHealthDigits;
        private CLabel mScoreDigits;
        private CLabel mTimeDigits;

        // crosshair
        private CWindow mWhiteCrosshair;
        private CWindow mRedCrosshair;
        /// <summary>
        /// Half the white crosshair's texture size. It is subtracted from the projected point so
        /// the crosshair is centred on the impact point, and it stays zero when that window is
        /// missing.
        /// </summary>
        private TVector2 mCrosshairOffset;

        public CPlayerDisplay(CLayerParams param) : base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);

            mWeaponIcon = GetWindow("Weapon");
            mAmmoDigits = GetWindow("Ammo") as CLabel;
            mHealthDigits = GetWindow("Health") as CLabel;
            mScoreDigits = GetWindow("Score") as CLabel;
            mTimeDigits = GetWindow("Time") as CLabel;
            mWhiteCrosshair = GetWindow("WhiteCrosshair");
            mRedCrosshair = GetWindow("RedCrosshair");

            // crosshair
            HideWindow("WhiteCrosshair", true);
            // Both crosshairs start hidden; UpdateCrosshair decides their visibility afterwards.
            HideWindow("RedCrosshair", true);
            if (mWhiteCrosshair != null)
            {
                mCrosshairOffset = new TVector2(mWhiteCrosshair.TextureWidth / 2, mWhiteCrosshair.TextureHeight / 2);
            }
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        public void UpdateWeaponIcon(IWeapon weapon)
        {
            if (weapon != null && mWeaponIcon != null)
            {
                mWeaponIcon.TextureName = weapon.Icon;
            }
        }

        public void UpdateAmmoDisplay(IWeapon weapon)
        {
            if (weapon != null)
            {
                UpdateDoubleCounterDisplay(mAmmoDigits, weapon.CurrentClipAmmo, weapon.RemainingClipsAmmo);
            }
        }

        public void UpdateScoreDisplay(int current)
        {
            if (mScoreDigits != null)
            {
                // Negative scores are shown as 0.
                int scoreInt = CMath.Max(current, 0);
                CStringHelper.CopyNumberDigitsRightAlign(scoreInt, mScoreDigits.Text, 0, false);
            }
        }

        public void UpdateTimeDisplay(TTime time)
        {
            if (mTimeDigits != null)
            {
                StringBuilder sb = mTimeDigits.Text;
                // Writes the stopwatch text from index 0, then blanks everything from index 5
                // onward, so only the first five characters remain.
                time.GetAsStopWatch(sb, 0);
                // clean extra digits
                CStringHelper.FillString(' ', sb, 5);
            }
        }

        public void UpdateDamageDisplay(int damage, int maxDamage)
        {
            // The maxDamage guard prevents division by zero.
            if (mHealthDigits != null && maxDamage > 0)
            {
                // Example: damage 30 of 120 gives 3000 / 120 = 25, so the label reads "75%". The
                // clamp keeps damage above the maximum, or negative damage, between 0% and 100%
                // health.
                int percentageInt = CMath.Clamp(damage * 100 / maxDamage, 0, 100);

                int pos = 0;
                StringBuilder sb = mHealthDigits.Text;
                CStringHelper.CopyNumberDigitsLeftAlign(100 - percentageInt, sb, ref pos);
                // The '%' sign is added only when the label's text buffer still has room.
                if (pos < sb.Length)
                {
                    sb[pos++] = '%';
                }
                // clean extra digits
                CStringHelper.FillString(' ', sb, pos);
            }
        }

        public void UpdateCrosshair(IWeapon weapon, ICamera cam)
        {
            CGun gun = weapon as CGun;
            // Weapons that are not a CGun leave both crosshairs exactly as they were.
            if (gun != null && cam != null)
            {
                // calculate new position
                xna.Vector2 pos = (cam.Project3dTo2d(gun.BulletImpactPoint) - mCrosshairOffset).ToXnaVector2();

                // Shown only with the laser guide on and the gun firing or ready; IsAimingAtEnemy
                // then picks red or white, so at most one crosshair is visible.
                bool visibility = gun.LaserGuideEnabled && (gun.IsFiring || gun.IsReady);

                if (mWhiteCrosshair != null)
                {
                    mWhiteCrosshair.Position = pos;
                    mWhiteCrosshair.Visible = visibility && !gun.IsAimingAtEnemy;
                }
                if (mRedCrosshair != null)
                {
                    mRedCrosshair.Position = pos;
                    mRedCrosshair.Visible = visibility && gun.IsAimingAtEnemy;
                }
            }
        }
    }
}
