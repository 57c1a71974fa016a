/*
 * Pause layer driven by the game mode passed as its open param. Opening pauses the level. Closing
 * unpauses it and applies profile settings. Quit unpauses, quits the level and closes the layer.
 * mGameMode is held only between open and close.
 */
using Engine;
using Engine.Gui;
using Engine.Games.Action;
using Engine.Input;
using Engine.Audio;

namespace TaskForce
{
    public class CPauseMenu : CMenu
    {
        #region Constructors

        public CPauseMenu(CLayerParams param)
            : base(param)
        {
            mGameMode = null;
        }

        #endregion

        #region CMenu Members

        protected override void OnOpen(object param)
        {
            // Pause game
            mGameMode = param as IGameMode;
            // A param that is not an IGameMode pauses nothing, and Quit then only closes the
            // layer.
            if (mGameMode != null)
            {
                mGameMode.PauseLevel(true);
            }

            RegisterButtonCallback("Quit", OnQuit);

            base.OnOpen(null);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            // Clear all callbacks
            RegisterButtonCallback("Quit", null);

            // Unpause game and apply profile settings
            if (mGameMode != null)
            {
                mGameMode.PauseLevel(false);
                mGameMode.ApplyProfileSettings();
            }

            mGameMode = null;

            base.OnClose(closingAllLayers);
        }

        #endregion

        #region Auxiliary Methods

        private void OnQuit()
        {
            // Cancel level
            if (mGameMode != null)
            {
                mGameMode.PauseLevel(false);
                // Passing false tells the game mode that not all layers are closing. CDemoGameMode
                // then closes its own layer unless a next level starts.
                mGameMode.QuitLevel(false);
            }

            CloseThisLayer();
        }

        #endregion

        #region Member Variables

        private IGameMode mGameMode;

        #endregion
    }
}
