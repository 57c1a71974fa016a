/*
 * Lets the player pick one of eight soldiers and stores the choice as the character index in the
 * profile for controller 0. OnOpen wires each of the eight name buttons to a select callback and a
 * focus callback, hides every soldier detail window and the team and full-game windows, disables
 * all name buttons but the first in demo builds, then moves focus to the stored character. Focus
 * callbacks reveal the focused soldier's detail window and team label. Selecting writes the
 * zero-based index, sets SaveChanges and closes the layer, and OnClose clears every callback with
 * null.
 */
namespace TaskForce
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using Engine;
    using Engine.Audio;
    using Engine.Gui;
    using Engine.Games;
    using Engine.Games.Action;
    using Engine.Graphics;
    using Engine.Input;
    using Engine.Online;
    using Engine.Physics;

    /// <summary>
    /// The character setup screen.
    /// </summary>
    public class CCharacterSetupScreen : CCharacterSetupMenu
    {
        /// <summary>
        /// Whether this is a demo.
        /// </summary>
        private bool mDemo;

        /// <summary>
        /// Initializes a new instance of the CCharacterSetupScreen class.
        /// </summary>
        public CCharacterSetupScreen(CLayerParams param)
            : base(param)
        {
            this.ScrollingDelay = TTime.FromMilliseconds(200);
        }

        /// <summary>
        /// Gets the profile data.
        /// </summary>
        private CProfileData GetProfileData()
        {
            // Callers treat a null result as no profile and then skip reading or writing the
            // character index.
            return API.ControllerManager.GetProfileData<CProfileData>(0);
        }

        /// <summary>
        /// Opens this screen.
        /// </summary>
        protected override void OnOpen(object param)
        {
            // Read once per open; both the button-enabling loop below and OnSoldierFocus's
            // full-game rule depend on it.
            mDemo = CPlatform.IsDemoVersion;

            // Register soldiers callbacks
            this.RegisterButtonCallback("Soldier01Name", new CButton.Callback(this.OnSoldier01Selected));
            // Each name button maps to a zero-based index one less than the number in its name, so
            // Soldier01Name selects 0 and Soldier08Name selects 7.
            this.RegisterButtonCallback("Soldier02Name", new CButton.Callback(this.OnSoldier02Selected));
            this.RegisterButtonCallback("Soldier03Name", new CButton.Callback(this.OnSoldier03Selected));
            this.RegisterButtonCallback("Soldier04Name", new CButton.Callback(this.OnSoldier04Selected));
            this.RegisterButtonCallback("Soldier05Name", new CButton.Callback(this.OnSoldier05Selected));
            this.RegisterButtonCallback("Soldier06Name", new CButton.Callback(this.OnSoldier06Selected));
            this.RegisterButtonCallback("Soldier07Name", new CButton.Callback(this.OnSoldier07Selected));
            this.RegisterButtonCallback("Soldier08Name", new CButton.Callback(this.OnSoldier08Selected));
            // Focus callbacks instead pass the one-based soldier number and a team, 0 for soldiers
            // 1 to 4 and 1 for soldiers 5 to 8.
            this.RegisterFocusCallback("Soldier01Name", new CButton.FocusCallback(this.OnSoldier01Focus));
            this.RegisterFocusCallback("Soldier02Name", new CButton.FocusCallback(this.OnSoldier02Focus));
            this.RegisterFocusCallback("Soldier03Name", new CButton.FocusCallback(this.OnSoldier03Focus));
            this.RegisterFocusCallback("Soldier04Name", new CButton.FocusCallback(this.OnSoldier04Focus));
            this.RegisterFocusCallback("Soldier05Name", new CButton.FocusCallback(this.OnSoldier05Focus));
            this.RegisterFocusCallback("Soldier06Name", new CButton.FocusCallback(this.OnSoldier06Focus));
            this.RegisterFocusCallback("Soldier07Name", new CButton.FocusCallback(this.OnSoldier07Focus));
            this.RegisterFocusCallback("Soldier08Name", new CButton.FocusCallback(this.OnSoldier08Focus));

            // Building the name as "Soldier0" plus the number only holds for single digits, so
            // this loop and the window names stay within 1 to 9.
            for (int i = 1; i <= 8; i++)
            {
                string s = "Soldier0" + i.ToString();
                this.HideWindow(s, true);
                // For i = 3 this enables "Soldier03Name" in a full build and disables it in a
                // demo; only i = 1 is enabled in both.
                this.EnableButton(s + "Name", (i == 1 || !mDemo));
            }

            // These stay hidden until a focus callback shows them for the soldier that gains
            // focus.
            this.HideWindow("Team1", true);
            this.HideWindow("Team2", true);
            this.HideWindow("FullGame", true);

            base.OnOpen(param);

            // Runs after base.OnOpen, so the stored choice is applied after all the hiding and
            // enabling above.
            ShowCharacterSelection();
        }

        /// <summary>
        /// Closes this screen.
        /// </summary>
        protected override void OnClose(bool closingAllLayers)
        {
            // Passing null unregisters each delegate that points at this screen; OnOpen registers
            // them all again the next time the screen opens.
            this.RegisterButtonCallback("Soldier01Name", null);
            this.RegisterButtonCallback("Soldier02Name", null);
            this.RegisterButtonCallback("Soldier03Name", null);
            this.RegisterButtonCallback("Soldier04Name", null);
            this.RegisterButtonCallback("Soldier05Name", null);
            this.RegisterButtonCallback("Soldier06Name", null);
            this.RegisterButtonCallback("Soldier07Name", null);
            this.RegisterButtonCallback("Soldier08Name", null);
            this.RegisterFocusCallback("Soldier01Name", null);
            this.RegisterFocusCallback("Soldier02Name", null);
            this.RegisterFocusCallback("Soldier03Name", null);
            this.RegisterFocusCallback("Soldier04Name", null);
            this.RegisterFocusCallback("Soldier05Name", null);
            this.RegisterFocusCallback("Soldier06Name", null);
            this.RegisterFocusCallback("Soldier07Name", null);
            this.RegisterFocusCallback("Soldier08Name", null);

            base.OnClose(closingAllLayers);
        }

        /// <summary>
        /// Update this screen.
        /// </summary>
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        /// <summary>
        /// Shows the character selection.
        /// </summary>
        private void ShowCharacterSelection()
        {
            // CharacterIndex holds the same zero-based value that SelectCharacter writes, so it is
            // passed straight to MoveFocus; with no profile the focus is left where the base menu
            // put it.
            CProfileData profileData = GetProfileData();
            if (profileData != null)
                MoveFocus(profileData.CharacterIndex, true);
        }


        #region Button Callbacks

        /// <summary>
        /// Selects a character.
        /// </summary>
        private void SelectCharacter(int index)
        {
            CProfileData profileData = GetProfileData();
            if (profileData != null)
            {
                // Index is 0 to 7, coming from one of the eight select callbacks.
                profileData.CharacterIndex = index;
            }

            // SaveChanges is set and the layer is closed whether or not a profile was found.
            base.SaveChanges = true;
            CloseThisLayer();
        }

        /// <summary>
        /// On soldier 01 selected.
        /// </summary>
        private void OnSoldier01Selected()
        {
            SelectCharacter(0);
        }

        /// <summary>
        /// On soldier 02 selected.
        /// </summary>
        void OnSoldier02Selected()
        {
            SelectCharacter(1);
        }

        /// <summary>
        /// On soldier 03 selected.
        /// </summary>
        void OnSoldier03Selected()
        {
            SelectCharacter(2);
        }

        /// <summary>
        /// On soldier 04 selected.
        /// </summary>
        void OnSoldier04Selected()
        {
            SelectCharacter(3);
        }

        /// <summary>
        /// On soldier 05 selected.
        /// </summary>
        void OnSoldier05Selected()
        {
            SelectCharacter(4);
        }

        /// <summary>
        /// On soldier 06 selected.
        /// </summary>
        void OnSoldier06Selected()
        {
            SelectCharacter(5);
        }

        /// <summary>
        /// On soldier 07 selected.
        /// </summary>
        void OnSoldier07Selected()
        {
            SelectCharacter(6);
        }

        /// <summary>
        /// On soldier 08 selected.
        /// </summary>
        void OnSoldier08Selected()
        {
            SelectCharacter(7);
        }

        #endregion


        #region Focus Callbacks

        /// <summary>
        /// Updates the focus gained/lost state for a soldier.
        /// </summary>
        /// <param name="gain">Whether the focus is gained.</param>
        private void OnSoldierFocus(bool gain, string templateName, int soldier, int team)
        {
            // Gaining focus shows the soldier's detail window and losing it hides it again, so at
            // most the focused soldier's window is visible.
            base.HideWindow(templateName, !gain);
            // FullGame is shown only when focus is gained, the soldier number is above 1 and this
            // is a demo; for soldier 3 in a demo the condition is false || false || false, so it
            // shows, while in a full build !mDemo is true and it stays hidden.
            base.HideWindow("FullGame", !gain || soldier <= 1 || !mDemo);
            // Team labels change only on gain; a loss leaves them as they are until the next
            // soldier gains focus and overwrites them.
            if (gain)
            {
                // Team 0 shows Team1 and hides Team2, team 1 the reverse, so exactly one label is
                // visible after any gain.
                base.HideWindow("Team1", !(team == 0));
                base.HideWindow("Team2", !(team == 1));
            }
        }

        /// <summary>
        /// On soldier 01 focus.
        /// </summary>
        private void OnSoldier01Focus(bool gain)
        {
            // Soldier numbers here are one-based, unlike the zero-based indices passed to
            // SelectCharacter.
            OnSoldierFocus(gain, "Soldier01", 1, 0);
        }

        /// <summary>
        /// On soldier 02 focus.
        /// </summary>
        private void OnSoldier02Focus(bool gain)
        {
            OnSoldierFocus(gain, "Soldier02", 2, 0);
        }

        /// <summary>
        /// On soldier 03 focus.
        /// </summary>
        private void OnSoldier03Focus(bool gain)
        {
            OnSoldierFocus(gain, "Soldier03", 3, 0);
        }

        /// <summary>
        /// On soldier 04 focus.
        /// </summary>
        private void OnSoldier04Focus(bool gain)
        {
            OnSoldierFocus(gain, "Soldier04", 4, 0);
        }

        /// <summary>
        /// On soldier 05 focus.
        /// </summary>
        private void OnSoldier05Focus(bool gain)
        {
            // Soldiers 5 to 8 belong to team 1 and show the Team2 label.
            OnSoldierFocus(gain, "Soldier05", 5, 1);
        }

        /// <summary>
        /// On soldier 06 focus.
        /// </summary>
        private void OnSoldier06Focus(bool gain)
        {
            OnSoldierFocus(gain, "Soldier06", 6, 1);
        }

        /// <summary>
        /// On soldier 07 focus.
        /// </summary>
        private void OnSoldier07Focus(bool gain)
        {
            OnSoldierFocus(gain, "Soldier07", 7, 1);
        }

        /// <summary>
        /// On soldier 08 focus.
        /// </summary>
        private void OnSoldier08Focus(bool gain)
        {
            OnSoldierFocus(gain, "Soldier08", 8, 1);
        }

        #endregion
    }
}
