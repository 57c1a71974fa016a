/*
 * Main menu layer that shows the purchase-related windows only in the demo version. Opening
 * registers the Unlock callback and sets window visibility before the base open; closing clears
 * the callback. Unlock opens the platform marketplace for the first active controller if it can
 * purchase, and otherwise opens a purchase-not-allowed dialog. After a purchase, the demo-only
 * windows are hidden, focus is cleared and reset, and a confirmation dialog opens.
 */
using Engine;
using Engine.Animation;
using Engine.Audio;
using Engine.Graphics;
using Engine.Gui;
using Engine.Input;
using Engine.Logic;
using Engine.Physics;

namespace TaskForce
{
    public class CMainMenu : CMenu
    {
        #region Methods [internal]

        public CMainMenu(CLayerParams param) : base(param)
        {
        }
        #endregion
        #region Methods [private]

        /// <summary>
        /// True shows Unlock, HelpPanel and FullVersion; false hides all three.
        /// </summary>
        private void ShowAvailableButtons(bool demo)
        {
            HideWindow("Unlock", !demo);
            HideWindow("HelpPanel", !demo);
            HideWindow("FullVersion", !demo);
        }
        #endregion
        #region Methods [protected]

        protected override void OnOpen(object param)
        {
            // Register callbacks.
            RegisterButtonCallback("Unlock", OnUnlock);

            // Deal with free version, if applicable.
            bool isDemoVersion = CPlatform.IsDemoVersion;

            ShowAvailableButtons(isDemoVersion);

            // Base.
            base.OnOpen(null);
        }
        protected override void OnClose(bool closingAllLayers)
        {
            // Unregister callbacks.
            RegisterButtonCallback("Unlock", null);

            // Base.
            base.OnClose(closingAllLayers);
        }
        #endregion
        #region Methods [public]

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }
        #endregion
        #region Event callbacks [private]

        private void OnUnlock()
        {
            // Only controller slot 0 is checked. A null controller, or one that can't purchase,
            // leads to the not-allowed dialog.
            IController controller = Engine.Input.API.ControllerManager.GetActiveController(0);
            if (controller != null && controller.CanPurchase)
            {
                // Show the marketplace to purchase the full version.
                CPlatform.ShowMarketplaceDialog(controller.PlayerIndex);
            }
            else
            {
                Engine.Gui.API.LayerManager.OpenLayer("PurchaseNotAllowedDialog", null);
            }
        }
        #endregion
        #region Event handlers [protected]

        protected override void OnGamePurchased()
        {
            // Base.
            base.OnGamePurchased();

            // Show appropriate buttons.
            ShowAvailableButtons(false);

            // Update gui to display new options immediately.
            ClearFocus();
            ResetFocus();

            // Display a one-time message to the user, informing about the purchase.
            Engine.Gui.API.LayerManager.OpenLayer("PurchaseConfirmationDialog", null);
        }
        #endregion
    }
}
