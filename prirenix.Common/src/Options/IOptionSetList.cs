using System.Collections.Generic;
using System.ComponentModel;

namespace prirenix.Common.Options
{
    /// <summary>
    /// Represents an option that is a collection of other <see cref="OptionSet" />s.
    /// </summary>
    public interface IOptionSetList : IOptionSet, ICollection<OptionSet>
    {
        /// <summary>
        /// Gets or sets the <see cref="OptionSet"/> with the specified name.
        /// <exception cref="ArgumentNullException">key is null</exception>
        /// <exception cref="KeyNotFoundException">The property is retrieved and key does not exist in the collection.</exception>
        /// </summary>
        /// <value>The <see cref="OptionSet"/> with the specified name.</value>
        OptionSet this[string name] { get; set; }

        /// <summary>
        /// Gets a collection containing the names of the option sets.
        /// </summary>
        ICollection<string> Keys { get; }

        /// <summary>
        /// Determines whether the <see cref="IOptionSetList"/> contains an option set with the specified key.
        /// </summary>
        /// <param name="name">The name of the option set to locate.</param>
        /// <returns><c>true</c> if the <see cref="IOptionSetList"/> contains an option set that has the specified name; otherwise, <c>false</c>.</returns>
        bool ContainsKey(string name);

        /// <summary>
        /// Gets the option set associated with the specified name.
        /// </summary>
        /// <param name="name">The name of the option set to get.</param>
        /// <param name="value">When this method returns, the option set associated with the specified name, if the name is found; otherwise, <c>null</c>. This parameter is passed uninitialized.</param>
        /// <returns><c>true</c> if the collection contains an element with the specified key; otherwise, <c>false</c>.</returns>
        bool TryGetValue(string name, out OptionSet value);

        /// <summary>
        /// Occurs when the option set has been changed.
        /// </summary>
        event ListChangedEventHandler ListChanged;
    }
}
