/*
 * Game-specific profile holding the chosen character template, the auto-reload spinner value, the
 * number of unlocked levels and an accumulated online score. The constructor sets defaults:
 * character 0, auto-reload and aiming assistance On, one unlocked level and a score of 0. SaveData
 * and LoadData write and read these four values as 32-bit ints in one fixed order, and both must
 * change together.
 */
using Engine;
using Engine.Games;
using Engine.Games.Action;
using Engine.Input;
using System.IO;
using Engine.Online;

namespace TaskForce
{
    //-------------------------------------------------------------------------------------------------------------------------------    
    public class CProfileData : CCommonProfileData
    {
	//-------------------------------------------------------------------------------------------------------------------------------    
	public int CharacterIndex
	{
		get;
		set;
	}

	//-------------------------------------------------------------------------------------------------------------------------------    
	public int AutoReloading
	{
		get;
		set;
	}

	//-------------------------------------------------------------------------------------------------------------------------------    
	public int UnlockedLevels
	{
		get;
		set;
	}

	//-------------------------------------------------------------------------------------------------------------------------------    
	public int OnlineScore
	{
		get;
		// Changed only by UpdateOnlineScore and LoadData.
		private set;
	}

	//-------------------------------------------------------------------------------------------------------------------------------    
	public CProfileData(string userName) : base(userName)
	{
		// set defaults
		OnlineScore = 0;
		CharacterIndex = 0;
		AutoReloading = (int)ESpinner.On;
		// A new profile starts with one unlocked level.
		UnlockedLevels = 1;

		// aiming assistance on by default
		AimingAssistance = (int)ESpinner.On;
	}
		
	//-------------------------------------------------------------------------------------------------------------------------------    
	public bool AutoReloadingEnabled
	{
		// Any stored value other than On counts as disabled.
		get { return AutoReloading == (int)ESpinner.On; }
	}

	//-------------------------------------------------------------------------------------------------------------------------------    
	public void UpdateOnlineScore(int score)
	{
		// Adds rather than replaces; CLocalCharacter passes scores already clamped at zero.
		OnlineScore += score;
	}

	//-------------------------------------------------------------------------------------------------------------------------------    
	protected override void SaveData(BinaryWriter writer)
	{
		if(writer != null)
		{
			// The order is CharacterIndex, AutoReloading, UnlockedLevels, OnlineScore, 16 bytes in
			// all. LoadData reads the same sequence, so any new field must be appended to both
			// methods in the same place.
			writer.Write(CharacterIndex);
			writer.Write(AutoReloading);
			writer.Write(UnlockedLevels);
			writer.Write(OnlineScore);
		}
        }

	//-------------------------------------------------------------------------------------------------------------------------------    
	protected override void LoadData(BinaryReader reader)
	{
		if(reader != null)
		{
			CharacterIndex = reader.ReadInt32();
			AutoReloading = reader.ReadInt32();
			UnlockedLevels = reader.ReadInt32();
			OnlineScore = reader.ReadInt32();
		}
	}
    }
}
