using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    ///     Automation File Processor Class
    /// </summary>
    public abstract class FileProcessor : AutomationProcessor<IAutomationProduct<FileInfo>>, IFileProcessor
    {
        /// <summary>
        ///     Class Logger
        /// </summary>
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Processes this instance.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        protected sealed override async Task<IAutomationProcessorResult<object>> Process(CancellationToken cancellationToken)
        {
            // Sealed so that every file processor takes its work through ProcessFile, whose typed
            // FileInfo result is handed back as the general result the base processor expects.
            return await ProcessFile(cancellationToken);
        }

        /// <summary>
        ///     Processes a file.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        protected abstract Task<AutomationProcessorResult<FileInfo>> ProcessFile(CancellationToken cancellationToken);
    }
}
