/*
 * Match setup menu that forwards button and spinner choices to an IGameMode passed as the open
 * parameter. Opening registers the callbacks and sets which windows show; closing unregisters them
 * and drops the game mode. Without a game mode, the callbacks skip the game-mode calls, but
 * StartMatch still closes the layer. The character setup screen opens as a separate layer, and
 * Update watches for it to close so that OnCloseCharacterSetupMenu runs once afterward.
 */
using Engine;
using Engine.Gui;
using Engine.Input;
using Engine.Games.Action;

namespace TaskForce
{
    public class CMatchSetupMenu : CMenu
    {
        #region Constructors [internal]
    
        public CMatchSetupMenu(CLayerParams param) : base(param)
        {
            GameMode = null;
        }
        #endregion
        #region Methods [protected]

        protected override void OnOpen(object param)
        {
            // Register callbacks.
            RegisterButtonCallback("StartMatch", OnStartMatch);
            RegisterButtonCallback("CharacterSetup", OnOpenCharacterSetupMenu);
            RegisterSpinnerCallback("Difficulty", OnDifficultySelection);
            RegisterSpinnerCallback("TimeLimit", OnTimeLimitSelection);
            RegisterSpinnerCallback("ScoreLimit", OnScoreLimitSelection);

            // Initialize chosen controls.
            CharacterSetupScreenIsOpen = false;
            
            // A parameter that is not an IGameMode leaves GameMode null. The setup screen name is
            // assigned only when a game mode is given.
            GameMode = param as IGameMode;

            if (null != GameMode)
            {
                mCharacterSetupMenuName = "CharacterSetupScreen";
            }
            // Start and Difficulty stay visible; JoinMatch, SessionType and MatchType are hidden
            // in this menu.
            HideWindow("StartMatch", false);
            HideWindow("JoinMatch", true);
            HideWindow("SessionType", true);
            HideWindow("MatchType", true);
            HideWindow("Difficulty", false);
            
            // Base.
            base.OnOpen(null);
        }
        protected override void OnClose(bool closingAllLayers)
        {
            // Unregister callbacks.
            RegisterButtonCallback("StartMatch", null);
            RegisterButtonCallback("CharacterSetup", null);
            RegisterSpinnerCallback("Difficulty", null);
            RegisterSpinnerCallback("TimeLimit", null);
            RegisterSpinnerCallback("ScoreLimit", null);

            GameMode = null;

            // Base.
            base.OnClose(closingAllLayers);
        }
        /// <summary>
        /// Tells the game mode that setup was cancelled before this layer closes.
        /// </summary>
        protected override void OnCancel(TAction action, EControllerId controllerId)
        {
            // Base.
            base.OnCancel(action, controllerId);

            if (null != GameMode)
            {
                GameMode.OnCancelLevelSetup();
            }
            // Go to previous menu.
            CloseThisLayer();
        }
        #endregion
        #region Methods [public]

        public override void Update(TTime elapsed)
        {
            // Base.
            base.Update(elapsed);

            // Any selection after character setup screen must be in effect now.
            if (CharacterSetupScreenIsOpen && !Engine.Gui.API.LayerManager.LayerIsOpen(mCharacterSetupMenuName))
            {
                // The flag is cleared before the hook runs, so the hook fires only once per
                // closing.
                CharacterSetupScreenIsOpen = false;
                OnCloseCharacterSetupMenu();
            }
        }
        #endregion
        #region Event callbacks [protected]

        /// <summary>
        /// Closes an open character setup screen first without calling OnCloseCharacterSetupMenu,
        /// then starts the level before this layer closes.
        /// </summary>
        protected virtual void OnStartMatch()
        {
            if (CharacterSetupScreenIsOpen)
            {
                Engine.Gui.API.LayerManager.CloseLayer(mCharacterSetupMenuName);
                CharacterSetupScreenIsOpen = false;
            }

            if (null != GameMode)
            {
                GameMode.StartLevel();
            }
            
            // De-register this button's callback, since this menu may not close.
            RegisterButtonCallback("StartMatch", null);

            // Go to match screen.
            CloseThisLayer();
        }
        protected virtual void OnOpenCharacterSetupMenu()
        {
            Engine.Gui.API.LayerManager.OpenLayer(mCharacterSetupMenuName, null);
            CharacterSetupScreenIsOpen = true;
        }
        protected virtual void OnCloseCharacterSetupMenu()
        {
        }
        /// <summary>
        /// The spinner value is used directly as the level index.
        /// </summary>
        protected virtual void OnMatchTypeSelection(CSpinner spinner, int spinnerValue)
        {
            if (null != GameMode)
            {
                GameMode.SelectLevel(spinnerValue);
            }
        }
        #endregion
        #region Event handlers [private]

        private void OnDifficultySelection(CSpinner spinner, int spinnerValue)
        {
            if (null != GameMode)
            {
                // The spinner value is stored as the difficulty without any conversion.
                GameMode.CurrentLevelParams.Difficulty = spinnerValue;
            }
        }
        protected virtual void OnTimeLimitSelection(CSpinner spinner, int spinnerValue)
        {
            if (null != GameMode)
            {
                // The limit comes from the spinner's label text, not its value: the first
                // space-separated word is read as minutes. For example, a label of "10 min" gives
                // 10 × 60 × 1000 = 600000 ms.
                string[] split = CStringHelper.SplitSpaceSeparated(spinner.CurrentLabel, false);
                int minutes = CStringHelper.StringToInt(split[0]);
                // Let's convert to milliseconds first.
                GameMode.LevelTimeLimit = TTime.FromMilliseconds(minutes * 60 * 1000);
            }
        }
        protected virtual void OnScoreLimitSelection(CSpinner spinner, int spinnerValue)
        {
            if (null != GameMode)
            {
                string[] split = CStringHelper.SplitSpaceSeparated(spinner.CurrentLabel, false);
                // The score limit is likewise the first word of the label: a label of "500 pts"
                // gives 500.
                GameMode.LevelScoreLimit = CStringHelper.StringToInt(split[0]);
            }
        }
        #endregion
        protected IGameMode GameMode { get; private set; }
        protected bool CharacterSetupScreenIsOpen { get; private set; }

        private string mCharacterSetupMenuName;
    }
}
