namespace prirenix.Common.Utilities
{
    /// <summary>
    /// Defines the delegate to use for Validation events.
    /// </summary>
    /// <param name="sender">The source object for the event</param>
    /// <param name="args">The event's arguements <seealso cref="ValidationErrorEventArgs"/> </param>
    public delegate void ValidationErrorEventHandler(object sender, ValidationErrorEventArgs args);

    /// <summary>
    /// Denifes the delegate to use for Validation cleared events.
    /// </summary>
    /// <param name="sender">The source object for the event</param>
    /// <param name="args">The event's arguements <seealso cref="ValidationErrorEventArgs"/> </param>
    public delegate void ValidationErrorClearedEventHandler(object sender, ValidationErrorEventArgs args);

    /// <summary>
    /// Provides an interface for errors that receive validation triggered errors.
    /// </summary>
    /// <remarks>
    /// This class provides the ability to save validation triggered errors and supresses the normally thrown exception.
    /// </remarks>
    public interface INotifyValidationError
    {
        /// <summary>
        /// Occurs when a validation error is triggered.
        /// </summary>
        event ValidationErrorEventHandler ValidationError;

        /// <summary>
        /// Occurs when a validation error is cleared.
        /// </summary>
        event ValidationErrorClearedEventHandler ValidationErrorCleared;
    }
}
