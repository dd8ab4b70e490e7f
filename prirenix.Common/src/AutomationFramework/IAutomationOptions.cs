using prirenix.Common.Annotations;
using prirenix.Common.Options;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// The options of an automation processor or product: a list of option sets held by name.
    /// </summary>
    [PublicAPI]
    public interface IAutomationOptions : IOptionSetList
    {
        /// <summary>
        /// Gets an independent copy of these options and every option set they hold.
        /// </summary>
        /// <returns>The copy.</returns>
        IAutomationOptions DeepClone();
    }
}
