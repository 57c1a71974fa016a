/*
 * End-of-level dialog that fills its labels from a CLevelResults passed on open. Online results
 * are sorted by score and shown as up to eight name and score rows. In team play those rows are
 * two teams of four with a winner banner; otherwise they are listed by rank. Other modes show one
 * entry with name, score and time. Team play is read once from the layer's custom data in the
 * constructor.
 */
using System.Text;
using Engine;
using Engine.Audio;
using Engine.Graphics;
using Engine.Gui;
using Engine.Games.Action;

namespace TaskForce
{
    public class CLevelResultsDialog : CDialog
    {
        #region Constructors [internal]

        public CLevelResultsDialog(CLayerParams param) : base(param)
        {
            // Base.
            CPropertyParser parser = new CPropertyParser(param.CustomData);
            mTeamPlay = (parser != null) && parser.GetBoolProperty("TeamPlay");
        }
        #region Methods [protected]

        protected override void OnOpen(object param)
        {
            // Base.
            base.OnOpen(null);

            // Any parameter that is not a CLevelResults leaves the dialog as the base opened it,
            // with no labels filled in.
            CLevelResults results = param as CLevelResults;

            if (null != results)
            {
                if (results.GameModeId == (int)EGameMode.Online)
                {
                    // Sorted before display so that the rows read in score order.
                    results.SortByScore();
                    ShowMultiplayerResults(results);
                }
                else
                {
                    ShowSinglePlayerResults(results);
                }
                // Play sounds.
                PlaySounds(results);
            }
        }
        protected override void OnClose(bool closingAllLayers)
        {
            // Base.
            base.OnClose(closingAllLayers);
        }
        #endregion
        #endregion
        #region Methods [private]

        private void PlaySounds(CLevelResults results)
        {
        }
        /// <summary>
        /// A null label, from a missing window or one that is not a CLabel, is skipped. Hiding
        /// keeps the old text, and showing replaces it with the given text.
        /// </summary>
        private void ShowLabel(CLabel label, bool show, string text)
        {
            if (null != label)
            {
                HideWindow(label.Name, !show);
                if (show)
                {
                    label.Text = new StringBuilder(text);
                }
            }
        }
        private void ShowSinglePlayerResults(CLevelResults results)
        {
            bool completed = results.ObjectiveAchieved;

            ChangeLabelText("Description", new StringBuilder(results.LevelDescription));
            // Exactly one of LevelCompleted and GameOver is visible, chosen by ObjectiveAchieved.
            HideWindow("LevelCompleted", !completed);
            HideWindow("GameOver", completed);

            CLabel nameLabel = GetWindow("Name") as CLabel;
            CLabel scoreLabel = GetWindow("Score") as CLabel;
            CLabel timeLabel = GetWindow("Time") as CLabel;

            CLevelResults.TEntry entry = results.GetEntry(0);
            if (entry.Valid)
            {
                ShowLabel(nameLabel, true, entry.mPlayerName);
                ShowLabel(scoreLabel, true, string.Format("Score: {0}", entry.mScore));

                int minutes, seconds, fraction;
                entry.mTime.GetAsStopWatch(out minutes, out seconds, out fraction);
                // Seconds are padded to two digits: 3 minutes 7 seconds shows as " Time: 3m 07s".
                ShowLabel(timeLabel, true, string.Format(" Time: {0}m {1:D2}s", minutes, seconds));
            }
        }
        private void ShowMultiplayerResults(CLevelResults results)
        {
            ChangeLabelText("Description", new StringBuilder(results.LevelDescription));
            // GameOver shows only outside team play. Both win banners start hidden, and only team
            // play reveals one of them.
            HideWindow("GameOver", mTeamPlay);
            HideWindow("AlphaTeamWins", true);
            HideWindow("BravoTeamWins", true);

            if (mTeamPlay)
            {
                // Ties go to Alpha, which is team 0.
                bool alphaWins = results.ComputeTeamScore(0) >= results.ComputeTeamScore(1);

                HideWindow("AlphaTeamWins", !alphaWins);
                HideWindow("BravoTeamWins", alphaWins);
            }
            // All eight rows are hidden first and then refilled, so rows from an earlier opening
            // don't remain.
            const int NumEntries = 8;
            for (int i = 0; i < NumEntries; i++)
            {
                CLabel nameLabel = GetWindow(string.Format("Name{0}", i + 1)) as CLabel;
                CLabel scoreLabel = GetWindow(string.Format("Score{0}", i + 1)) as CLabel;

                // Hide windows.
                ShowLabel(nameLabel, false, null);
                ShowLabel(scoreLabel, false, null);

                // In team play all eight slots are tried, because entries are addressed by team
                // and slot rather than by NumEntries. Entries whose Valid is false stay hidden.
                if (mTeamPlay || i < results.NumEntries)
                {
                    CLevelResults.TEntry entry = GetEntry(results, i);
                    if (entry.Valid)
                    {
                        ShowLabel(nameLabel, true, entry.mPlayerName);
                        ShowLabel(scoreLabel, true, string.Format("{0}", entry.mScore));
                    }
                }
            }
        }
        /// <summary>
        /// Team play maps rows 0–3 to team 0, slots 0–3, and rows 4–7 to team 1. For example, row 5
        /// gives team 1, slot 1.
        /// </summary>
        private CLevelResults.TEntry GetEntry(CLevelResults results, int index)
        {
            if (!mTeamPlay)
            {
                return results.GetEntry(index);
            }
            else
            {
                return results.GetEntry(index / 4, index % 4);
            }
        }
        #endregion
        #region Fields [private]

        private bool mTeamPlay;
        #endregion
    }
}
