/*
 * Skippable splash screen that sets PollActiveControllersOnly on construction and otherwise
 * behaves as its base.
 */
using Engine.Gui;
using Engine.Input;
using Engine.Games;

namespace TaskForce
{
    #region CEpilogueScreen

    public class CEpilogueScreen : CSkippableSplashScreen
    {
        #region Constructors

        public CEpilogueScreen(CLayerParams param)
            : base(param)
        {
            PollActiveControllersOnly = true;
        }

        #endregion
    }

    #endregion
}
