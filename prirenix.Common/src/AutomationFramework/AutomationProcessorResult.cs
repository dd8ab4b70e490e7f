namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// The outcome of one processor run: its status, a message and the product it made.
    /// </summary>
    /// <typeparam name="TProduct">The type of the product.</typeparam>
    public class AutomationProcessorResult<TProduct> : IAutomationProcessorResult<TProduct> where TProduct : class
    {
        private AutomationProcessor.AutomationStatuses _status = AutomationProcessor.AutomationStatuses.Failed;

        private string _statusMessage = string.Empty;

        public AutomationProcessor.AutomationStatuses Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { _statusMessage = value; }
        }

        public IAutomationProduct<TProduct> ResultProduct { get; set; }
    }
}
