using Engine.Physics;
using Engine.Physics.Actors;
using Engine.Cameras;
using Engine.Games;
using Engine.Games.Action;
using Engine.Games.Action.Collisions;
using Engine.Games.Action.AI;
using Engine.Games.Action.Cameras;
using Engine.Games.Action.Camera;
using Engine.Games.API;
using Engine.Games.Input;
using Engine.Games.UI;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Resources;
using Engine.Input;
using Engine.Audio;
using Engine.Drawing;
using Engine.Networking;
using Engine.Math;
using Engine.Online;
using Engine.Online.API;

namespace TaskForce
{
    #region EAnimationId

    public enum EAnimationId
    {
        Spawn = 1,
        Idle,
        Walk,
        WalkBackwards,
        StrafeLeft,
        StrafeRight,
        Run,
        Reload,
        Hit,
        Pose,
        Swap,
        Death
    }

    #endregion
}
