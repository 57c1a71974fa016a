/*
 * Runs a series of levels as a game mode layer. Opening selects the level index passed in
 * COpenParams, or 0 when the param is missing or of another type, and starts it. Quitting a level
 * that finished with its objective achieved starts the next level if one remains. In every other
 * case the layer closes. Closing also closes the "BlackScreen" layer that CGameLevel opens when it
 * enters its results state.
 */
using System;
using Engine;
using Engine.Audio;
using Engine.Games;
using Engine.Games.API;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Physics;
using Engine.Physics.API;

namespace TaskForce
{
    #region CDemoGameMode

    public class CDemoGameMode : CGameMode
    {
        #region Nested Types

        public class COpenParams
        {
            public COpenParams() { }

            public int LevelIndex { get; set; }
        }

        #endregion

        #region Constructors

        public CDemoGameMode(CLayerParams param)
            : base(param)
        {
            ParentMenuName = "MainMenu";            // Single player mode goes back to main menu
        }

        #endregion

        #region Auxiliary Methods

        private CProfileData GetProfileData()
        {
            return ControllerManager.GetProfileData<CProfileData>(0);
        }

        #endregion

        #region CMenu Members

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);

            COpenParams openParams = param as COpenParams;
            // A null or foreign param falls back to the first level, so OnOpen always starts some
            // level.
            int levelIndex = (openParams != null) ? openParams.LevelIndex : 0;

            // Select and start level
            this.SelectLevel(levelIndex);
            this.StartLevel();
        }

        protected override void OnClose(bool closingAllLayers)
        {
            // Close this menu and stop level
            base.OnClose(closingAllLayers);

            // Close black screen used as background when showing loading message
            LayerManager.CloseLayer("BlackScreen");
        }

        #endregion

        #region Auxiliary Methods

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        public override void QuitLevel(bool closingAllLayers)
        {
            // Both flags are read before base.QuitLevel, so the decision rests on the level state
            // at the moment of quitting rather than on anything the base call changes.
            bool levelFinished = this.LevelFinished;
            bool levelFinishedWithObjective = levelFinished && this.LevelObjectiveAchieved;

            base.QuitLevel(closingAllLayers);

            // Advance to next level or close layer
            bool nextLevelStarted = false;
            if (levelFinished)
            {
                // When all layers are closing, even an achieved objective does not advance, and
                // the layer closes below.
                if (levelFinishedWithObjective && !closingAllLayers)
                {
                    // Finished with objective, move on to next level
                    nextLevelStarted = AdvanceToNextLevel();
                }
            }

            // This covers quitting mid-level, finishing without the objective, a refused advance
            // and the last level.
            if (!nextLevelStarted)
            {
                // Close this layer upon quiting the level
                CloseThisLayer();
            }
        }

        private bool AdvanceToNextLevel()
        {
            // Example: LevelCount 3 and CurrentLevelIndex 2 gives 2 < 2, which is false. The
            // method returns false and QuitLevel closes the layer.
            bool nextLevelAvailable = this.CurrentLevelIndex < (this.LevelCount - 1);
            if (nextLevelAvailable)
            {
                // The index must move before StartLevel, or the same level would restart.
                this.MoveToNextLevel();
                this.StartLevel();
            }

            return nextLevelAvailable;
        }

        #endregion
    }

    #endregion
}
