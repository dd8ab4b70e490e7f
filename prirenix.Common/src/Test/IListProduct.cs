using System.Collections.Generic;
using System.IO;
using prirenix.Common.Annotations;

namespace prirenix.Common.Test
{
    /// <summary>
    /// This interface describes the requirements for a object that is a list of objects produced in the context of the Automation
    /// Flow process.
    /// </summary>
    [UsedImplicitly]
    internal interface IListProduct : ITestProduct<List<FileInfo>>
    {
        /// <summary>
        /// Gets the product method.
        /// </summary>
        [UsedImplicitly]
        bool ListMethod();
    }
}
