/*
 * Aiming sensitivity settings. Medium is 0, so it is the enum default.
 */
using Engine.Games.API;

namespace TaskForce
{
    #region EAimingSensitivity

    public enum EAimingSensitivity
    {
        Medium,
        High,
        Low
    }

    #endregion
}
