// Plain stand-in for the unavailable engine: GUI layers, windows, menus and dialogs, shown as text lines on
// standard output (see README).
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Engine.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Engine.Gui
{
    #region CLayerParams

    // A layer's data from GameParams: name, class, custom data and windows.
    public class CLayerParams
    {
        internal CLayerParams(XElement element)
        {
            Element = element;
            CustomData = (string)element.Attribute("CustomData") ?? "";
        }

        public string CustomData { get; set; }

        internal XElement Element { get; private set; }
        internal string Name { get { return (string)Element.Attribute("Name"); } }
        internal string ClassName { get { return (string)Element.Attribute("Class"); } }
        internal IEnumerable<XElement> Windows { get { return Element.Elements(); } }

        internal int GetInt(string attribute, int defaultValue)
        {
            XAttribute value = Element.Attribute(attribute);
            return value != null ? (int)value : defaultValue;
        }
    }

    #endregion

    #region Windows

    public class CWindow
    {
        #region Properties

        public string Name { get; internal set; }
        public bool Visible { get; set; }
        public Vector2 Position { get; set; }
        public string TextureName { get; set; }
        public int TextureWidth { get; internal set; }
        public int TextureHeight { get; internal set; }

        internal bool Enabled { get; set; }
        internal bool Focusable { get { return this is CButton || this is CSpinner; } }

        #endregion

        #region Methods

        internal static CWindow Create(XElement element)
        {
            CWindow window;
            switch (element.Name.LocalName)
            {
                case "Button":
                    window = new CButton { Opens = (string)element.Attribute("Opens") };
                    break;
                case "Spinner":
                    CSpinner spinner = new CSpinner();
                    spinner.Labels = ((string)element.Attribute("Labels") ?? "").Split(';');
                    spinner.CurrentIndex = (int?)element.Attribute("Value") ?? 0;
                    window = spinner;
                    break;
                case "Label":
                    window = new CLabel { Text = new StringBuilder((string)element.Attribute("Text") ?? "") };
                    break;
                default:
                    window = new CWindow();
                    break;
            }
            window.Name = (string)element.Attribute("Name");
            window.Visible = !((bool?)element.Attribute("Hidden") ?? false);
            window.Enabled = true;
            window.TextureName = (string)element.Attribute("Texture");
            window.TextureWidth = (int?)element.Attribute("Width") ?? 0;
            window.TextureHeight = (int?)element.Attribute("Height") ?? 0;
            return window;
        }

        internal virtual string Render(bool focused)
        {
            return TextureName != null ? Name + "(" + TextureName + ")" : Name;
        }

        #endregion
    }

    public class CLabel : CWindow
    {
        public StringBuilder Text { get; set; }

        internal override string Render(bool focused)
        {
            return Name + "=\"" + Text + "\"";
        }
    }

    public class CButton : CWindow
    {
        public delegate void Callback();
        public delegate void FocusCallback(bool gain);

        internal string Opens { get; set; }
        internal Callback PressCallback { get; set; }
        internal FocusCallback OnFocus { get; set; }

        internal override string Render(bool focused)
        {
            return (focused ? ">" : "") + (Enabled ? Name : "(" + Name + ")");
        }
    }

    public class CSpinner : CWindow
    {
        public delegate void Callback(CSpinner spinner, int spinnerValue);

        public int CurrentIndex { get; set; }
        public string CurrentLabel { get { return Labels[CurrentIndex]; } }

        internal string[] Labels { get; set; }
        internal Callback ChangeCallback { get; set; }

        internal override string Render(bool focused)
        {
            return (focused ? ">" : "") + Name + "=<" + CurrentLabel + ">";
        }
    }

    #endregion

    #region CMenu

    public class CMenu : CLayer
    {
        #region Constructors

        public CMenu(CLayerParams param)
            : base(param)
        {
        }

        #endregion

        #region Properties

        protected TTime ScrollingDelay { get; set; }
        protected bool SaveChanges { get; set; }
        protected bool ShowFocus { get { return mFocus != null; } }

        internal override bool CapturesInput { get { return true; } }
        internal override CWindow FocusedWindow { get { return mFocus; } }

        #endregion

        #region Methods

        protected void RegisterButtonCallback(string buttonName, CButton.Callback callback)
        {
            CButton button = GetWindow(buttonName) as CButton;
            if (button != null)
            {
                button.PressCallback = callback;
            }
        }

        protected void RegisterFocusCallback(string buttonName, CButton.FocusCallback callback)
        {
            CButton button = GetWindow(buttonName) as CButton;
            if (button != null)
            {
                button.OnFocus = callback;
            }
        }

        protected void RegisterSpinnerCallback(string spinnerName, CSpinner.Callback callback)
        {
            CSpinner spinner = GetWindow(spinnerName) as CSpinner;
            if (spinner != null)
            {
                spinner.ChangeCallback = callback;
            }
        }

        protected void EnableButton(string buttonName, bool enable)
        {
            CWindow window = GetWindow(buttonName);
            if (window != null)
            {
                window.Enabled = enable;
            }
        }

        protected void SetSpinnerValue(string spinnerName, int value)
        {
            CSpinner spinner = GetWindow(spinnerName) as CSpinner;
            if (spinner != null)
            {
                spinner.CurrentIndex = value;
            }
        }

        protected int GetSpinnerValue(string spinnerName)
        {
            CSpinner spinner = GetWindow(spinnerName) as CSpinner;
            return spinner != null ? spinner.CurrentIndex : 0;
        }

        protected void ClearFocus()
        {
            SetFocus(null);
        }

        protected void ResetFocus()
        {
            List<CWindow> focusable = GetFocusableWindows();
            SetFocus(focusable.Count > 0 ? focusable[0] : null);
        }

        protected void RefreshFocus()
        {
            if (mFocus == null || !mFocus.Visible)
            {
                ResetFocus();
            }
        }

        protected void MoveFocus(int index, bool playSound)
        {
            List<CWindow> focusable = GetFocusableWindows();
            if (index >= 0 && index < focusable.Count)
            {
                SetFocus(focusable[index]);
            }
        }

        // The visible buttons and spinners, in data order.
        private List<CWindow> GetFocusableWindows()
        {
            return Windows.FindAll(w => w.Visible && w.Focusable);
        }

        private void SetFocus(CWindow window)
        {
            if (window == mFocus)
            {
                return;
            }
            CButton lost = mFocus as CButton;
            mFocus = window;
            if (lost != null && lost.OnFocus != null)
            {
                lost.OnFocus(false);
            }
            CButton gained = window as CButton;
            if (gained != null && gained.OnFocus != null)
            {
                gained.OnFocus(true);
            }
        }

        private void MoveFocusBy(int delta)
        {
            List<CWindow> focusable = GetFocusableWindows();
            int index = focusable.IndexOf(mFocus) + delta;
            if (mFocus == null)
            {
                index = 0;
            }
            MoveFocus(Math.Clamp(index, 0, Math.Max(focusable.Count - 1, 0)), true);
        }

        private void ChangeSpinner(int delta)
        {
            CSpinner spinner = mFocus as CSpinner;
            if (spinner != null && spinner.Enabled && spinner.Labels.Length > 0)
            {
                spinner.CurrentIndex = (spinner.CurrentIndex + delta + spinner.Labels.Length) % spinner.Labels.Length;
                if (spinner.ChangeCallback != null)
                {
                    spinner.ChangeCallback(spinner, spinner.CurrentIndex);
                }
            }
        }

        // Calls each registered spinner callback once with the spinner's current value.
        internal void RunSpinnerCallbacks()
        {
            foreach (CWindow window in Windows.ToArray())
            {
                CSpinner spinner = window as CSpinner;
                if (spinner != null && spinner.ChangeCallback != null)
                {
                    spinner.ChangeCallback(spinner, spinner.CurrentIndex);
                }
            }
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            RunSpinnerCallbacks();
            ResetFocus();
        }

        protected override void OnClose(bool closingAllLayers)
        {
            mFocus = null;
            if (SaveChanges)
            {
                Engine.Games.CCommonProfileData profile = Engine.Input.API.ControllerManager.GetProfileData<Engine.Games.CCommonProfileData>(0);
                if (profile != null)
                {
                    profile.Save();
                }
                SaveChanges = false;
            }
            base.OnClose(closingAllLayers);
        }

        internal override void HandleInput(CInputFrame input)
        {
            TAction action = new TAction(TAction.EDescriptor.Press, default(TAction.Callback));
            TVector2 stick = input.LeftStick;
            TVector2 previous = input.PreviousLeftStick;
            if (input.KeyPressed(Keys.Up) || input.ButtonPressed(Buttons.DPadUp) || (stick.Y > 0.5f && previous.Y <= 0.5f))
            {
                MoveFocusBy(-1);
            }
            else if (input.KeyPressed(Keys.Down) || input.ButtonPressed(Buttons.DPadDown) || (stick.Y < -0.5f && previous.Y >= -0.5f))
            {
                MoveFocusBy(1);
            }
            else if (input.KeyPressed(Keys.Left) || input.ButtonPressed(Buttons.DPadLeft) || (stick.X < -0.5f && previous.X >= -0.5f))
            {
                ChangeSpinner(-1);
            }
            else if (input.KeyPressed(Keys.Right) || input.ButtonPressed(Buttons.DPadRight) || (stick.X > 0.5f && previous.X <= 0.5f))
            {
                ChangeSpinner(1);
            }
            else if (input.KeyPressed(Keys.Enter) || input.ButtonPressed(Buttons.A))
            {
                OnAccept(action, 0);
            }
            else if (input.KeyPressed(Keys.Escape) || input.ButtonPressed(Buttons.B))
            {
                OnCancel(action, 0);
            }
            else if (input.ButtonPressed(Buttons.X))
            {
                OnXButtonPressed(action, 0);
            }
            else if (input.ButtonPressed(Buttons.Y))
            {
                OnYButtonPressed(action, 0);
            }
        }

        // Presses the focused button: its callback, else the layer its data opens.
        protected virtual void OnAccept(TAction action, EControllerId controllerId)
        {
            CButton button = mFocus as CButton;
            if (button != null && button.Enabled)
            {
                if (button.PressCallback != null)
                {
                    button.PressCallback();
                }
                else if (button.Opens != null)
                {
                    Engine.Gui.API.LayerManager.OpenLayer(button.Opens, null);
                }
            }
        }

        protected virtual void OnCancel(TAction action, EControllerId controllerId)
        {
            CloseThisLayer();
        }

        protected virtual void OnXButtonPressed(TAction action, EControllerId controllerId)
        {
        }

        protected virtual void OnYButtonPressed(TAction action, EControllerId controllerId)
        {
        }

        protected virtual void OnGamePurchased()
        {
        }

        internal void RaiseGamePurchased()
        {
            OnGamePurchased();
        }

        #endregion

        #region Member Variables

        private CWindow mFocus;

        #endregion
    }

    #endregion

    #region CDialog

    public class CDialogParams
    {
        public CDialogParams(CButton.Callback onAccept, CButton.Callback onCancel)
        {
            OnAccept = onAccept;
            OnCancel = onCancel;
        }

        internal CButton.Callback OnAccept { get; private set; }
        internal CButton.Callback OnCancel { get; private set; }
    }

    // A dialog: a Text label and OK; Escape calls the cancel callback its params give, if any.
    public class CDialog : CMenu
    {
        public CDialog(CLayerParams param)
            : base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            mParams = param as CDialogParams;
            RegisterButtonCallback("OK", OnOK);
            base.OnOpen(param);
        }

        private void OnOK()
        {
            if (mParams != null && mParams.OnAccept != null)
            {
                mParams.OnAccept();
            }
            CloseThisLayer();
        }

        protected override void OnCancel(TAction action, EControllerId controllerId)
        {
            if (mParams != null && mParams.OnCancel != null)
            {
                mParams.OnCancel();
            }
            CloseThisLayer();
        }

        private CDialogParams mParams;
    }

    #endregion

    #region CNotificationWindow

    // Shows each notification's text in its Text label for its duration (counted while open), one after the other.
    public class CNotificationWindow : CLayer
    {
        public CNotificationWindow(CLayerParams param)
            : base(param)
        {
        }

        public void AddNotification(string text, int durationMilliseconds)
        {
            mQueue.Enqueue(new KeyValuePair<string, int>(text, durationMilliseconds));
            if (mQueue.Count == 1)
            {
                ShowFirst();
            }
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            if (mQueue.Count > 0)
            {
                mShownTime += elapsed.Milliseconds;
                if (mShownTime >= mQueue.Peek().Value)
                {
                    mQueue.Dequeue();
                    ShowFirst();
                }
            }
        }

        private void ShowFirst()
        {
            mShownTime = 0;
            ChangeLabelText("Text", mQueue.Count > 0 ? mQueue.Peek().Key : "");
        }

        private Queue<KeyValuePair<string, int>> mQueue = new Queue<KeyValuePair<string, int>>();
        private int mShownTime;
    }

    #endregion
}

