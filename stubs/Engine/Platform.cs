// Plain stand-in for the unavailable engine: platform, reflection, exception screen, the layer base and small
// placement-free types. The renderer is text on standard output.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Engine.Gui;
using Engine.Input;
using Microsoft.Xna.Framework;

namespace Engine
{
    #region CPlatform

    public static class CPlatform
    {
        #region Properties

        public static bool IsPC { get { return true; } }

        // No billing service here: the game stays unpaid unless a test calls PurchaseFullVersion.
        public static bool IsDemoVersion { get; private set; } = true;

        #endregion

        #region Methods

        public static void ShowMarketplaceDialog(PlayerIndex playerIndex)
        {
            Console.WriteLine("marketplace shown for " + playerIndex);
        }

        public static void ShowInviteDialog(PlayerIndex playerIndex)
        {
            Console.WriteLine("invite dialog shown for " + playerIndex);
        }

        // Test only: completes a purchase of the full version and tells the open menus.
        public static void PurchaseFullVersion()
        {
            IsDemoVersion = false;
            foreach (CLayer layer in Engine.Gui.API.LayerManager.OpenLayers)
            {
                CMenu menu = layer as CMenu;
                if (menu != null)
                {
                    menu.RaiseGamePurchased();
                }
            }
            Engine.Gui.API.LayerManager.ProcessClosing();
        }

        // Test only: back to the unpaid trial.
        public static void ResetPurchase()
        {
            IsDemoVersion = true;
        }

        #endregion
    }

    #endregion

    #region CReflectionHelper

    public static class CReflectionHelper
    {
        #region Methods

        public static void AddCurrentAssembly()
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            if (!sAssemblies.Contains(assembly))
            {
                sAssemblies.Add(assembly);
            }
        }

        // Finds a class by its full name in the added assemblies, else an engine class by its simple name; null if none.
        private static Type FindType(string className)
        {
            foreach (Assembly assembly in sAssemblies)
            {
                Type type = assembly.GetType(className);
                if (type != null)
                {
                    return type;
                }
            }
            foreach (Type type in typeof(CReflectionHelper).Assembly.GetTypes())
            {
                if (type.FullName == className || type.Name == className)
                {
                    return type;
                }
            }
            return null;
        }

        internal static T Create<T>(string className, params object[] args)
        {
            Type type = FindType(className);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return (T)Activator.CreateInstance(type, flags, null, args, null);
        }

        #endregion

        #region Member Variables

        private static List<Assembly> sAssemblies = new List<Assembly>();

        #endregion
    }

    #endregion

    #region CExceptionHandler

    // The exception screen: prints the exception instead of the game.
    public class CExceptionHandler : IDisposable
    {
        #region Constructors

        public CExceptionHandler(Exception exception, string fontName)
        {
            mException = exception;
        }

        #endregion

        #region Methods

        public void Run()
        {
            Console.WriteLine("[Exception] " + mException.GetType().Name + ": " + mException.Message);
        }

        public void Dispose()
        {
        }

        #endregion

        #region Member Variables

        private Exception mException;

        #endregion
    }

    #endregion

    #region CLayer

    public class CLayer
    {
        #region Constructors

        protected CLayer(CLayerParams param)
        {
            mParams = param;
            foreach (XElement element in param.Windows)
            {
                mWindows.Add(CWindow.Create(element));
            }
        }

        #endregion

        #region Properties

        public bool IsOpen { get; internal set; }

        internal string Name { get { return mParams.Name; } }
        internal List<CWindow> Windows { get { return mWindows; } }
        internal virtual bool CapturesInput { get { return false; } }

        #endregion

        #region Methods

        protected virtual void OnOpen(object param)
        {
        }

        protected virtual void OnClose(bool closingAllLayers)
        {
        }

        public virtual void Update(TTime elapsed)
        {
        }

        protected void CloseThisLayer()
        {
            Engine.Gui.API.LayerManager.CloseLayer(this, false);
        }

        protected void HideWindow(string name, bool hide)
        {
            CWindow window = GetWindow(name);
            if (window != null)
            {
                window.Visible = !hide;
            }
        }

        // The number of windows named prefix1, prefix2, ... one after the other.
        internal int CountRows(string prefix)
        {
            int rows = 0;
            while (GetWindow(prefix + (rows + 1)) != null)
            {
                rows++;
            }
            return rows;
        }

        protected CWindow GetWindow(string name)
        {
            return mWindows.Find(w => w.Name == name);
        }

        public void ChangeLabelText(string labelName, string text)
        {
            ChangeLabelText(labelName, new StringBuilder(text ?? ""));
        }

        protected void ChangeLabelText(string labelName, StringBuilder text)
        {
            CLabel label = GetWindow(labelName) as CLabel;
            if (label != null)
            {
                label.Text = text;
            }
        }

        internal void Open(object param)
        {
            OnOpen(param);
        }

        internal void Close(bool closingAllLayers)
        {
            OnClose(closingAllLayers);
        }

        internal virtual void HandleInput(CInputFrame input)
        {
        }

        internal virtual CWindow FocusedWindow { get { return null; } }

        // The layer's picture: its name and its visible windows in data order; the focus shows while it takes the input.
        internal string Render()
        {
            StringBuilder text = new StringBuilder("[" + Name + "]");
            foreach (CWindow window in mWindows)
            {
                if (window.Visible)
                {
                    text.Append(' ').Append(window.Render(window == FocusedWindow && this == Engine.Gui.API.LayerManager.InputLayer));
                }
            }
            return text.ToString();
        }

        #endregion

        #region Member Variables

        private CLayerParams mParams;
        private List<CWindow> mWindows = new List<CWindow>();

        #endregion
    }

    #endregion

    #region ICamera

    public interface ICamera
    {
        TVector2 Project3dTo2d(TVector3 position);
    }

    #endregion
}

namespace Engine.Xna
{
    #region CXnaExtensions

    public static class CXnaExtensions
    {
        public static Vector2 ToXnaVector2(this TVector2 vector)
        {
            return new Vector2(vector.X, vector.Y);
        }
    }

    #endregion
}

namespace Engine.Animation
{
    public delegate void CAnimationEventHandler(int eventIndex);
}

namespace Engine.AI
{
    #region IPathFinder

    public interface IPathFinder
    {
        TVector3 StartPoint { get; set; }
        TVector3 EndPoint { get; set; }
        bool ValidWalkDirection { get; }
        TVector3 WalkDirection { get; }
        bool EndPointReached(float distance);
    }

    #endregion
}
