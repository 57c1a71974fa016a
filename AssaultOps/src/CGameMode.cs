/*
 * Game-mode layer that turns player input into commands for the local character. When the layer
 * captures input, the constructor registers one action group built by CreatePlayerInputGroup.
 * Keyboard bindings are added only on PC, while gamepad bindings are added on every platform. Each
 * handler looks up the local character for the controller that fired the action, casts it to
 * CLocalCharacter, and does nothing if that fails; every handler except the walk ones also
 * requires the character to be playing. Pressing fire sets Running to false and releasing it sets
 * Running back to true.
 */
using Microsoft.Xna.Framework.Input;
using Engine;
using Engine.Graphics;
using Engine.Gui;
using Engine.Input;
using Engine.Physics;
using Engine.Games;
using Engine.Games.Action;
using Engine.Logic;
using Engine.Online;
using Engine.Audio;

namespace TaskForce
{
    public class CGameMode : Engine.Games.Action.CGameMode
    {
        public CGameMode(CLayerParams param) : base(param)
        {
            // Player input group.
            if (CaptureInput)
            {
                AddInputActionGroup(CreatePlayerInputGroup());
            }
        }
        protected override void OnOpen(object param)
        {
            // Base.
            base.OnOpen(param);
        }
        protected override void OnClose(bool closingAllLayers)
        {
            // Base.
            base.OnClose(closingAllLayers);
        }
        public override void Update(TTime elapsed)
        {
            // Base.
            base.Update(elapsed);
        }
        public override void QuitLevel(bool closingAllLayers)
        {
            // Base.
            base.QuitLevel(closingAllLayers);
        }
        /// <summary>
        /// Looked up by the name "Free" from the camera manager on every access; the result is not
        /// cached.
        /// </summary>
        protected override IFreeCamera FreeCamera { get { return Engine.Graphics.API.CameraManager.GetCamera<IFreeCamera>("Free"); } }
        #region Methods [private]

