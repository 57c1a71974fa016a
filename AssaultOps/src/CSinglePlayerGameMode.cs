/*
 * Offline game mode whose parent menu is MainMenu. When it opens, and again after a level is quit
 * unless all layers are closing, it opens the SinglePlayerMenu layer with itself as the parameter,
 * which CMatchSetupMenu then takes as its IGameMode.
 */
using Engine;
using Engine.Gui;
using Engine.Input;
using Engine.Audio;

namespace TaskForce
{
    public class CSinglePlayerGameMode : CGameMode
    {
        public CSinglePlayerGameMode(CLayerParams param) : base(param)
        {
            // Base.
            IsOnlineMode = false;

            // Main menu is parent of this layer.
            ParentMenuName = "MainMenu";
        }
        #region Properties [private]

        private CProfileData GetProfileData()
        {
            return Engine.Input.API.ControllerManager.GetProfileData<CProfileData>(0);
        }
        /// <summary>
        /// Looked up by name on every access; the cast gives null if that layer is not a
        /// CMatchSetupMenu.
        /// </summary>
        private CMatchSetupMenu MatchSetupMenu
        {
            get
            {
                return Engine.Gui.API.LayerManager.GetLayer("SinglePlayerMenu") as CMatchSetupMenu;
            }
        }
        #endregion
        #region Methods [protected]

        protected override void OnOpen(object param)
        {
            // Base.
            base.OnOpen(param);

            Engine.Gui.API.LayerManager.OpenLayer(MatchSetupMenu, this);
        }
        protected override void OnClose(bool closingAllLayers)
        {
            // Base.
            base.OnClose(closingAllLayers);
        }
        #endregion
        #region Methods [public]

        public override void Update(TTime elapsed)
        {
            // Base.
            base.Update(elapsed);
        }
        public override void QuitLevel(bool closingAllLayers)
        {
            // Base.
            base.QuitLevel(closingAllLayers);

            // Close black screen.
            Engine.Gui.API.LayerManager.CloseLayer("BlackScreen");

            // Returns to the setup menu only when this quit is not part of closing every layer.
            if (!closingAllLayers)
            {
                Engine.Gui.API.LayerManager.OpenLayer(MatchSetupMenu, this);
            }
        }
        #endregion
    }
}
