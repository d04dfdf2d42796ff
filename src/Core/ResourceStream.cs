namespace Miko2.Core
{
    /// <summary>
    /// Defines a resource.
    /// </summary>
    public abstract class ResourceStream
    {
        /// <summary>
        /// Gets or sets the name of the resource stream.
        /// </summary>
        public string Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the type of the resource.
        /// </summary>
        public ResourceStreamType Type
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this resource is ready to be used.
        /// </summary>
        public bool Ready
        {
            // Publicly settable, unlike Name and Type, which only subclasses set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the inner object of the resource.
        /// </summary>
        public object InnerStream
        {
            // Untyped, so callers cast it to whatever the resource type holds.
            get;
            set;
        }
    }
}
