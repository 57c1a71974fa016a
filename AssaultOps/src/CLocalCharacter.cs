/*
 * Player-controlled character that turns stick input into camera-relative movement, facing and
 * animation. It keeps the HUD in sync and drives controller rumble. In online play it sends
 * position, clock, pickup and spawn messages and handles incoming damage and death messages. Its
 * life cycle is a sub state machine with Alive and Dead states. The machine begins in Alive when
 * the playing state is entered and ends when that state is left or the character restarts. The
 * Alive loop switches to Dead once damage is full, and Dead persists until Spawn forces Alive
 * again. Walk reads the mAiming flag left by the latest Aim call.
 */
using System;
using Engine;
using Engine.Games;
using Engine.Games.Action;
using Engine.Input;
using Engine.Logic;
using Engine.Online;
using Engine.Graphics;
using Engine.AI;
using Engine.Physics;
using Engine.Audio;

namespace TaskForce
{
	//-------------------------------------------------------------------------------------------------------------------------------
	public class CLocalCharacter : CGameCharacter
	{
		/// <summary>
		/// Third-person camera group, added as a sub-entity. It supplies the ground-projected look
		/// and right vectors for movement and the frustum tests for bots.
		/// </summary>
		private CPlayerCamera mCamera;
		/// <summary>
		/// Copied from the profile by ApplyProfileSettings; it gates both firing and impact rumble.
		/// </summary>
		private bool mRumbleEnabled;	
		/// <summary>
		/// Comes from the profile's aiming assistance setting; ShowLaserGuide combines it with the
		/// caller's request.
		/// </summary>
		private bool mLaserGuideEnabled;	
		/// <summary>
		/// Written only by Aim. Walk reads it to choose between snapping the facing and strafing,
		/// and it also forbids running.
		/// </summary>
		private bool mAiming;

		//-------------------------------------------------------------------------------------------------------------------------------
		public bool Running { get; set; }

		//-------------------------------------------------------------------------------------------------------------------------------
		public CLocalCharacter(CCharacterParams param) : base(param) 
		{
			// attribs
			Running = true;
			mAiming = false;

			// camera
			mCamera = new CPlayerCamera((int)ESubEntityId.Camera, param.LocalIndex, false);
			AddSubEntity(mCamera);

			// settings
			ApplyProfileSettings();

			// substates
			SubStateMachine.AddState
			(
				new TState(
					(int)ESubState.Alive,
					new TState.EnterCallback(OnEnterAliveSubState),
					new TState.LoopCallback(OnLoopAliveSubState),
					new TState.LeaveCallback(OnLeaveAliveSubState))
			);

			// substates
			SubStateMachine.AddState
			(
				new TState(
					(int)ESubState.Dead,
					new TState.EnterCallback(OnEnterDeadSubState),
					new TState.LoopCallback(OnLoopDeadSubState),
					new TState.LeaveCallback(OnLeaveDeadSubState))
			);
		}


