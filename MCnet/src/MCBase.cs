namespace MCnet
{
    using prirenix.Common.Base;

    /// <summary>
    /// The MC Base.  This is the base abstract class for all MC* classes
    /// </summary>
    public abstract class MCBase : NotifyPropertyChangedBase, IMCBase
    {
        /// <summary>
        /// Gets Name.
        /// </summary>
        public abstract string Name { get; }
    }
}
