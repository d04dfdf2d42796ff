namespace Miko2.Game
{
    /// <summary>
    /// Defines a main character.
    /// </summary>
    public enum CharacterType
    {
        /// <summary>
        /// Kaede is the default value; the defined range is 0 to 2.
        /// </summary>
        Kaede = 0,
        Sanae,
        Yuu,
    }

    /// <summary>
    /// Defines a character's movement animation state.
    /// </summary>
    public enum CharacterAnimation
    {
        Straight = 0,
        Left,
        Right
    };

    /// <summary>
    /// Defines a <see name="Player"/>'s current state.
    /// </summary>
    public enum PlayerInternalState
    {
        /// <summary>
        /// Disabled, being 0, is the default for uninitialized fields.
        /// </summary>
        Disabled = 0,
        Normal,
        Dead,
        Reviving,
    };
}
