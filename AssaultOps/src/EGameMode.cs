/*
 * Game mode kinds: SinglePlayer is 1 and Online is 2.
 */
namespace TaskForce
{
    #region EGameMode

    public enum EGameMode
    {
        SinglePlayer = 1,
        Online
    }

    #endregion
}
