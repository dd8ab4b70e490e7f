namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// Makes the copies of products that a processor keeps as its own Source and Result.
    /// </summary>
    public static class AutomationProductFactory
    {
        /// <summary>
        /// Clones the product for the given processor, or returns null for a null product.
        /// </summary>
        public static IAutomationProduct<object> CloneAutomationProduct(IAutomationProcessor processor, IAutomationProduct<object> product)
        {
            if (product == null)
                return null;

            return product.CloneProduct(processor);
        }
    }
}
