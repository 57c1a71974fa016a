/*
 * Trigger kinds. CGameLevel disables both Ammo and Health triggers when loading finishes.
 */
namespace TaskForce
{
    #region ETriggerId

    public enum ETriggerId
    {
        Ammo = 1,
        Health
    }

    #endregion
}
