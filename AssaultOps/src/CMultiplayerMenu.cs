/*
 * Menu that leads into multiplayer. Its two options are disabled in the demo version. Either
 * option closes this menu and opens "SessionsScreen" with the XboxLive flag set to match the
 * choice. The online option first requires controller 0 to exist and allow online play, and
 * otherwise opens a dialog instead. Focus callbacks show the help text for the focused button,
 * plus the "FullVersion" window in the demo. Callbacks set in OnOpen are cleared in OnClose.
 */
using Engine;
using Engine.Audio;
using Engine.Games;
using Engine.Games.Action;
using Engine.Games.API;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;
using Engine.Online;
using Engine.Online.API;
using Engine.Physics;
using Engine.Physics.API;
using Engine.Graphics;
using Engine.Graphics.API;

namespace TaskForce
{
    #region CMultiplayerMenu

    public class CMultiplayerMenu : CMenu
    {
        #region Constructors

        public CMultiplayerMenu(CLayerParams param)
            : base(param) { }

        #endregion

        #region CMenu Members

        protected override void OnOpen(object param)
        {
            RegisterButtonCallback("XboxLive", OnPlayXboxLive);
            RegisterButtonCallback("SystemLink", OnPlaySystemLink);

            RegisterFocusCallback("XboxLive", OnXboxLiveFocus);
            RegisterFocusCallback("SystemLink", OnSystemLinkFocus);

            // In the demo version both entries stay disabled, so neither callback can start a
            // session.
            EnableButton("XboxLive", !CPlatform.IsDemoVersion);
            EnableButton("SystemLink", !CPlatform.IsDemoVersion);

            HideWindow("XboxLiveHelp", true);
            HideWindow("SystemLinkHelp", true);
            HideWindow("FullVersion", true);

            // Window states are set before the base open, and the open param is not passed on.
            base.OnOpen(null);

            // Start looking for scoreboards to share with this controller
            ScoreBoardManager.StartSharing();
        }

        protected override void OnClose(bool closingAllLayers)
        {
            // Clear all callbacks
            RegisterButtonCallback("XboxLive", null);
            RegisterButtonCallback("SystemLink", null);

            RegisterFocusCallback("XboxLive", null);
            RegisterFocusCallback("SystemLink", null);

            base.OnClose(closingAllLayers);
        }

        #endregion

        #region Auxiliary Methods

        private void OnPlayXboxLive()
        {
            IController controller = ControllerManager.GetActiveController(0);

            // A missing controller is treated the same as one that cannot play online.
            if (controller != null && controller.CanPlayOnline)
            {
                CloseThisLayer();
                CSessionsMenu.COpenParams sessionOpenParams = new CSessionsMenu.COpenParams()
                {
                    XboxLive = true,
                    JoinInvitedSession = false
                };
                LayerManager.OpenLayer("SessionsScreen", sessionOpenParams);
            }
            else
            {
                LayerManager.OpenLayer("OnlinePlayNotAllowedDialog", null);
            }
        }

        private void OnPlaySystemLink()
        {
            CloseThisLayer();
            CSessionsMenu.COpenParams sessionOpenParams = new CSessionsMenu.COpenParams()
            {
                XboxLive = false,
                JoinInvitedSession = false
            };
            LayerManager.OpenLayer("SessionsScreen", sessionOpenParams);
        }

        private void OnXboxLiveFocus(bool gain)
        {
            HideWindow("XboxLiveHelp", !gain);
            // "FullVersion" shows only while a button has focus in the demo version. Outside the
            // demo, !IsDemoVersion is true and keeps it hidden.
            HideWindow("FullVersion", !gain || (!CPlatform.IsDemoVersion));
        }

        private void OnSystemLinkFocus(bool gain)
        {
            HideWindow("SystemLinkHelp", !gain);
            HideWindow("FullVersion", !gain || (!CPlatform.IsDemoVersion));
        }

        #endregion
    }

    #endregion
}
