/*
 * Every accessor first checks that a third-person camera exists and is enabled. Otherwise it
 * returns a neutral result: a zero position, a look vector of +Z, a right vector of +X, false for
 * frustum tests, and no target change. Activate resets and configures that camera. The frustum
 * tests can add a line-of-sight ray cast from the camera position to the target.
 */
using System;
using Engine;
using Engine.Input;
using Engine.Physics;
using Engine.Logic;
using Engine.Graphics;
using Engine.Games;
using Engine.Games.Action;

namespace TaskForce
{
	/// <summary>
	/// Implements the player camera group built around a third person camera.
	/// </summary>
	public class CPlayerCamera : CCameraGroup
	{		
		//-------------------------------------------------------------------------------------------------------------------------------
		private int mListenerIndex;

		//-------------------------------------------------------------------------------------------------------------------------------
		public CPlayerCamera(int entityId, int localPlayerIndex, bool splitScreen) : base(entityId, localPlayerIndex, splitScreen)
		{
		   // Stored here and applied to the third-person camera in Activate.
		   mListenerIndex = localPlayerIndex;
		}
      
                //-------------------------------------------------------------------------------------------------------------------------------
		public override void Release()
		{
		  base.Release();
		}

		//-------------------------------------------------------------------------------------------------------------------------------
      		public override void Activate()
		{
		  // The base activates first; the third-person camera is configured afterwards.
		  base.Activate();
      
		  // third person cam
		  IThirdPersonCamera thirdPersonCam = GetThirdPersonCamera();
		  if(thirdPersonCam != null)
		  {
				// reset rotation
				thirdPersonCam.ResetRotation();

				// audio listener
				thirdPersonCam.ListenerIndex = mListenerIndex;

				thirdPersonCam.ListenerDistanceFactor = 0.97f;
				thirdPersonCam.AutoUpdatePosition = true;

				// third person cam look up vertically
				thirdPersonCam.LookHorizontal(new TAngle(45, TAngle.EUnits.Degrees), false);
				// Once the rotation is reset, the camera starts turned 45° horizontally and 45°
				// vertically.
				thirdPersonCam.LookVertical(new TAngle(45, TAngle.EUnits.Degrees), false, false);
			}
		}      

      		//-------------------------------------------------------------------------------------------------------------------------------
      		public override void Update(TTime elapsed)
      		{
			base.Update(elapsed);
		}
      
		//-------------------------------------------------------------------------------------------------------------------------------
		public override void ChangeCamera()
		{
			base.ChangeCamera();

			// Runs an update with zero elapsed time right after switching.
			Update(new TTime());
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public bool IsThirdPerson
		{
			get
			{
				// return true if the third person camera was activated
				IThirdPersonCamera thirdPersonCam = GetThirdPersonCamera();
				// CLocalCharacter relies on this to ignore movement and aiming input when the
				// camera is not in third person.
				return thirdPersonCam != null && thirdPersonCam.Enabled;
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
      		public TVector3 Target
      		{
			set
			{
				IThirdPersonCamera thirdPersonCam = GetThirdPersonCamera();
				// Ignored while the camera is disabled. The target is raised by
				// TargetHeightOffset, so position (1, 0, 2) with an offset of 1.5 becomes (1, 1.5,
				// 2).
				if(thirdPersonCam != null && thirdPersonCam.Enabled)
				{
					// change target
					thirdPersonCam.Target = value + new TVector3(0.0f, thirdPersonCam.TargetHeightOffset, 0.0f);
				}
			}
		}
		
		//-------------------------------------------------------------------------------------------------------------------------------
		public TVector3 Position
		{
			get
			{
				// return the third person camera position if it is active
				IThirdPersonCamera thirdPersonCam = GetThirdPersonCamera();
				// When inactive this returns the zero vector, so RayCollision would cast from the
				// world origin.
				return thirdPersonCam != null && thirdPersonCam.Enabled ? thirdPersonCam.Position : new TVector3();
			}
		}
      
		//-------------------------------------------------------------------------------------------------------------------------------
		public TVector3 LookAtVector
		{
			get
			{
				// return the third person camera look at vector if it is active
				IThirdPersonCamera thirdPersonCam = GetThirdPersonCamera();
				// The unit defaults keep the ground-projected movement math in CLocalCharacter
				// producing unit vectors.
				return thirdPersonCam != null && thirdPersonCam.Enabled ? thirdPersonCam.LookAtVector : new TVector3(0.0f, 0.0f, 1.0f);
			}
		}     

		//-------------------------------------------------------------------------------------------------------------------------------
		public TVector3 RightVector
		{
			get
			{
				// return the third person camera right vector if it is active
				IThirdPersonCamera thirdPersonCam = GetThirdPersonCamera();
				return thirdPersonCam != null && thirdPersonCam.Enabled ? thirdPersonCam.RightVector : new TVector3(1.0f, 0.0f, 0.0f);
			}
		}
     
		//-------------------------------------------------------------------------------------------------------------------------------
		public bool SphereInFrustum(TVector3 center, float radius, bool checkRayCollision)
		{
			bool result = false;

			// only when the third person camera is active
			IThirdPersonCamera thirdPersonCam = GetThirdPersonCamera();
			if(thirdPersonCam != null && thirdPersonCam.Enabled)
			{
				// check sphere in frustum
				result = thirdPersonCam.SphereInFrustum(center, radius);

				// A true result means the sphere is inside the frustum and, when requested, that
				// nothing blocks the ray.
				if(result) 
				{
					// check ray collision from camera position to enemy
					if(checkRayCollision)
					{
						result = !RayCollision(center);
					}
				}
			}

			return result;
		}
	
		//-------------------------------------------------------------------------------------------------------------------------------
		public bool CapsuleInFrustum(TVector3 position, float height, float radius, bool checkRayCollision)
		{
			bool result = false;
			
			// only when the third person camera is active
			IThirdPersonCamera thirdPersonCam = GetThirdPersonCamera();
			if(thirdPersonCam != null && thirdPersonCam.Enabled)
			{
				// check capsule in frustum
				result = thirdPersonCam.CapsuleInFrustum(position, height, radius);
				
				if(result) 
				{
					// check ray collision from camera position to enemy (move target to character head)
					if(checkRayCollision)
					{
						// The ray is aimed half the capsule height above the position; a height of
						// 1.8 aims 0.9 higher.
						TVector3 target = position + new TVector3(0.0f, height * 0.5f, 0.0f);
						result = !RayCollision(target);
					}
				}
			}

			return result;
		}
     
		//-------------------------------------------------------------------------------------------------------------------------------
		private bool RayCollision(TVector3 target)
		{
			TVector3 origin = Position;
			// The distance is taken before normalizing, so the ray stops at the target.
			TVector3 direction = target - origin;
			float distance = direction.Length;
			direction.Normalize();

			// True if anything lies between the camera position and the target within that
			// distance.
			return Engine.Physics.API.Simulator.CollisionDetector.RayIntersectsAnything(origin, direction, distance);
		}
	}
}
