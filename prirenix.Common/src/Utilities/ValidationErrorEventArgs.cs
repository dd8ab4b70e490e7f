using System;

namespace prirenix.Common.Utilities
{
    /// <summary>
    /// The arguments of a validation error event.
    /// </summary>
    public class ValidationErrorEventArgs : EventArgs
    {
    }
}
