/*
 * Drives the automation processors and engines through their public run methods and checks the
 * statuses, messages and results they end with. Each test builds file products in its own
 * temporary folder and calls RunInitalizerAsync before RunProcessorAsync. For runs that pause or
 * get cancelled, the test keeps the RunProcessorAsync task, acts on the processor, and then awaits
 * that task. The nested StepProcessor, GatedListEngine and StepEngine let a test choose the
 * reported status, force a throw, a cancellation wait or a missing result file, block job queue
 * builds, or chain jobs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using prirenix.Common.AutomationFramework;
using prirenix.Common.AutomationFramework.Examples;
using Xunit;
using Statuses = prirenix.Common.AutomationFramework.AutomationProcessor.AutomationStatuses;

namespace prirenix.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so every test gets its
    /// own folder.
    /// </summary>
    public class AutomationTests : IDisposable
    {
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

        public void Dispose()
        {
            _folder.Delete(true);
        }

        /// <summary>
        /// Creates the file on disk, with its own name as its text, and wraps it in a FileProduct
        /// owned by a fresh DemoFileProcessor.
        /// </summary>
        private FileProduct NewFileProduct(string name)
        {
            var file = new FileInfo(Path.Combine(_folder.FullName, name));
            File.WriteAllText(file.FullName, name);
            return FileProduct.GetAutomationFileProduct(new DemoFileProcessor(), file);
        }

        private static async Task WaitFor(Func<bool> condition)
        {
            // Polls at most 600 times, 100 ms apart, which is about a minute. The Assert below
            // checks the condition once more, so a timeout fails the test instead of returning
            // quietly.
            for (var i = 0; i < 600 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition());
        }

        [Fact]
        public async Task ADemoFileProcessorWaitsForBoolOptionThenCompletesWithASeparateResult()
        {
            var source = NewFileProduct("one.txt");
            var processor = new DemoFileProcessor { Source = source };

            // With BoolOption and ConfigurationProperty both false, the initializer stops in
            // Configuring and explains what is needed.
            Assert.Equal(Statuses.Configuring, await processor.RunInitalizerAsync());
            Assert.Equal("DemoFileProcessor.ConfigurationProperty or this Processor's BoolOption must be True to continue.", processor.StatusMessage);

            // Only the option is set and RunInitalizerAsync is not called again, so the test
            // expects the processor to reach Ready by itself.
            processor.DemoFileProcessorOptions.BoolOption = true;
            await WaitFor(() => processor.Status == Statuses.Ready);

            Assert.Equal(Statuses.Completed, await processor.RunProcessorAsync());
            Assert.Equal(100, processor.ProgressPercentage);
            Assert.NotSame(processor.Source, processor.Result);
            Assert.Equal(source.Product.FullName, processor.Result.Product.FullName);
        }
    
        [Fact]
        public async Task CancellingWhileProcessingEndsCanceled()
        {
            var cancel = new CancellationTokenSource();
            // ConfigurationProperty is true, so initialization goes straight to Ready and the run
            // can start at once.
            var processor = new DemoFileProcessor { Source = NewFileProduct("one.txt"), ConfigurationProperty = true, CancelToken = cancel.Token };
            Assert.Equal(Statuses.Ready, await processor.RunInitalizerAsync());

            var run = processor.RunProcessorAsync();
            await Task.Delay(1000);
            cancel.Cancel();

            Assert.Equal(Statuses.Canceled, await run);
            // Waits three more seconds and checks again, so a status change after the returned
            // Canceled would fail the test.
            await Task.Delay(3000);
            Assert.Equal(Statuses.Canceled, processor.Status);
        }
    
        [Fact]
        public async Task TheFileEngineStopsInConfiguringAtItsSecondProcessorAndResumesOnceBoolOptionIsSet()
        {
            var source = NewFileProduct("one.txt");
            var engine = new DemoFileProcessingEngine { Source = source };
            Assert.Equal(Statuses.Ready, await engine.RunInitalizerAsync());

            var run = engine.RunProcessorAsync();
            // The first job completes, and the engine stops at its second job, DemoProcessor2, in
            // Configuring while run stays pending.
            await WaitFor(() => engine.Status == Statuses.Configuring);
            Assert.Equal("DemoProcessor2", engine.CurrentJob.Name);
            Assert.Equal(Statuses.Completed, engine.JobQueue[0].Status);

            ((DemoFileProcessorOptions)engine.Options["DemoProcessor2"]).BoolOption = true;
            // The engine's Options are keyed by job name. Once DemoProcessor2's BoolOption is set,
            // the engine must come back to Ready; StartProcessor then continues, and the run task
            // awaited earlier must end Completed.
            await WaitFor(() => engine.Status == Statuses.Ready);
            engine.StartProcessor();

            Assert.Equal(Statuses.Completed, await run);
            Assert.Equal(source.Product.FullName, engine.Result.Product.FullName);
        }
    
        [Fact]
        public async Task TheListEngineRunsOneInitializedProcessorPerFileAndCompletesWithOneProductEach()
        {
            var files = new List<IAutomationProduct<FileInfo>> { NewFileProduct("a.txt"), NewFileProduct("b.txt"), NewFileProduct("c.txt") };
            var engine = new DemoProductListEngine();
            // The list product takes the engine as its owner, so it is built after the engine
            // exists and assigned afterwards.
            engine.Source = ListProduct<IAutomationProduct<FileInfo>>.GetAutomationListProduct(engine, files);

            Assert.Equal(Statuses.Ready, await engine.RunInitalizerAsync());
            Assert.Equal(3, engine.JobQueue.Count);
            // Initializing the engine builds one job per list item (a.txt, b.txt and c.txt give
            // three) and initializes each job.
            Assert.All(engine.JobQueue, job => Assert.True(job.HasInitialized));

            Assert.Equal(Statuses.Completed, await engine.RunProcessorAsync());
            // Compares the paths in order, so the result list must keep the order of the source
            // list.
            Assert.Equal(files.Select(file => file.Product.FullName), engine.Result.Product.Select(item => item.Product.FullName));
        }

        [Fact]
        public async Task TheListEngineStillBuildsTheQueueOfTheLatestSourceAfterABuildWasCanceled()
        {
            var engine = new GatedListEngine();
            // Gate starts set, so this first queue build runs without blocking.
            engine.Source = ListProduct<IAutomationProduct<FileInfo>>.GetAutomationListProduct(engine, new List<IAutomationProduct<FileInfo>> { NewFileProduct("a.txt") });
            Assert.Equal(Statuses.Ready, await engine.RunInitalizerAsync());
            var second = ListProduct<IAutomationProduct<FileInfo>>.GetAutomationListProduct(engine, new List<IAutomationProduct<FileInfo>> { NewFileProduct("b.txt"), NewFileProduct("c.txt") });
            var latest = ListProduct<IAutomationProduct<FileInfo>>.GetAutomationListProduct(engine, new List<IAutomationProduct<FileInfo>> { NewFileProduct("d.txt"), NewFileProduct("e.txt"), NewFileProduct("f.txt") });

            // Closing the gate blocks each queue build inside GetJobProcessor, so assigning second
            // and then latest leaves builds waiting; the build for second is the one the test name
            // calls canceled.
            engine.Gate.Reset();
            engine.Source = second;
            engine.Source = latest;
            engine.Gate.Set();

            // Three jobs match latest's three files. The build for second would give two jobs, and
            // keeping both builds would give five.
            await WaitFor(() => engine.JobQueue.Count == 3);
        }

        [Fact]
        public async Task TheLegacyEngineRunsItsJobsInOrderPassingEachResultOnAndEndsWithTheLastStatus()
        {
            // Each StepProcessor writes its source's file again with its own name appended, so the
            // chain goes one.txt, then one.txt.first, then one.txt.first.second.
            var first = new StepProcessor("first", Statuses.Completed);
            var second = new StepProcessor("second", Statuses.Completed);
            var engine = new StepEngine(first, second) { Source = NewFileProduct("one.txt") };
            Assert.Equal(Statuses.Ready, await engine.RunInitalizerAsync());

            Assert.Equal(Statuses.Completed, await engine.RunProcessorAsync());
            // The engine hands each job's Result to the next job as its Source.
            Assert.Equal(first.Result.Product.FullName, second.Source.Product.FullName);
            Assert.EndsWith("one.txt.first.second", engine.Result.Product.FullName);

            // An engine whose last job reports Failed must itself end Failed.
            var failing = new StepEngine(new StepProcessor("first", Statuses.Completed), new StepProcessor("second", Statuses.Failed)) { Source = NewFileProduct("two.txt") };
            await failing.RunInitalizerAsync();
            Assert.Equal(Statuses.Failed, await failing.RunProcessorAsync());
        }

        [Fact]
        public async Task AMissingSourceIsRefusedWhileRequireSourceExistsIsSet()
        {
            var processor = new StepProcessor("step", Statuses.Completed, requireSourceExists: true);
            var missing = NewFileProduct("missing.txt");
            // The product keeps the path of a file that no longer exists.
            File.Delete(missing.Product.FullName);

            // With RequireSourceExists set, the assignment is refused: the message below is set
            // and the status stays Created.
            processor.Source = missing;

            Assert.Equal("Source Invalid: The file does not exist on disk.", processor.StatusMessage);
            Assert.Equal(Statuses.Created, processor.Status);
            Assert.Equal(Statuses.Configuring, await processor.RunInitalizerAsync());
            // Processing a refused source throws InvalidOperationException, and processing never
            // counts as started.
            await Assert.ThrowsAsync<InvalidOperationException>(() => processor.RunProcessorAsync());
            Assert.False(processor.HasStartedProcessing);
        }

        [Fact]
        public async Task ACompletedResultWhoseProductDoesNotExistTurnsFailed()
        {
            // The work reports Completed but writes no file, so the completed result must turn
            // Failed with a missing-file message.
            var processor = new StepProcessor("step", Statuses.Completed, createResultFile: false) { Source = NewFileProduct("one.txt") };
            await processor.RunInitalizerAsync();

            Assert.Equal(Statuses.Failed, await processor.RunProcessorAsync());
            Assert.Equal("Failed: The file does not exist on disk.", processor.StatusMessage);
        }

        [Fact]
        public async Task AProcessorWhoseWorkThrowsEndsHalted()
        {
            var processor = new StepProcessor("step", Statuses.Completed, throws: true) { Source = NewFileProduct("one.txt") };
            await processor.RunInitalizerAsync();

            var run = processor.RunProcessorAsync();

            // Races the run against a 10 s delay, so a run that never ends fails here instead of
            // hanging the test.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(10000)));
            // The IOException thrown by the work ends the run Halted, with HasFinished set.
            Assert.Equal(Statuses.Halted, await run);
            Assert.True(processor.HasFinished);
        }

        [Fact]
        public async Task ACancellationThrownByTheWorkEndsCanceled()
        {
            var cancel = new CancellationTokenSource();
            var processor = new StepProcessor("step", Statuses.Completed, waitsForCancel: true) { Source = NewFileProduct("one.txt"), CancelToken = cancel.Token };
            await processor.RunInitalizerAsync();

            var run = processor.RunProcessorAsync();
            // Cancels only once the work has started, so the cancellation reaches the delay inside
            // ProcessFile.
            await WaitFor(() => processor.HasStartedProcessing);
            cancel.Cancel();

            Assert.Equal(Statuses.Canceled, await run);
            await Task.Delay(1000);
            Assert.Equal(Statuses.Canceled, processor.Status);
        }

        [Fact]
        public void AnAutoRunProcessorTakesManualConfigurationOffButNeverOn()
        {
            var processor = new StepProcessor("step", Statuses.Completed) { AutoRun = true };

            // Turning manual configuration off is allowed on an AutoRun processor; turning it back
            // on throws.
            processor.AllowManualConfiguration = false;

            Assert.Throws<InvalidOperationException>(() => processor.AllowManualConfiguration = true);
        }

        /// <summary>
        /// Writes its Source's file again under the name plus "." and its own name, and reports the
        /// status it was given.
        /// </summary>
        private class StepProcessor : FileProcessor
        {
            /// <summary>
            /// Chosen per test: _status becomes the result's status, and the flags pick a missing
            /// output file, a throw or an endless wait.
            /// </summary>
            private readonly Statuses _status;
            private readonly bool _createResultFile;
            private readonly bool _throws;
            private readonly bool _waitsForCancel;

            /// <summary>
            /// The constructor sets RequireSourceExists, which is before any object initializer in
            /// a test assigns Source.
            /// </summary>
            public StepProcessor(string name, Statuses status, bool requireSourceExists = false, bool createResultFile = true, bool throws = false, bool waitsForCancel = false)
            {
                Name = name;
                _status = status;
                _createResultFile = createResultFile;
                _throws = throws;
                _waitsForCancel = waitsForCancel;
                RequireSourceExists = requireSourceExists;
            }

            protected override async Task<AutomationProcessorResult<FileInfo>> ProcessFile(CancellationToken cancellationToken)
            {
                // The rest of the method runs only after ProcessFile has handed its task to the
                // caller, so the throw and the wait below happen inside that running task.
                await Task.Yield();
                if (_throws)
                    throw new IOException("The disk is gone.");
                // Waits until the token is cancelled; the delay then throws TaskCanceledException,
                // and the run is expected to end Canceled.
                if (_waitsForCancel)
                    await Task.Delay(Timeout.Infinite, cancellationToken);

                // The output path is the source path plus a dot and this job's name, such as
                // one.txt.first for a job named first.
                var output = new FileInfo(Source.Product.FullName + "." + Name);
                // When _createResultFile is false, the returned product names a file that was
                // never written.
                if (_createResultFile)
                    File.Copy(Source.Product.FullName, output.FullName);
                return new AutomationProcessorResult<FileInfo> { ResultProduct = FileProduct.GetAutomationFileProduct(this, output), Status = _status };
            }

            protected override Task<Statuses> HandleProcessorFailure() => Task.FromResult(Statuses.Failed);

            protected override Task<Statuses> HandleProcessorCancellation() => Task.FromResult(Statuses.Canceled);

            protected override Task<Statuses> HandleProcessorCompletion() => Task.FromResult(Statuses.Completed);
        }

        /// <summary>
        /// Holds each job queue build at its first job until Gate is set.
        /// </summary>
        private class GatedListEngine : DemoProductListEngine
        {
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);

            protected override AutomationProcessor<IAutomationProduct<FileInfo>> GetJobProcessor(IAutomationProduct<FileInfo> source)
            {
                // Blocks the thread building the job queue until Gate is set again.
                Gate.Wait();
                return base.GetJobProcessor(source);
            }
        }

        private class StepEngine : FileProcessingEngineLegacy
        {
            /// <summary>
            /// Adds the given processors to JobQueue in argument order, which is the order the
            /// engine runs them in.
            /// </summary>
            public StepEngine(params FileProcessor[] jobs)
            {
                foreach (var job in jobs)
                    JobQueue.Add(job);
            }

            protected override Task<Statuses> HandleProcessorFailure() => Task.FromResult(Statuses.Failed);

            protected override Task<Statuses> HandleProcessorCancellation() => Task.FromResult(Statuses.Canceled);

            protected override Task<Statuses> HandleProcessorCompletion() => Task.FromResult(Statuses.Completed);
        }
    }
}
