namespace Miko2.Core
{
    /// <summary>
    /// Defines the kind of resource stream.
    /// </summary>
    public enum ResourceStreamType
    {
        /// <summary>
        /// Texture, being 0, is this enum's default value.
        /// </summary>
        Texture = 0,
        Audio = 1,
    }
}
