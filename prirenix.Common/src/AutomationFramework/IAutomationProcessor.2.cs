using System.ComponentModel;
using prirenix.Common.Annotations;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// This interface describes the requirements for a simple Automation Flow process.  This interface is
    /// designed to provide a contract for a simple automation process with a source object and a
    /// product or result object.
    /// </summary>
    /// <typeparam name="TSource">The type of the source.</typeparam>
    /// <typeparam name="TResult">The type of the product.</typeparam>
    [PublicAPI]
    public interface IAutomationProcessor<TSource, out TResult> : IAutomationProcessor
        where TSource : IAutomationProduct<object>
        where TResult : IAutomationProduct<object>
    {
        /// <summary>
        /// Gets a value indicating whether the source object initializes this processor.  If <c>true</c>
        /// then <see cref="StartInitializer" /> should complete quickly since it is simply
        /// initializing the class (and not performing any heavy lifting), while <see cref="StartProcessor" />
        /// performs the actual action.  If <c>false</c> then initalizing is handled inside
        /// <see cref="StartInitializer" />.
        /// </summary>
        [DefaultValue(true)]
        bool SourceInitializes { get; }

        /// <summary>
        /// Gets a value indicating whether the source must exists and be valid in order to start the processor.
        /// </summary>
        [DefaultValue(false)]
        bool RequireSourceExists { get; }

        /// <summary>
        /// Gets or sets the source of the process.
        /// </summary>
        [NotNull]
        TSource Source { get; set; }

        /// <summary>
        /// Gets the result of the process.
        /// </summary>
        [NotNull]
        TResult Result { get; }

        /// <summary>
        /// Gets a value indicating whether the result object must exists and be valid in order to start the processor.
        /// </summary>
        [DefaultValue(true)]
        bool RequireResultExists { get; }
    }
}
