// Plain stand-in for the unavailable engine: the game layer's profile, loading and splash screens, options menu and
// score boards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Engine.Gui;
using Engine.Input;
using Microsoft.Xna.Framework.Input;

namespace Engine.Games
{
    public enum ESpinner
    {
        Off,
        On
    }

    #region CCommonProfileData

    // A player's profile, saved to Saves/<user name>.sav under the current folder.
    public class CCommonProfileData
    {
        #region Constructors

        public CCommonProfileData(string userName)
        {
            mUserName = userName;
            AimingAssistance = (int)ESpinner.On;
            Rumble = (int)ESpinner.On;
            MusicVolume = 7;
            SoundVolume = 7;
        }

        #endregion

        #region Properties

        public int AimingAssistance { get; set; }
        public bool AimingAssistanceEnabled { get { return AimingAssistance == (int)ESpinner.On; } }
        public bool RumbleEnabled { get { return Rumble == (int)ESpinner.On; } }

        internal int Rumble { get; set; }
        internal int MusicVolume { get; set; }
        internal int SoundVolume { get; set; }
        internal string FileName { get { return Path.Combine("Saves", mUserName + ".sav"); } }

        #endregion

        #region Methods

        protected virtual void SaveData(BinaryWriter writer)
        {
        }

        protected virtual void LoadData(BinaryReader reader)
        {
        }

        // Writes the common values, then the game's own.
        internal void Save()
        {
            Directory.CreateDirectory("Saves");
            using (BinaryWriter writer = new BinaryWriter(File.Create(FileName)))
            {
                writer.Write(AimingAssistance);
                writer.Write(Rumble);
                writer.Write(MusicVolume);
                writer.Write(SoundVolume);
                SaveData(writer);
            }
        }

        internal void Load()
        {
            if (File.Exists(FileName))
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(FileName)))
                {
                    AimingAssistance = reader.ReadInt32();
                    Rumble = reader.ReadInt32();
                    MusicVolume = reader.ReadInt32();
                    SoundVolume = reader.ReadInt32();
                    LoadData(reader);
                }
            }
        }

        #endregion

        #region Member Variables

        private string mUserName;

        #endregion
    }

    #endregion

    #region CLoadingScreen

    public class CLoadingScreen : CLayer
    {
        public CLoadingScreen(CLayerParams param)
            : base(param)
        {
        }
    }

    #endregion

    #region CSkippableSplashScreen

    // Closes on a press of the active controller, or after the Duration (milliseconds) its data gives.
    public class CSkippableSplashScreen : CLayer
    {
        public CSkippableSplashScreen(CLayerParams param)
            : base(param)
        {
            mDuration = param.GetInt("Duration", 10000);
        }

        protected bool PollActiveControllersOnly { get; set; }

        internal override bool CapturesInput { get { return true; } }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            mShownTime = 0;
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            mShownTime += elapsed.Milliseconds;
            if (mShownTime >= mDuration)
            {
                CloseThisLayer();
            }
        }

        internal override void HandleInput(CInputFrame input)
        {
            if (input.AnyPressed)
            {
                CloseThisLayer();
            }
        }

        private int mDuration;
        private int mShownTime;
    }

    #endregion

    #region COptionsMenu

    // The options: each spinner shows the profile's value on open and stores changes in it.
    public class COptionsMenu : CMenu
    {
        public COptionsMenu(CLayerParams param)
            : base(param)
        {
        }

        protected bool CopyFromProfile { get; private set; }

        protected CCommonProfileData GetProfileData()
        {
            return Engine.Input.API.ControllerManager.GetProfileData<CCommonProfileData>(0);
        }

        protected override void OnOpen(object param)
        {
            CopyFromProfile = true;
            base.OnOpen(param);
            CopyFromProfile = false;
        }

        protected void OnMusicVolume(CSpinner spinner, int spinnerValue)
        {
            CCommonProfileData profile = GetProfileData();
            if (profile != null)
            {
                if (CopyFromProfile) spinner.CurrentIndex = profile.MusicVolume;
                else { profile.MusicVolume = spinnerValue; SaveChanges = true; }
            }
        }

        protected void OnSoundVolume(CSpinner spinner, int spinnerValue)
        {
            CCommonProfileData profile = GetProfileData();
            if (profile != null)
            {
                if (CopyFromProfile) spinner.CurrentIndex = profile.SoundVolume;
                else { profile.SoundVolume = spinnerValue; SaveChanges = true; }
            }
        }

        protected void OnRumbleEnabled(CSpinner spinner, int spinnerValue)
        {
            CCommonProfileData profile = GetProfileData();
            if (profile != null)
            {
                if (CopyFromProfile) spinner.CurrentIndex = profile.Rumble;
                else { profile.Rumble = spinnerValue; SaveChanges = true; }
            }
        }
    }

    #endregion

    #region CScoreBoardLayer

    // The score board: the local or the global table, one row label (Row1, Row2, ...) a row, scrolled with Up/Down.
    public class CScoreBoardLayer : CMenu
    {
        public CScoreBoardLayer(CLayerParams param)
            : base(param)
        {
        }

        protected string ScoreDisplayFormat { get; set; }
        protected string TimeDisplayFormat { get; set; }
        protected string ScoreBoardDescriptionLabel { get; set; }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            mShowingGlobal = false;
            mFirstRow = 0;
            Refresh();
        }

        protected void ToggleLocalGlobal()
        {
            mShowingGlobal = !mShowingGlobal;
            mFirstRow = 0;
            Refresh();
        }

        protected virtual void ShowUpArrow(bool show)
        {
        }

        protected virtual void ShowDownArrow(bool show)
        {
        }

        protected virtual void UpdateTitle(bool showingGlobal)
        {
        }

        internal override void HandleInput(CInputFrame input)
        {
            int rows = CountRows("Row");
            List<Engine.Games.API.ScoreBoardManager.TScore> scores = Engine.Games.API.ScoreBoardManager.GetScores(mShowingGlobal);
            if ((input.KeyPressed(Keys.Up) || input.ButtonPressed(Buttons.DPadUp)) && mFirstRow > 0)
            {
                mFirstRow--;
                Refresh();
            }
            else if ((input.KeyPressed(Keys.Down) || input.ButtonPressed(Buttons.DPadDown)) && mFirstRow + rows < scores.Count)
            {
                mFirstRow++;
                Refresh();
            }
            else
            {
                base.HandleInput(input);
            }
        }

        private void Refresh()
        {
            List<Engine.Games.API.ScoreBoardManager.TScore> scores = Engine.Games.API.ScoreBoardManager.GetScores(mShowingGlobal);
            int rows = CountRows("Row");
            for (int i = 0; i < rows; i++)
            {
                int index = mFirstRow + i;
                string text = index < scores.Count
                    ? string.Format(ScoreDisplayFormat, index + 1, scores[index].mPlayerName, scores[index].mScore)
                    : "";
                ChangeLabelText("Row" + (i + 1), text);
            }
            if (ScoreBoardDescriptionLabel != null)
            {
                ChangeLabelText(ScoreBoardDescriptionLabel, mShowingGlobal ? "Global scores" : "Local scores");
            }
            UpdateTitle(mShowingGlobal);
            ShowUpArrow(mFirstRow > 0);
            ShowDownArrow(mFirstRow + rows < scores.Count);
        }

        private bool mShowingGlobal;
        private int mFirstRow;
    }

    #endregion
}

