namespace TaskForce
{
    #region CRemotePlayerProperties

    // Setup of a remote player, kept in its IPlayer.CustomData.
    public class CRemotePlayerProperties
    {
        #region Properties

        public int CharacterTemplateIndex { get; set; }
        /// <summary>
        /// Stored as given; the array is not copied here.
        /// </summary>
        public byte[] AvatarDescription { get; set; }
        public int Team { get; set; }

        #endregion
    }

    #endregion
}