		//-------------------------------------------------------------------------------------------------------------------------------
		public override void Release()
		{
			base.Release();
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public bool IsAlive
		{
			// True only while Alive is the current sub state. Walk, Aim, StopWalking and pickups
			// all depend on this.
			get { return SubStateMachine.CurrentStateId == (int)ESubState.Alive; }
		}
      
		//-------------------------------------------------------------------------------------------------------------------------------
		private CProfileData GetProfileData()
		{
			// Uses this character's own ControllerId, unlike the character manager, which reads
			// controller 0.
			return Engine.Input.API.ControllerManager.GetProfileData<CProfileData>(ControllerId);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void Restart()
		{
			base.Restart();

			// Ending the sub state machine stops the Alive/Dead callbacks until
			// OnEnterPlayingState begins Alive again.
			SubStateMachine.End();
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void InitCameras()
		{
			base.InitCameras();

			// The Target setter only acts while the third-person camera is enabled, so it is set
			// after Activate.
			mCamera.Activate();
			mCamera.Target = Position;  
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void EnableDisplay(bool enable)
		{
			base.EnableDisplay(enable);

			CPlayerDisplay display = Display as CPlayerDisplay;
			if(display != null)
			{
				// Refreshes every HUD element whenever the display is enabled; the time display is
				// reset to a zero TTime.
				display.UpdateWeaponIcon(ActiveWeapon);
				display.UpdateAmmoDisplay(ActiveWeapon);
				display.UpdateTimeDisplay(new TTime());
				display.UpdateScoreDisplay(LevelScore);
				display.UpdateDamageDisplay(Damage, MaxDamage);
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public override void Update(TTime elapsed)
		{
			base.Update(elapsed);

			// Only in online sessions, each update passes the elapsed time to the position and
			// clock broadcasts.
			if(PlayingOnline)
			{
				// send position to remote players
				SendPositionMessageToAllPlayers(elapsed);

				// send clock to remote players
				SendClockMessageToAllPlayers(elapsed, LevelTime);
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnPause(bool pause)
		{
			base.OnPause(pause);

			// Unpausing restores running.
			if(!pause)
			{
				// reset running
				Running = true;
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void ApplyProfileSettings()
		{
			// profile data
			CProfileData profileData = GetProfileData();
			if(profileData != null)
			{
				// Without a profile these fields keep their previous values, which are false for
				// the two bools until a profile is read.
				mRumbleEnabled = profileData.RumbleEnabled;
				mLaserGuideEnabled = profileData.AimingAssistanceEnabled;
				WeaponAutoReloading = profileData.AutoReloadingEnabled;
			}
   		}

      	//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnTrigger(CTrigger trigger) 
		{
			base.OnTrigger(trigger);

			// The base class always sees the trigger. Pickups are ignored while dead or when the
			// trigger is null.
			if(IsAlive && trigger != null)
			{
				switch(trigger.Id)
				{
					case (int)ETriggerId.Ammo:
						// The ammo pickup is disabled, announced to remote players when online,
						// and then adds trigger.ItemAmount clips to every weapon.
						trigger.Disable();

						// pick item
						Engine.Audio.API.SoundPlayer.PlaySound("PickItem");

						if(PlayingOnline)
						{
							// send trigger to remote players
							SendTriggerMessageToAllPlayers(trigger);
						}

						// increase ammo
						AddClipsToAllWeapons(trigger.ItemAmount);  
						break;

					case (int)ETriggerId.Health:
						trigger.Disable();

						// pick item
						Engine.Audio.API.SoundPlayer.PlaySound("PickItem");

						if(PlayingOnline)
						{
							// send trigger to remote players
							SendTriggerMessageToAllPlayers(trigger);
						}

						// increase health
						DecreaseDamage(trigger.ItemAmount);
						
						// After health is restored by ItemAmount, the damage bar is redrawn; the
						// ammo path needs no HUD update here.
						CPlayerDisplay display = Display as CPlayerDisplay;
						if(display != null)
						{
							display.UpdateDamageDisplay(Damage, MaxDamage);
						}
						break;

					// Any other trigger id is left to the base class only.
					default:
						break;
				}
			}
		}

      	//-------------------------------------------------------------------------------------------------------------------------------
		public void ChangeCamera()
		{
			mCamera.ChangeCamera();
		}


      
		//-------------------------------------------------------------------------------------------------------------------------------
		public void ResetCamera()
		{
		}


		//-------------------------------------------------------------------------------------------------------------------------------
		private void ShowLaserGuide(bool show)
		{
			CGun activeGun = ActiveWeapon as CGun;
			if(activeGun != null)
			{
				// The laser shows only when the profile allows it and the caller asks for it.
				// Weapons that are not a CGun are left untouched.
				activeGun.LaserGuideEnabled = mLaserGuideEnabled && show;
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public void Walk(TVector2 direction)
		{
			// Input is ignored entirely, with no velocity or animation change, unless the camera
			// is in third person, a template exists, the level is playing and the character is
			// alive.
			if(mCamera.IsThirdPerson && CharacterTemplate != null && IsPlaying && IsAlive)
			{
				// get camera forward vector (projected on the ground)
				TVector3 cameraForward = mCamera.LookAtVector;
				// Projecting onto the ground keeps camera pitch from slowing movement. A camera
				// looking down 45°, with look vector (0, -0.707, 0.707), becomes (0, 0, 0.707) and
				// normalizes to (0, 0, 1), so a full forward push still gives unit length.
				cameraForward.Y = 0.0f;

				// calculate relative forward vector 
				TVector3 relativeForward = cameraForward.GetNormalized() * direction.Y;

				// get camera right vector (projected on the ground)
				TVector3 cameraRight = mCamera.RightVector;
				cameraRight.Y = 0.0f;

				// calculate relative right vector 
				TVector3 relativeRight = cameraRight.GetNormalized() * direction.X;

				// calculate relative direction
				TVector3 relativeDirection = relativeForward + relativeRight;

				// get length
				float length = relativeDirection.Length;

				// calc walk speed
				EAnimationId animation = EAnimationId.Idle;
				float animSpeed = 1.0f;
				// Running needs the Running flag, no aiming, and a direction length above 0.85.
				// For example, stick (0.6, 0.6) gives about 0.849, so it walks.
				bool run = Running && !mAiming && length > 0.85f;
				// The dead zone is 0.3; below it velocity is reset and Idle plays. While aiming,
				// the facing is kept and angleDiff drives the strafe and backward animations.
				// Otherwise the facing snaps to the movement, angleDiff stays zero and Walk plays.
				if(length > 0.3f)
				{
					// calculate angle difference (player ---> stick direction)
					TAngle angleDiff = new TAngle();

					// normalize stick direction
					relativeDirection.Normalize();

					// look at
					if(mAiming)
					{
						// look at relative direction
						angleDiff = TAngle.GetShortestDistance(Orientation, relativeDirection.AngleXZ);
					}
					else
					{
						// change orientation (snap to stick direction)
						ForwardVector = relativeDirection;
					}

					// set speed
					float speed = run ? CharacterTemplate.RunSpeed : CharacterTemplate.WalkSpeed;

					// get animation speed from weapon (should be 1.0 if the weapon has no slow down)
					animSpeed = GetAnimationSpeedFromWeapon();
					// The unit direction is scaled by the template speed and the weapon factor,
					// which also sets the animation playback rate. For example, a walk speed of 4
					// with a factor of 0.5 moves at 2.
					LinearVelocity = relativeDirection * speed * animSpeed;

					// play walk speed
					animation = run ? EAnimationId.Run : GetWalkAnimation(angleDiff);
				}
				else
				{
					// stop walking
					ResetLinearVelocity();
				}

				// play animation
				PlayAnimation(animation, false);

				// set speed
				SetAnimationSpeed(animSpeed);

				// The laser guide is hidden while running and shown again when walking, idling or
				// aiming.
				ShowLaserGuide(!run);
			}
		}
	
		//-----------------------------------------------------------------------------------------------------------------------
		private EAnimationId GetWalkAnimation(TAngle angleDiff)
		{
			// default
			EAnimationId animation = EAnimationId.Walk;

			// get angle
			float angle = angleDiff.ToDegrees(false); // -180..180
			// The angle runs from -180 to 180. At 135 or more in magnitude the character walks
			// backwards. Strictly between 45 and 135 it strafes by sign, so -90 gives StrafeLeft.
			// Exactly 45 or less keeps Walk.
			float angleAbs = CMath.Abs(angle);

			// backwards
			if(angleAbs >= 135.0f)
			{
				animation = EAnimationId.WalkBackwards;
			}
			// strafing
			else if(angleAbs > 45.0f && angleAbs < 135.0f)
			{
				animation = CMath.Sign(angle) < 0 ? EAnimationId.StrafeLeft : EAnimationId.StrafeRight;
			}
		
			return animation;
		}

		//-----------------------------------------------------------------------------------------------------------------------
		public void StopWalking()
		{
			// Same guards as Walk except the template check.
			if(mCamera.IsThirdPerson && IsPlaying && IsAlive)
			{
				// stop walking
				ResetLinearVelocity();

				// change animation
				PlayAnimation(EAnimationId.Idle, false);
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public void Aim(TVector2 direction)
		{
			// Aiming needs the same guards plus a stick length above 0.85. A smaller push clears
			// mAiming, so Walk snaps the facing to the movement again.
			mAiming = mCamera.IsThirdPerson && IsPlaying && IsAlive && (direction.Length > 0.85f);
			if(mAiming)
			{
				// get orientation vector 
				TVector3 orientation = mCamera.LookAtVector;

				// project orientation on the ground
				orientation.Y = 0.0f;

				// normalize
				orientation = orientation.GetNormalized();

				// project orientation on the ground
				orientation = orientation * direction.Y;

				// get camera right vector (projected on the ground)
				TVector3 cameraRight = mCamera.RightVector;
				cameraRight.Y = 0.0f;

				// calculate relative right vector 
				TVector3 relativeRight = cameraRight.GetNormalized() * direction.X;

				// change orientation
				ForwardVector = (orientation + relativeRight).GetNormalized();
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnWeaponChanged()
		{
			base.OnWeaponChanged();

			// After the base switches weapons, the swap animation plays and the weapon icon and
			// ammo count are redrawn.
			PlayAnimation(EAnimationId.Swap, true);

			CPlayerDisplay display = Display as CPlayerDisplay;
			if(display != null)
			{
				display.UpdateWeaponIcon(ActiveWeapon);
				display.UpdateAmmoDisplay(ActiveWeapon);
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnWeaponReloading()
		{
			PlayAnimation(EAnimationId.Reload, true);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnEnterPlayingState()
		{
			// Each entry into playing resets Running and restarts the sub state machine in Alive,
			// which plays the spawn animation.
			base.OnEnterPlayingState();

			// reset
			Running = true;

			// begin playing sub state
			SubStateMachine.Begin((int)ESubState.Alive);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override int OnLoopPlayingState(TTime elapsed)
		{			
			int state = base.OnLoopPlayingState(elapsed);

			// crosshair & ammo
			CPlayerDisplay display = Display as CPlayerDisplay;
			if(display != null)
			{
				// Crosshair and ammo are redrawn every frame. The time is drawn here only when not
				// an online client; clients get it through SyncClock.
				display.UpdateCrosshair(ActiveWeapon, mCamera.GetCurrentCamera());
				display.UpdateAmmoDisplay(ActiveWeapon);
				if(!PlayingOnlineAsClient)
    			{
					display.UpdateTimeDisplay(LevelTime);
				}
			}

			// Offline only, each bot's InCameraFrustum flag is refreshed every frame from a
			// capsule test without a ray check.
			if(!PlayingOnline)
			{
				// detect enemies in frustum
				DetectEnemies(false);
			}

			// Firing rumble runs only while alive.
			if(SubStateMachine.CurrentStateId == (int)ESubState.Alive)
			{
				// update rumble
				UpdateFiringRumble();
			}
			
			// return next state
			return state;
		}

      	//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnLeavePlayingState()
		{
			base.OnLeavePlayingState();

			// Mirrors OnEnterPlayingState, so the Alive/Dead callbacks stop outside the playing
			// state.
			SubStateMachine.End();
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnEnterFinishedState()
		{
			base.OnEnterFinishedState();

			// A character still alive at the end stops and idles; a dead one keeps its death pose.
			if(IsAlive)
			{
				// play idle
				ResetLinearVelocity();
				PlayAnimation(EAnimationId.Idle, false);
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override int OnLoopFinishedState(TTime elapsed)
		{
			return base.OnLoopFinishedState(elapsed);
		}
      
		//-------------------------------------------------------------------------------------------------------------------------------
		private void OnEnterAliveSubState()
		{
			// spawn animation
			PlayAnimation(EAnimationId.Spawn, false);
     
			// camera position
			mCamera.Target = Position;

			// Entering Alive, including after Spawn clears damage, redraws the damage bar.
			CPlayerDisplay display = Display as CPlayerDisplay;
			if(display != null)
			{
				display.UpdateDamageDisplay(Damage, MaxDamage);
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private int OnLoopAliveSubState(TTime elapsed)
		{
			// length
			float velocity = LinearVelocity.Length;

			// camera position
			mCamera.Target = Position;

			// play sounds
			PlaySounds(velocity);
  
			// check next state
			return FullDamage ? (int)ESubState.Dead : (int)ESubState.Alive;
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private void OnLeaveAliveSubState()
		{
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private void OnEnterDeadSubState()
		{
			// stop moving
			ResetLinearVelocity();

			// stop upper anim
			StopUpperAnimation();

			// play death anim
			PlayAnimation(EAnimationId.Death, false);

			// Dying hides the laser; the animation and velocity were stopped just before.
			ShowLaserGuide(false);

			// Items are dropped only in online play.
			if(PlayingOnline)
			{
				// drop items
				DropItems();
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private int OnLoopDeadSubState(TTime elapsed)
		{
			// return next state
			return (int)ESubState.Dead;
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private void OnLeaveDeadSubState()
		{
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public override void Spawn(TVector3 position, TVector3 direction)
		{
			// Spawn does nothing unless the character is in the Dead sub state. The order matters:
			// position and orientation are set, then a zero-time Update runs, and only then is the
			// character made visible.
			if(SubStateMachine.CurrentStateId == (int)ESubState.Dead)
    		{
				// set xz position (y position depends on the terrain and will be adjusted automatically later)
				Position = position;
				ForwardVector = direction;

				// suppress orientation
				SnapOrientation();

				// force update to the new position so that the outlines will appear at the new location and not 
				// from the previous (without this call the character would "fly" from the o position to the new one)
				Update(new TTime());

				// show again
				Visible = true;
      
				// stop rotating the upper body when spawning again
				StopUpperAnimation();

				// regenerate health
				ClearDamage();

				// reset bullets
				ResetWeapons();

				// select first weapon
				SelectFirstWeapon();

				// set sub state
				SubStateMachine.ChangeState((int)ESubState.Alive);

				// detect enemies outside frustum
				DetectEnemies(true);

				// Remote players are told only after the local respawn is complete.
				if(PlayingOnline)
				{
					// send spawn to remote players
					SendSpawnMessageToAllPlayers(position, direction);
				}
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private void OpenTransitionScreen(string layerName, string text)
		{
			// If the layer does not exist, nothing happens; otherwise its "Text" label is set
			// before the layer opens.
			CLayer layer = Engine.Gui.API.LayerManager.GetLayer(layerName);
			if(layer != null)
			{
				layer.ChangeLabelText("Text", text);
                Engine.Gui.API.LayerManager.OpenLayer(layer, null);
			}
        }

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override bool ObjectiveAchieved
		{
			// Always false for this character.
			get { return false; }
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override CLevelResults.TEntry GetLevelResults(bool success)
		{
			// The score is clamped at zero, so a level score of -3 is recorded as 0.
			CLevelResults.TEntry entry = new CLevelResults.TEntry(Name)
			{
				mTeam = Team,
				mScore = CMath.Max(0, LevelScore),
				mTime = LevelTime
			};
			
			return entry;
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void StoreLevelResultsInProfile(int levelIndex, bool success)
		{
			CProfileData profileData = GetProfileData();
			// Only online play adds to the profile's OnlineScore, and each call adds this level's
			// clamped score.
			if(profileData != null && PlayingOnline)
			{
				profileData.UpdateOnlineScore(CMath.Max(0, LevelScore));
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void SubmitScores(bool success)
		{
			// Nothing is submitted unless PublishScores is set. Online, the accumulated profile
			// OnlineScore replaces the level score. The same value goes to both the global and the
			// local board.
			if(CharacterParams.PublishScores)
			{
				int score = CMath.Max(0, LevelScore);

				if(PlayingOnline)
				{
					// profile data
					CProfileData profileData = GetProfileData();
					if(profileData != null)
					{
						score = profileData.OnlineScore;
					}
				}

				// submit score
				Engine.Games.API.ScoreBoardManager.InsertGlobalScore(CharacterParams.GameModeId, CharacterParams.StageId, Name, score);
				Engine.Games.API.ScoreBoardManager.InsertLocalScore(CharacterParams.GameModeId, CharacterParams.StageId, Name, score);
			}
		}
		
		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnIncreasedDamage(int points)
		{
			base.OnIncreasedDamage(points);

			// The damage bar is skipped once dead, but the impact rumble still plays.
			if(!IsDead)
			{
				CPlayerDisplay display = Display as CPlayerDisplay;
				if(display != null)
				{
					display.UpdateDamageDisplay(Damage, MaxDamage);
				}
			}

			// rumble
			ApplyImpactRumble();
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public override void OnEnemyKilled()
		{
			// score
			IncreaseLevelScore();
			// The HUD score is redrawn after IncreaseLevelScore changes it.
			CPlayerDisplay display = Display as CPlayerDisplay;

			if(display != null)
			{
				display.UpdateScoreDisplay(LevelScore);
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private void PlaySounds(float velocity)
		{
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private void UpdateFiringRumble()
		{
			IWeapon weapon = ActiveWeapon;
			IController controller = Engine.Input.API.ControllerManager.GetController(ControllerId);

			// Drives the right motor at 0.3 for 60 ms. Since this runs each Alive frame while the
			// weapon fires, the timer keeps renewing during sustained fire.
			if(controller != null && mRumbleEnabled && weapon != null && weapon.IsFiring)
			{
				 // rumble when the weapon is firing
				controller.RightMotorVibrationAmount = 0.3f;
				controller.RightMotorVibrationTimer = TTime.FromMilliseconds(60);
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private void ApplyImpactRumble()
		{
			IController controller = Engine.Input.API.ControllerManager.GetController(ControllerId);

			// Each hit drives the left motor at 0.8 for 100 ms when rumble is enabled.
			if(controller != null && mRumbleEnabled)
			{
				 // rumble on impact
				controller.LeftMotorVibrationAmount = 0.8f;
				controller.LeftMotorVibrationTimer = TTime.FromMilliseconds(100);
			}
		}
		
		//-------------------------------------------------------------------------------------------------------------------------------
		private void DetectEnemies(bool forceOutOfFrustum)
		{
			// set other characters visibility
			CArray<TSharedCharacterData> sharedChars = CharacterParams.SharedData;
			int numSharedChars = sharedChars.Size;
			for(int i = 0; i < numSharedChars; ++i)
			{
				// get shared char
				TSharedCharacterData sharedChar = sharedChars.Get(i);
				// Local characters and this character are skipped. Entities that are not a
				// CBotCharacter fail the null check below and are left alone.
				if(!sharedChar.mIsLocal && sharedChar.mEntityId != Id)
				{
					// get character
					CBotCharacter bot = Engine.Logic.API.World.GetEntityAs<CBotCharacter>(sharedChar.mEntityId);
					if(bot != null)
					{
						// With forceOutOfFrustum, as on spawn, every bot is marked outside;
						// otherwise a capsule frustum test without a ray check decides.
						bot.InCameraFrustum = !forceOutOfFrustum
							&& mCamera.CapsuleInFrustum(sharedChar.mPosition, sharedChar.mCapsuleHeight, sharedChar.mCapsuleRadius, false);
					}
				}
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public void SyncTrigger(CTrigger trigger)
		{
			// A null trigger is ignored; otherwise it is only disabled, with no sound, score or
			// message.
			if(trigger != null)
			{
				// disable trigger
				trigger.Disable();
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public void SyncClock(TTime clock)
		{
			// Sets the HUD clock from a given value; OnLoopPlayingState does not overwrite it for
			// online clients.
			CPlayerDisplay display = Display as CPlayerDisplay;
			if(display != null)
			{
				// update time
				display.UpdateTimeDisplay(clock);
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public void OnPlayerDamageMessage(CPlayerDamageMessage msg, CRemoteCharacter shooter)
		{
			// Hits are ignored once damage is full, so a dead character does not announce its
			// death again.
			if(msg != null && !FullDamage)
			{
				// increase damage
				IncreaseDamage(msg.DamagePoints, true);

				// play blood effect
				EmitBloodParticles(msg.ContactPoint);

				// This branch runs only when this hit brought damage to full.
				if(FullDamage)
				{
					// player is now dead, let everyone know about it (will also update the scores on all clients)
					SendPlayerDeadMessageToAllPlayers(msg.ShooterId);

					// get session
					ISession session = Engine.Online.API.SessionManager.Session;
					// Without a session or a named shooter, no notification is shown, but the
					// death is still broadcast and scored.
					IPlayer shooterPlayer = session != null ? session.GetPlayerById(msg.ShooterId) : null;
					string shooterName = shooterPlayer != null ? shooterPlayer.Name : null;
					if(!string.IsNullOrEmpty(shooterName))
					{
						// show notification '# killed you'
						ShowOnlineNotification(shooterName + " killed you", TTime.FromMilliseconds(3000));
					}

					// score
					DecreaseLevelScore();

					CPlayerDisplay display = Display as CPlayerDisplay;
					if(display != null)
					{
						display.UpdateScoreDisplay(LevelScore);
					}

					// Notify the player who shot us, so that it can update its score
					if(shooter != null)
					{
						// The shooter's OnEnemyKilled is also called here.
						shooter.OnEnemyKilled();
					}
				}
				else
				{
					// impact anim
					PlayImpactAnimation();
				}
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public void OnPlayerDeadMessage(CPlayerDeadMessage msg)
		{
			ISession session = Engine.Online.API.SessionManager.Session;
			if(session != null && msg != null)
			{
				// get player that is dead
				IPlayer victim = session.GetPlayerById(msg.VictimId);
				string victimName = victim != null ? victim.Name : null;
				if(!string.IsNullOrEmpty(victimName))
				{
					// If this character is the killer, it gets a notification and a score
					// increase. Otherwise a notification naming the killer and the victim is
					// shown, provided both names are found.
					if(OnlineId == msg.KillerId)
					{
						// show notification 'you killed #'
						ShowOnlineNotification("You killed " + victimName, TTime.FromMilliseconds(3000));

						// score
						IncreaseLevelScore();

						CPlayerDisplay display = Display as CPlayerDisplay;
						if(display != null)
						{
							display.UpdateScoreDisplay(LevelScore);
						}
					}
					else
					{
						// get killer
						IPlayer killer = session.GetPlayerById(msg.KillerId);
						string killerName = killer != null ? killer.Name : null;
						if(!string.IsNullOrEmpty(killerName))
						{
							// show notification '# killed #'
							ShowOnlineNotification(killerName + " killed " + victimName, TTime.FromMilliseconds(3000));
						}
					}
				}
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private enum ESubEntityId
		{
			/// <summary>
			/// Id passed when the camera sub-entity is created.
			/// </summary>
			Camera = 0
		}
	}
}
