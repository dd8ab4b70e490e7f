using System.IO;
using prirenix.Common.Annotations;

namespace prirenix.Common.Test
{
    /// <summary>
    /// This interface describes the requirements for a derived object produced in the context of the Automation
    /// Flow process.
    /// </summary>
    [UsedImplicitly]
    public interface IDerivedProduct : ITestProduct<FileInfo>
    {
        /// <summary>
        /// Gets the product method.
        /// </summary>
        [UsedImplicitly]
        bool DerivedProductMethod();
    }
}
