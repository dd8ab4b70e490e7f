using System.IO;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// An automation processor that takes a file product and produces a file product.
    /// </summary>
    public interface IFileProcessor : IAutomationProcessor<IAutomationProduct<FileInfo>, IAutomationProduct<FileInfo>>
    {
    }
}