        /// <summary>
        /// One key or button can carry separate Press, Hold and Release actions: Space and the A
        /// button map to fire, repeat fire and stop firing.
        /// </summary>
        private CActionGroup CreatePlayerInputGroup()
        {
            CActionGroup group = new CActionGroup();

            // Keyboard bindings exist only on PC. The gamepad bindings below are added everywhere,
            // so a PC gets both sets.
            if (CPlatform.IsPC)
            {
                group.AddAction(new TAction(TAction.EDescriptor.Press, Keys.Tab, OnChangeCamera));
                group.AddAction(new TAction(TAction.EDescriptor.Press, Keys.PageDown, OnNextWeapon));
                group.AddAction(new TAction(TAction.EDescriptor.Press, Keys.PageUp, OnPrevWeapon));
                group.AddAction(new TAction(TAction.EDescriptor.Press, Keys.Escape, OnPause));
                // Each held arrow walks with a fixed unit vector, and each arrow release calls
                // OnStopWalking, whichever arrow it was.
                group.AddAction(new TAction(TAction.EDescriptor.Hold, Keys.Up, OnWalkForwardDigital));
                group.AddAction(new TAction(TAction.EDescriptor.Hold, Keys.Down, OnWalkBackwardDigital));
                group.AddAction(new TAction(TAction.EDescriptor.Hold, Keys.Left, OnWalkLeftDigital));
                group.AddAction(new TAction(TAction.EDescriptor.Hold, Keys.Right, OnWalkRightDigital));
                group.AddAction(new TAction(TAction.EDescriptor.Release, Keys.Up, OnStopWalking));
                group.AddAction(new TAction(TAction.EDescriptor.Release, Keys.Down, OnStopWalking));
                group.AddAction(new TAction(TAction.EDescriptor.Release, Keys.Left, OnStopWalking));
                group.AddAction(new TAction(TAction.EDescriptor.Release, Keys.Right, OnStopWalking));
                group.AddAction(new TAction(TAction.EDescriptor.Press, Keys.R, OnReloadWeapon));
                group.AddAction(new TAction(TAction.EDescriptor.Press, Keys.Space, OnFireWeapon));
                group.AddAction(new TAction(TAction.EDescriptor.Hold, Keys.Space, OnRepeatFireWeapon));
                group.AddAction(new TAction(TAction.EDescriptor.Release, Keys.Space, OnStopFiringWeapon));
            }
            // XBox360 buttons.
            TAction.EDescriptor press = TAction.EDescriptor.Press;
            TAction.EDescriptor release = TAction.EDescriptor.Release;
            TAction.EDescriptor hold = TAction.EDescriptor.Hold;

            // The thumbsticks bind without a button and pass their axes through TAction.Analog:
            // the left stick walks and the right stick aims.
            group.AddAction(new TAction(press, Buttons.Start, OnPause));
            group.AddAction(new TAction(TAction.EDescriptor.LeftThumbstick, OnWalkAnalog));
            group.AddAction(new TAction(TAction.EDescriptor.RightThumbstick, OnAimAnalog));
            group.AddAction(new TAction(press, Buttons.A, OnFireWeapon));
            group.AddAction(new TAction(hold, Buttons.A, OnRepeatFireWeapon));
            group.AddAction(new TAction(release, Buttons.A, OnStopFiringWeapon));
            group.AddAction(new TAction(press, Buttons.X, OnReloadWeapon));
            group.AddAction(new TAction(press, Buttons.RightShoulder, OnNextWeapon));
            group.AddAction(new TAction(press, Buttons.LeftShoulder, OnPrevWeapon));

            return group;
        }
        /// <summary>
        /// Walk vectors are in stick space: forward is (0,1), back (0,-1), left (-1,0) and right
        /// (1,0). The walk handlers pass the vector on regardless of the character's playing state.
        /// </summary>
        private void OnWalkForwardDigital(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null)
            {
                player.Walk(new TVector2(0f, 1f));
            }
        }
        private void OnWalkBackwardDigital(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null)
            {
                player.Walk(new TVector2(0f, -1f));
            }
        }
        private void OnWalkLeftDigital(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null)
            {
                player.Walk(new TVector2(-1f, 0f));
            }
        }
        private void OnWalkRightDigital(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null)
            {
                player.Walk(new TVector2(1f, 0f));
            }
        }
        /// <summary>
        /// Stick axes pass through unscaled, so a half-pushed stick gives a shorter vector than the
        /// digital ones, for example (0, 0.5) instead of (0, 1).
        /// </summary>
        private void OnWalkAnalog(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null)
            {
                player.Walk(new TVector2(action.Analog.X, action.Analog.Y));
            }
        }
        /// <summary>
        /// Stops walking only while the character is playing.
        /// </summary>
        private void OnStopWalking(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null && player.IsPlaying)
            {
                player.StopWalking();
            }
        }
        /// <summary>
        /// The right stick's axes go straight to Aim.
        /// </summary>
        private void OnAimAnalog(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null && player.IsPlaying)
            {
                player.Aim(new TVector2(action.Analog.X, action.Analog.Y));
            }
        }
        private void OnChangeCamera(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null && player.IsPlaying)
            {
                player.ChangeCamera();
            }
        }
        private void OnNextWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null && player.IsPlaying)
            {
                player.SelectNextWeapon();
            }
        }
        private void OnPrevWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null && player.IsPlaying)
            {
                player.SelectPreviousWeapon();
            }
        }
        /// <summary>
        /// A single press stops running and calls FireWeapon with false; the Hold binding calls
        /// OnRepeatFireWeapon, which passes true.
        /// </summary>
        private void OnFireWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null && player.IsPlaying)
            {
                player.Running = false;
                player.FireWeapon(false);
            }
        }
        private void OnRepeatFireWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null && player.IsPlaying)
            {
                player.Running = false;
                player.FireWeapon(true);
            }
        }
        /// <summary>
        /// Releasing fire sets Running to true, whatever its value was before firing began.
        /// </summary>
        private void OnStopFiringWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null && player.IsPlaying)
            {
                player.Running = true;
            }
        }
        private void OnReloadWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter player = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (player != null && player.IsPlaying)
            {
                player.ReloadWeapon();
            }
        }
        /// <summary>
        /// Flips the physics simulator's rigid-body renderer flag on each call.
        /// </summary>
        private void OnRenderPhysics(TAction action, EControllerId controllerId)
        {
            Engine.Physics.API.Simulator.RigidBodyRendererEnabled = !Engine.Physics.API.Simulator.RigidBodyRendererEnabled;
        }
        #endregion
    }
}