namespace Engine.Gui.API
{
    #region LayerManager

    // The stack of open layers. A layer asked to close closes when the callback or update that asked returns.
    public static class LayerManager
    {
        #region Methods

        public static CLayer GetLayer(string name)
        {
            CLayer layer;
            return name != null && sLayers.TryGetValue(name, out layer) ? layer : null;
        }

        public static bool LayerIsOpen(string name)
        {
            CLayer layer = GetLayer(name);
            return layer != null && layer.IsOpen;
        }

        public static void OpenLayer(string name, object param)
        {
            OpenLayer(GetLayer(name), param);
        }

        public static void OpenLayer(CLayer layer, object param)
        {
            if (layer == null)
            {
                return;
            }
            sClosing.RemoveAll(c => c.Key == layer);
            if (!layer.IsOpen)
            {
                // an open dialog stays on top, with the focus, until it closes
                int dialog = layer is CDialog ? -1 : sOpen.FindIndex(l => l is CDialog);
                sOpen.Insert(dialog >= 0 ? dialog : sOpen.Count, layer);
                layer.IsOpen = true;
                layer.Open(param);
            }
        }

        public static void CloseLayer(string name)
        {
            CloseLayer(GetLayer(name), false);
        }

        public static void CloseAllLayers()
        {
            foreach (CLayer layer in sOpen)
            {
                CloseLayer(layer, true);
            }
        }

