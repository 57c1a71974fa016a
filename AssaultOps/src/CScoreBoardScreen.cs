namespace TaskForce
{
    using System;

    using Microsoft.Xna.Framework;

    using Engine;
    using Engine.Input;
    using Engine.Games;
    using Engine.Gui;
    using Engine.Games.Action;

    /// <summary>
    /// The score board screen.
    /// </summary>
    public class CScoreBoardScreen : CScoreBoardLayer
    {
        /// <summary>
        /// Initializes a new instance of the CScoreBoardScreen class.
        /// </summary>
        public CScoreBoardScreen(CLayerParams param)
            : base(param)
        {
            this.ScrollingDelay = TTime.FromMilliseconds(70);
            // Three columns: the first right-aligned in 3 characters, the second left-aligned in
            // 16, the third right-aligned in 9. With the separating spaces, a line is 32
            // characters unless a value is wider than its column.
            this.ScoreDisplayFormat = "{0,3}  {1,-16}  {2,9}";
            // The same first two columns; the third is not padded.
            this.TimeDisplayFormat = "{0,3}  {1,-16}  {2}";
            this.ScoreBoardDescriptionLabel = "Description";
        }

        /// <summary>
        /// Opens this screen.
        /// </summary>
        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
        }

        /// <summary>
        /// Closes this screen.
        /// </summary>
        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
            System.GC.Collect();
        }

        /// <summary>
        /// Update this screen.
        /// </summary>
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        /// <summary>
        /// Accept button pressed.
        /// </summary>
        protected override void OnAccept(TAction action, EControllerId controllerId)
        {
            // Accept runs the base cancel handling, not the base accept.
            base.OnCancel(action, controllerId);
        }

        /// <summary>
        /// Y button pressed.
        /// </summary>
        protected override void OnYButtonPressed(TAction action, EControllerId controllerId)
        {
            base.OnYButtonPressed(action, controllerId);

            // Toggle local/global scores
            base.ToggleLocalGlobal();
        }

        /// <summary>
        /// Shows or hides the up arrow.
        /// </summary>
        protected override void ShowUpArrow(bool show)
        {
            // HideWindow takes a hide flag, so show is negated.
            base.HideWindow("UpArrow", !show);
        }

        /// <summary>
        /// Shows or hides the down arrow.
        /// </summary>
        protected override void ShowDownArrow(bool show)
        {
            base.HideWindow("DownArrow", !show);
        }

        /// <summary>
        /// Updates the scoreboard title.
        /// </summary>
        protected override void UpdateTitle(bool showingGlobal)
        {
            // Exactly one title is visible. ToggleLocal shows while global scores are shown, and
            // ToggleGlobal while local ones are.
            base.HideWindow("GlobalTitle", !showingGlobal);
            base.HideWindow("LocalTitle", showingGlobal);
            base.HideWindow("ToggleLocal", !showingGlobal);
            base.HideWindow("ToggleGlobal", showingGlobal);
        }
    }
}
