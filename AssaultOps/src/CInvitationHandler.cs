/*
 * Handles an accepted invitation by closing every open GUI layer and then opening the
 * "SessionsScreen" layer with parameters that ask it to join the invited session.
 */
using Engine.Audio;
using Engine.Games;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Input;
using Engine.Online;
using Engine.Xna;
using engine = Engine;

namespace TaskForce
{
    public class CInvitationHandler : IInvitationHandler
    {
        public void OnInvitationAccepted()
        {
            // hide all layers
            engine.Gui.API.LayerManager.CloseAllLayers();

            // create params
            CSessionsMenu.COpenParams sessionsMenuParams = new CSessionsMenu.COpenParams { XboxLive = true, JoinInvitedSession = true };

            // show sessions menu with the proper params
            engine.Gui.API.LayerManager.OpenLayer("SessionsScreen", sessionsMenuParams);
        }
    }
}
