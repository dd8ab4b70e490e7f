using NLog.Targets;

namespace prirenix.Common.Logging
{
    /// <summary>
    /// Writes every logged line to the console.
    /// </summary>
    public class SimpleConsoleLogger : SimpleLogTarget
    {
        protected override Target CreateTarget()
        {
            return new ConsoleTarget { Layout = "${message}" };
        }
    }
}
