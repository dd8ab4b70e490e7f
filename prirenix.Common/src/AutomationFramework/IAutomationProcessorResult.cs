using System.ComponentModel;
using prirenix.Common.Annotations;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// This interface defines a full process operation for an automated flow process.  I.e. this defines
    /// an automation process as a whole, with triggers and logic to act upon the process.
    /// </summary>
    /// <typeparam name="TProduct">The type of the product.</typeparam>
    [PublicAPI]
    public interface IAutomationProcessorResult<out TProduct> where TProduct : class
    {
        /// <summary>
        /// Gets or sets the current status.
        /// </summary>
        [DefaultValue(AutomationProcessor.AutomationStatuses.Failed)]
        AutomationProcessor.AutomationStatuses Status { get; set; }

        /// <summary>
        /// Gets or sets a detailed status message.
        /// </summary>
        [NotNull]
        string StatusMessage { get; set; }

        /// <summary>
        /// Gets the product.
        /// </summary>
        IAutomationProduct<TProduct> ResultProduct { get; }
    }
}
