/*
 * Animation ids numbered from 1. Each member is one higher than the last, so Spawn is 1 and Stab
 * is 15, and no member is 0.
 */
using Engine.Physics;
using Engine.Games;
using Engine.Games.Action;
using Engine.Games.API;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Input;
using Engine.Audio;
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
        Death,
        TurnLeft,
        TurnRight,
        Stab
    }

    #endregion
}
