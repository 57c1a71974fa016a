/*
 * Options menu that binds five spinners to handlers when it opens and unbinds them with null when
 * it closes. Registration happens before base.OnOpen and removal before base.OnClose, so the
 * handlers are in place for whatever the base does while opening. The handlers shown work in two
 * modes. When CopyFromProfile is set, they copy the profile value into the spinner. Otherwise they
 * write the spinner value into the profile and set SaveChanges.
 */
using Engine;
using Engine.Games;
using Engine.Games.Action;
using Engine.Graphics;
using Engine.Gui;
using Engine.Audio;

namespace TaskForce
{
	 //-------------------------------------------------------------------------------------------------------------------------------
	public class COptionsScreen : COptionsMenu
	{
		//-------------------------------------------------------------------------------------------------------------------------------
      	public COptionsScreen(CLayerParams param) : base(param) {}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnOpen(object param) 
		{
			RegisterSpinnerCallback("MusicVolume", new CSpinner.Callback(OnMusicVolume));			
			RegisterSpinnerCallback("SoundVolume", new CSpinner.Callback(OnSoundVolume));
			RegisterSpinnerCallback("AutoReload", new CSpinner.Callback(OnAutoReload));			
			RegisterSpinnerCallback("AimingAssistance", new CSpinner.Callback(OnAimingAssistance));
			RegisterSpinnerCallback("Rumble", new CSpinner.Callback(OnRumbleEnabled));

			base.OnOpen(param);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnClose(bool closingAllLayers)
		{
			// Passing null clears each binding before the base closes the layer.
			RegisterSpinnerCallback("MusicVolume", null);			
			RegisterSpinnerCallback("SoundVolume", null);
			RegisterSpinnerCallback("AutoReload", null);			
			RegisterSpinnerCallback("AimingAssistance", null);
			RegisterSpinnerCallback("Rumble", null);
			
			base.OnClose(closingAllLayers);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		private void OnAutoReload(CSpinner spinner, int spinnerValue)
		{
			// get profile data
			CProfileData profileData = GetProfileData() as CProfileData;
			if(profileData != null)
			{
				// In copy mode the spinner index is set from the stored value, and SaveChanges is
				// left unchanged.
				if(CopyFromProfile)
				{
					spinner.CurrentIndex = profileData.AutoReloading;
				}
				else
				{
					profileData.AutoReloading = spinnerValue;
					// Marks the profile as changed, so the new auto-reload value can be saved.
					SaveChanges = true;
				}
			}
		}
		
		//-------------------------------------------------------------------------------------------------------------------------------
		private void OnAimingAssistance(CSpinner spinner, int spinnerValue)
		{
			// get profile data
			CCommonProfileData profileData = GetProfileData();
			if(profileData != null)
			{
				if(CopyFromProfile)
				{
					// CLocalCharacter later reads this setting through AimingAssistanceEnabled
					// when it applies profile settings.
					spinner.CurrentIndex = profileData.AimingAssistance;
				}
				else
				{
					profileData.AimingAssistance = spinnerValue;
					SaveChanges = true;
				}
			}
		}
	}
}
