using System.IO;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    ///     File Processing Engine.
    /// </summary>
    public abstract class FileProcessingEngine : ProcessorListEngine<IAutomationProduct<FileInfo>>
    {
        /// <summary>
        ///     Gets the engine processor Result
        /// </summary>
        /// <param name="product">The product.</param>
        /// <returns></returns>
        protected override IAutomationProcessorResult<object> GetProcessorResult(IAutomationProduct<FileInfo> product)
        {
            // The engine's result is the product it was given, unchanged, so the file leaves the
            // engine as the same product object that came in.
            return new AutomationProcessorResult<FileInfo>
            {
                ResultProduct = product
            };
        }
    }
}
