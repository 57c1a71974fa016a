using Engine;
using Engine.Graphics;
using Engine.Gui;
using Engine.Games;
using Engine.Games.Action;
using Engine.Input;
using Engine.Logic;
using Engine.Online;
using Engine.AI;

namespace TaskForce
{
	//-------------------------------------------------------------------------------------------------------------------------------
	public class CSessionsScreen : CSessionsMenu
	{
		//-------------------------------------------------------------------------------------------------------------------------------
      	public CSessionsScreen(CLayerParams param) : base(param)
		{
			// setup
			ScrollingDelay = TTime.FromMilliseconds(150);
			
			XboxLiveTitleLabel = "XboxLiveTitle";
			SystemLinkTitleLabel = "SystemLinkTitle";
			StatusLabel = "Status";
			// The minimum row width is 36 characters. The name is left-aligned and padded to 16,
			// and the last two columns are right-aligned to 4 and 7.
			SessionInfoFormat = "{0,-16}  {1,1}/{2,1}  {3,4}  {4,7}";

			MaxPlayers = 8;
			MaxLocalPlayers = 1;
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnOpen(object param)
		{
			base.OnOpen(param);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		protected override void OnClose(bool closingAllLayers) 
		{
 			base.OnClose(closingAllLayers);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		public override void Update(TTime elapsed)
		{
			base.Update(elapsed);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns the class that will proceses session events while playing in an online session.
		/// </summary>
		protected override ISessionEventHandler SessionEventHandler
		{
			get
			{
                // The "as" cast yields null if the layer is absent or is not a
                // CMultiplayerGameMode, so callers must handle a null handler.
                return Engine.Gui.API.LayerManager.GetLayer("MultiplayerGameMode") as CMultiplayerGameMode;
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// Open the layer after the session is created or joined, the layer should eventually call JoinGameMode() or CreateGameMode()
		/// when the game mode is shared between all the players in the session.
		/// </summary>
		protected override void OpenOnlineGameModeLayer()
		{
            // The layer name must match the one looked up in SessionEventHandler, or session
            // events go unhandled.
            Engine.Gui.API.LayerManager.OpenLayer("MultiplayerGameMode", null);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// Used to notify the user that the version the he is playing (REVISION text constant) does not match 
		/// the version of the session that he is playing (received via XML) and should be upgraded.
		/// </summary>
		/// <param name="olderVersion">True if the version of the session is older that the version of the game.</param>
		protected override void OpenVersionMismatchDialog(bool olderVersion)
		{
            Engine.Gui.API.LayerManager.OpenLayer(olderVersion ? "OlderVersionDialog" : "NewerVersionDialog", null);
		}

		//-------------------------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// Window helpers
		/// </summary>
		protected override void ShowUpArrow(bool show)
		{
			// HideWindow takes a hide flag, so the show argument is inverted.
			HideWindow("UpArrow", !show);
		}

		protected override void ShowDownArrow(bool show)
		{
			HideWindow("DownArrow", !show);
		}

		protected override void ShowButtons(bool show)
		{
			// Join is only usable when an entry has focus, so it stays hidden whenever focus is
			// not shown, even if the other buttons are visible.
			HideWindow("Join", !show || !ShowFocus);
			HideWindow("Back", !show);
			HideWindow("Host", !show);
			HideWindow("Refresh", !show);

			// button hints
			HideWindow("ABXYButtons", !show || !ShowFocus);
			// Exactly one hint set is visible while buttons show: ABXYButtons with focus and
			// BXYButtons without it. Both are hidden when show is false.
			HideWindow("BXYButtons", !show || ShowFocus);
		}
	}
}