        internal static void CloseLayer(CLayer layer, bool closingAllLayers)
        {
            if (layer != null && layer.IsOpen && !sClosing.Exists(c => c.Key == layer))
            {
                sClosing.Add(new KeyValuePair<CLayer, bool>(layer, closingAllLayers));
            }
        }

        // Closes the layers asked to close, in the order asked.
        internal static void ProcessClosing()
        {
            while (sClosing.Count > 0)
            {
                KeyValuePair<CLayer, bool> closing = sClosing[0];
                sClosing.RemoveAt(0);
                CLayer layer = closing.Key;
                if (layer.IsOpen)
                {
                    sOpen.Remove(layer);
                    layer.IsOpen = false;
                    layer.Close(closing.Value);
                    sPrinted.Remove(layer);
                    Console.WriteLine("[" + layer.Name + "] closed");
                }
            }
        }

        internal static void Reset(IEnumerable<CLayer> layers)
        {
            sLayers.Clear();
            sOpen.Clear();
            sClosing.Clear();
            sPrinted.Clear();
            foreach (CLayer layer in layers)
            {
                sLayers[layer.Name] = layer;
            }
        }

        // The top-most open layer that captures input.
        internal static CLayer InputLayer
        {
            get { return sOpen.FindLast(l => l.CapturesInput); }
        }

        internal static List<CLayer> OpenLayers { get { return new List<CLayer>(sOpen); } }

        // Prints each open layer whose picture changed since it was last printed.
        internal static void Render()
        {
            foreach (CLayer layer in sOpen)
            {
                string picture = layer.Render();
                string printed;
                if (!sPrinted.TryGetValue(layer, out printed) || printed != picture)
                {
                    sPrinted[layer] = picture;
                    Console.WriteLine(picture);
                }
            }
        }

        #endregion

        #region Member Variables

        private static Dictionary<string, CLayer> sLayers = new Dictionary<string, CLayer>();
        private static List<CLayer> sOpen = new List<CLayer>();
        private static List<KeyValuePair<CLayer, bool>> sClosing = new List<KeyValuePair<CLayer, bool>>();
        private static Dictionary<CLayer, string> sPrinted = new Dictionary<CLayer, string>();

        #endregion
    }

    #endregion
}
