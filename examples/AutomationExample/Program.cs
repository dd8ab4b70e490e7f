using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using prirenix.Common.AutomationFramework;
using prirenix.Common.AutomationFramework.Examples;
using Statuses = prirenix.Common.AutomationFramework.AutomationProcessor.AutomationStatuses;

namespace AutomationExample
{
    /// <summary>
    /// Runs DemoFileProcessingEngine on the first file given, resuming it once it pauses for
    /// configuration, then DemoProductListEngine on every file given, and prints each status change.
    /// Usage: AutomationExample.exe FILE [FILE...]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: AutomationExample.exe FILE [FILE...]");
                return 2;
            }

            var files = args.Select(arg => new FileInfo(arg)).ToList();
            var fileStatus = RunFileEngine(files[0]).Result;
            var listStatus = RunListEngine(files).Result;
            return fileStatus == Statuses.Completed && listStatus == Statuses.Completed ? 0 : 1;
        }

        private static async Task<Statuses> RunFileEngine(FileInfo file)
        {
            var engine = new DemoFileProcessingEngine();
            Watch(engine);
            engine.Source = new ExampleProduct<FileInfo>(engine, file);
            await engine.RunInitalizerAsync();

            var run = engine.RunProcessorAsync();
            await Task.WhenAny(run, WaitForStatus(engine, Statuses.Configuring));
            if (engine.Status == Statuses.Configuring)
            {
                Console.WriteLine("{0} paused at {1}: {2}", engine.Name, engine.CurrentJob.Name, engine.CurrentJob.StatusMessage);
                Console.WriteLine("Setting DemoProcessor2's BoolOption to True.");
                ((DemoFileProcessorOptions)engine.Options["DemoProcessor2"]).BoolOption = true;
                await WaitForStatus(engine, Statuses.Ready);
                Console.WriteLine("{0} resumed: {1}", engine.Name, engine.StartProcessor());
            }

            var status = await run;
            Console.WriteLine("{0} ended {1}. Result: {2}", engine.Name, status, engine.Result == null ? "none" : engine.Result.Product.FullName);
            await WaitForCleanup(engine);
            return status;
        }

        private static async Task<Statuses> RunListEngine(List<FileInfo> files)
        {
            var engine = new DemoProductListEngine();
            Watch(engine);
            var products = files.Select(file => (IAutomationProduct<FileInfo>)new ExampleProduct<FileInfo>(engine, file)).ToList();
            engine.Source = new ExampleProduct<IList<IAutomationProduct<FileInfo>>>(engine, products);
            await engine.RunInitalizerAsync();

            var status = await engine.RunProcessorAsync();
            Console.WriteLine("{0} ended {1} with {2} result products:", engine.Name, status, engine.Result == null ? 0 : engine.Result.Product.Count);
            foreach (var product in engine.Result == null ? new List<IAutomationProduct<FileInfo>>() : engine.Result.Product)
                Console.WriteLine("  {0} (by {1})", product.Product.FullName, product.CreatorProcessor.Name);
            await WaitForCleanup(engine);
            return status;
        }

        private static void Watch(AutomationProcessor engine)
        {
            // The engine's own handlers run first and may move the status on before this one runs,
            // so a status is printed once, when it is first seen.
            Statuses? last = null;
            engine.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Status" && engine.Status != last)
                {
                    last = engine.Status;
                    Console.WriteLine("{0:HH:mm:ss} {1} Status: {2}", DateTime.Now, engine.Name, engine.Status);
                }
            };
        }

        /// <summary>
        /// RunProcessorAsync returns once the engine has finished, while its completion cleanup still
        /// runs; the process waits for that cleanup, which ends with the progress at 100, before it exits.
        /// </summary>
        private static async Task WaitForCleanup(AutomationProcessor engine)
        {
            while (engine.Status == Statuses.Completed && engine.ProgressPercentage != 100)
                await Task.Delay(100);
        }

        private static async Task WaitForStatus(AutomationProcessor engine, Statuses status)
        {
            while (engine.Status != status && !engine.HasFinished)
                await Task.Delay(100);
        }
    }

    /// <summary>
    /// A product of this example: the creator processor, its options and the product itself.
    /// </summary>
    internal class ExampleProduct<TProduct> : AutomationProduct<TProduct> where TProduct : class
    {
        public ExampleProduct(IAutomationProcessor creatorProcessor, TProduct product)
        {
            CreatorProcessor = creatorProcessor;
            Options = creatorProcessor.Options;
            Product = product;
        }

        public override IAutomationProduct<TProduct> CloneProduct(IAutomationProcessor processor)
        {
            return new ExampleProduct<TProduct>(processor, Product);
        }
    }
}
