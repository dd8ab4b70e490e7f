namespace MCnet
{
    /// <summary>
    /// A Media Center module or part that has a name.
    /// </summary>
    public interface IMCBase
    {
        /// <summary>
        /// Gets Name.
        /// </summary>
        string Name { get; }
    }
}
