/*
 * Match setup menu whose open, close and cancel only call the CMatchSetupMenu versions, so its
 * behaviour is the same as that class's.
 */
using Engine.Gui;
using Engine.Input;

namespace TaskForce
{
    public class CSinglePlayerMenu : CMatchSetupMenu
    {
        #region Constructors

        public CSinglePlayerMenu(CLayerParams param) : base(param)
        {
        }
        #endregion
        #region Methods [protected]

        protected override void OnOpen(object param)
        {
            // Base.
            base.OnOpen(param);
        }
        protected override void OnClose(bool closingAllLayers)
        {
            // Base.
            base.OnClose(closingAllLayers);
        }
        protected override void OnCancel(TAction action, EControllerId controllerId)
        {
            // Base.
            base.OnCancel(action, controllerId);
        }
        #endregion
    }
}
