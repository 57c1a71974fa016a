/*
 * Chooses the character template and the starting transform for each character in a level. The
 * local template index comes from the CharacterIndex of the profile on controller 0, and a remote
 * one comes from the CRemotePlayerProperties stored in the player's CustomData; both fall back to
 * 0. Starting transforms come from the level's comma-separated spawn point names. Each name is
 * looked up as a bone of the arena scenery model, and its heading is flattened to the ground
 * plane.
 */
using Engine;
using Engine.Logic;
using Engine.Games.Action;
using Engine.Games;
using Engine.Audio;
using Engine.Online;
using Engine.Graphics;
using Engine.Input;

namespace TaskForce
{
	//-------------------------------------------------------------------------------------------------------------------------------
	public class CGameCharacterManager : CCharacterManager
	{
		/// <summary>
		/// Parsed once in the constructor and only read afterwards. When it is null or empty,
		/// GetStartingPosition returns the identity matrix for every character.
		/// </summary>
		private string[] mPlayerSpawnPoints;

		//-------------------------------------------------------------------------------------------------------------------------------
		public CGameCharacterManager(CLevelParams param) : base(param) 
		{
			// "PlayerSpawnPoint*" part name alias of model in level
			mPlayerSpawnPoints = CStringHelper.SplitCommaSeparated(param.LocalCharacterSpawnPoints, true);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private CProfileData GetProfileData()
		{
			// Always reads the profile on controller index 0, whichever character is being built.
			return Engine.Input.API.ControllerManager.GetProfileData<CProfileData>(0);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override int GetLocalCharacterTemplateIndex()
		{
			CProfileData profileData = GetProfileData();
			// With no profile loaded the local character uses template 0.
			return profileData != null ? profileData.CharacterIndex : 0;
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override int GetRemoteCharacterTemplateIndex(IPlayer remotePlayer)
		{
			// get remote properties
			CRemotePlayerProperties remoteProps = remotePlayer.CustomData as CRemotePlayerProperties;
			// If CustomData is null or of another type, the remote character also uses template 0.
			return remoteProps != null ? remoteProps.CharacterTemplateIndex : 0;
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override TMatrix GetStartingPosition(CCharacterParams characterParams, int index, int numCharacters, CArena arena)
		{
			// default
			TMatrix result = TMatrix.Identity;
			
			// Without any spawn point names every character starts at the identity transform.
			if(mPlayerSpawnPoints != null && mPlayerSpawnPoints.Length > 0)
			{
				// get current model transform
				TMatrix sceneryMatrix = TMatrix.Identity;

				// use all the spawn points defined (4) 
				index = CMath.Clamp(index, 0, mPlayerSpawnPoints.Length - 1);
				// The index is clamped just above, so with 4 names, characters 4, 5 and onwards
				// all reuse the last name. If the bone lookup fails, the identity matrix is kept.
				if(arena.GetSceneryModelBoneTransform(mPlayerSpawnPoints[index], ref sceneryMatrix))
				{
					// transform relative to the model world transform
					TVector3 pos = sceneryMatrix.Translation;
					TVector3 forward = sceneryMatrix.Forward;
					// Zeroing Y keeps only the horizontal heading. For example, forward (0.6, 0.8,
					// 0) becomes (0.6, 0, 0), which normalizes to (1, 0, 0), so the character
					// stands upright even if the bone is tilted.
					forward.Y = 0.0f;
					result = TMatrix.CreateWorld(pos, forward.GetNormalized());
				}
			}

			return result;
		}
	}
}
