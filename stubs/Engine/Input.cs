// Plain stand-in for the unavailable engine: controllers and input actions. The keyboard and gamepad are lines of
// standard input, one frame each (see README).
using System;
using System.Collections.Generic;
using Engine.Games;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Engine.Input
{
    public enum EControllerId
    {
    }

    #region TAction

    public struct TAction
    {
        #region Nested Types

        public enum EDescriptor
        {
            Press,
            Hold,
            Release,
            LeftThumbstick,
            RightThumbstick
        }

        public delegate void Callback(TAction action, EControllerId controllerId);

        #endregion

        #region Constructors

        public TAction(EDescriptor descriptor, Keys key, Callback callback)
            : this(descriptor, callback)
        {
            mKey = key;
        }

        public TAction(EDescriptor descriptor, Buttons button, Callback callback)
            : this(descriptor, callback)
        {
            mButton = button;
        }

        public TAction(EDescriptor descriptor, Callback callback)
        {
            mDescriptor = descriptor;
            mCallback = callback;
            mKey = null;
            mButton = null;
            Analog = new TVector2();
        }

        #endregion

        #region Properties

        public TVector2 Analog { get; private set; }

        #endregion

        #region Methods

        // Calls the callback when the frame's input matches this action.
        internal void Dispatch(CInputFrame input)
        {
            bool fire = false;
            TAction action = this;
            switch (mDescriptor)
            {
                case EDescriptor.Press:
                    fire = mKey.HasValue ? input.KeyPressed(mKey.Value) : input.ButtonPressed(mButton.Value);
                    break;
                case EDescriptor.Hold:
                    fire = mKey.HasValue ? input.KeyHeld(mKey.Value) : input.ButtonHeld(mButton.Value);
                    break;
                case EDescriptor.Release:
                    fire = mKey.HasValue ? input.KeyReleased(mKey.Value) : input.ButtonReleased(mButton.Value);
                    break;
                default:
                    bool left = mDescriptor == EDescriptor.LeftThumbstick;
                    TVector2 stick = left ? input.LeftStick : input.RightStick;
                    TVector2 previous = left ? input.PreviousLeftStick : input.PreviousRightStick;
                    fire = stick.Length > 0f || previous.Length > 0f;
                    action.Analog = stick;
                    break;
            }
            if (fire && mCallback != null)
            {
                mCallback(action, 0);
            }
        }

        #endregion

        #region Member Variables

        private EDescriptor mDescriptor;
        private Keys? mKey;
        private Buttons? mButton;
        private Callback mCallback;

        #endregion
    }

    #endregion

    #region CActionGroup

    public class CActionGroup
    {
        public void AddAction(TAction action)
        {
            mActions.Add(action);
        }

        internal void Dispatch(CInputFrame input)
        {
            foreach (TAction action in mActions)
            {
                action.Dispatch(input);
            }
        }

        private List<TAction> mActions = new List<TAction>();
    }

    #endregion

    #region IController

    public interface IController
    {
        PlayerIndex PlayerIndex { get; }
        bool CanPurchase { get; }
        bool CanPlayOnline { get; }
        CCommonProfileData ProfileData { get; }
        byte[] Avatar { get; }
        float LeftMotorVibrationAmount { get; set; }
        TTime LeftMotorVibrationTimer { get; set; }
        float RightMotorVibrationAmount { get; set; }
        TTime RightMotorVibrationTimer { get; set; }
    }

    // The keyboard and gamepad of player one. No sign-in service: it may neither purchase nor play online.
    internal class CController : IController
    {
        public CController(CCommonProfileData profileData)
        {
            ProfileData = profileData;
        }

        public PlayerIndex PlayerIndex { get { return PlayerIndex.One; } }
        public bool CanPurchase { get { return false; } }
        public bool CanPlayOnline { get { return false; } }
        public CCommonProfileData ProfileData { get; private set; }
        public byte[] Avatar { get { return new byte[0]; } }
        public float LeftMotorVibrationAmount { get; set; }
        public TTime LeftMotorVibrationTimer { get; set; }
        public float RightMotorVibrationAmount { get; set; }
        public TTime RightMotorVibrationTimer { get; set; }
    }

    #endregion

    #region CInputFrame

    // What is held during one frame, and during the frame before it.
    internal class CInputFrame
    {
        #region Methods

        // Reads one line of input: "[N] tokens..."; returns the number of frames it stands for.
        public int Parse(string line)
        {
            mPreviousKeys = mKeys;
            mPreviousButtons = mButtons;
            PreviousLeftStick = LeftStick;
            PreviousRightStick = RightStick;
            mKeys = new HashSet<Keys>();
            mButtons = new HashSet<Buttons>();
            LeftStick = new TVector2();
            RightStick = new TVector2();

            int frames = 1;
            string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i];
                Keys key;
                Buttons button;
                int number;
                if (i == 0 && int.TryParse(token, out number) && number > 0)
                {
                    frames = number;
                }
                else if (char.IsLetter(token[0]) && Enum.TryParse(token, false, out key))
                {
                    mKeys.Add(key);
                }
                else if (token.StartsWith("Buttons.") && Enum.TryParse(token.Substring(8), false, out button))
                {
                    mButtons.Add(button);
                }
                else if (token.StartsWith("LeftThumbstick=") && TryParseStick(token.Substring(15), out TVector2 left))
                {
                    LeftStick = left;
                }
                else if (token.StartsWith("RightThumbstick=") && TryParseStick(token.Substring(16), out TVector2 right))
                {
                    RightStick = right;
                }
                else
                {
                    Console.WriteLine("unknown input: " + token);
                }
            }
            return frames;
        }

        // The next frame of a line that stands for several: the same input held on.
        public void Repeat()
        {
            mPreviousKeys = mKeys;
            mPreviousButtons = mButtons;
            PreviousLeftStick = LeftStick;
            PreviousRightStick = RightStick;
        }

        private static bool TryParseStick(string text, out TVector2 stick)
        {
            stick = new TVector2();
            string[] parts = text.Split(',');
            float x, y;
            if (parts.Length == 2
                && float.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x)
                && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y))
            {
                stick = new TVector2(x, y);
                return true;
            }
            return false;
        }

        public bool KeyHeld(Keys key) { return mKeys.Contains(key); }
        public bool KeyPressed(Keys key) { return mKeys.Contains(key) && !mPreviousKeys.Contains(key); }
        public bool KeyReleased(Keys key) { return !mKeys.Contains(key) && mPreviousKeys.Contains(key); }
        public bool ButtonHeld(Buttons button) { return mButtons.Contains(button); }
        public bool ButtonPressed(Buttons button) { return mButtons.Contains(button) && !mPreviousButtons.Contains(button); }
        public bool ButtonReleased(Buttons button) { return !mButtons.Contains(button) && mPreviousButtons.Contains(button); }
        public bool AnyPressed { get { return !mPreviousKeys.IsSupersetOf(mKeys) || !mPreviousButtons.IsSupersetOf(mButtons); } }

        #endregion

        #region Properties

        public TVector2 LeftStick { get; private set; }
        public TVector2 RightStick { get; private set; }
        public TVector2 PreviousLeftStick { get; private set; }
        public TVector2 PreviousRightStick { get; private set; }

        #endregion

        #region Member Variables

        private HashSet<Keys> mKeys = new HashSet<Keys>();
        private HashSet<Keys> mPreviousKeys = new HashSet<Keys>();
        private HashSet<Buttons> mButtons = new HashSet<Buttons>();
        private HashSet<Buttons> mPreviousButtons = new HashSet<Buttons>();

        #endregion
    }

    #endregion
}

namespace Engine.Input.API
{
    #region ControllerManager

    public static class ControllerManager
    {
        public static IController GetActiveController(int index)
        {
            return index == 0 ? sController : null;
        }

        public static IController GetController(EControllerId controllerId)
        {
            return GetActiveController((int)controllerId);
        }

        public static T GetProfileData<T>(EControllerId controllerId) where T : CCommonProfileData
        {
            IController controller = GetController(controllerId);
            return controller != null ? controller.ProfileData as T : null;
        }

        internal static void SetController(IController controller)
        {
            sController = controller;
        }

        private static IController sController;
    }

    #endregion
}
