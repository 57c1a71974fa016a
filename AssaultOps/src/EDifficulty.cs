/*
 * Difficulty levels Easy, Medium and Hard, valued 0, 1 and 2.
 */
namespace TaskForce
{
    #region EDifficulty

    public enum EDifficulty
    {
        Easy,
        Medium,
        Hard
    }

    #endregion
}