namespace Engine.Games.API
{
    #region ScoreBoardManager

    // The local and global score tables: a player's best score a game mode and stage. The local table is kept in
    // Saves/ beside the profile, the global one (other machines) in memory.
    public static class ScoreBoardManager
    {
        internal struct TScore
        {
            public int mGameModeId;
            public int mStageId;
            public string mPlayerName;
            public int mScore;
        }

        // No other machine is here to share score boards with.
        public static void StartSharing()
        {
        }

        public static void InsertGlobalScore(int gameModeId, int stageId, string playerName, int score)
        {
            Insert(sGlobal, gameModeId, stageId, playerName, score);
        }

        public static void InsertLocalScore(int gameModeId, int stageId, string playerName, int score)
        {
            Insert(sLocal, gameModeId, stageId, playerName, score);
            Directory.CreateDirectory("Saves");
            File.WriteAllLines(LocalFileName, sLocal.ConvertAll(s => s.mGameModeId + " " + s.mStageId + " " + s.mScore + " " + s.mPlayerName));
        }

        private static void Insert(List<TScore> table, int gameModeId, int stageId, string playerName, int score)
        {
            int index = table.FindIndex(s => s.mGameModeId == gameModeId && s.mStageId == stageId && s.mPlayerName == playerName);
            if (index >= 0 && table[index].mScore >= score)
            {
                return;
            }
            if (index >= 0)
            {
                table.RemoveAt(index);
            }
            table.Add(new TScore { mGameModeId = gameModeId, mStageId = stageId, mPlayerName = playerName, mScore = score });
            table.Sort((a, b) => b.mScore.CompareTo(a.mScore));
        }

        internal static List<TScore> GetScores(bool global)
        {
            return global ? sGlobal : sLocal;
        }

        internal static void Reset()
        {
            sLocal.Clear();
            sGlobal.Clear();
            if (File.Exists(LocalFileName))
            {
                foreach (string line in File.ReadAllLines(LocalFileName))
                {
                    string[] parts = line.Split(' ', 4);
                    sLocal.Add(new TScore { mGameModeId = int.Parse(parts[0]), mStageId = int.Parse(parts[1]), mScore = int.Parse(parts[2]), mPlayerName = parts[3] });
                }
            }
        }

        // This machine's table, a line a score: game mode, stage, score and player name.
        private static readonly string LocalFileName = Path.Combine("Saves", "LocalScores.txt");

        private static List<TScore> sLocal = new List<TScore>();
        private static List<TScore> sGlobal = new List<TScore>();
    }

    #endregion
}
