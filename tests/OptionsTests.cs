/*
 * Exercises the options layer: saving and loading an option set through a file, refusing missing
 * or foreign files, per-instance change tracking, and the name-keyed collection that holds option
 * sets. The file tests use a random name in the temp folder and delete it in a finally block, so a
 * failed assertion still leaves nothing behind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using prirenix.Common.AutomationFramework;
using prirenix.Common.Options;
using prirenix.Common.Utilities;
using Xunit;

namespace prirenix.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void OptionSetSavedThenLoadedGivesBackItsValues()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            try
            {
                new DemoFileProcessorOptions { Name = "Saved", BoolOption = true, IntOption = 7, StringOption = "text" }.Save(file);

                // Load hands back the base OptionSet type, so this cast shows that the concrete
                // type survives the round trip along with its values.
                var loaded = (DemoFileProcessorOptions)OptionSet.Load(file);

                Assert.Equal("Saved", loaded.Name);
                Assert.True(loaded.BoolOption);
                Assert.Equal(7, loaded.IntOption);
                Assert.Equal("text", loaded.StringOption);
            }
            finally
            {
                file.Delete();
            }
        }

        [Fact]
        public void LoadingAMissingFileThrows()
        {
            // Nothing is ever written to this random path, so Load gets a file that does not
            // exist.
            var missing = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

            Assert.Throws<ArgumentException>(() => OptionSet.Load(missing));
        }

        [Fact]
        public void LoadingAFileThatHoldsSomethingOtherThanOptionsIsRefused()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            try
            {
                // The file holds well-formed binary-formatter data whose object is a Version, not
                // an option set; the test expects Load to refuse it with SerializationException
                // rather than hand it back.
                using (var stream = File.Create(file.FullName))
                    new BinaryFormatter().Serialize(stream, new Version(1, 2));

                Assert.Throws<SerializationException>(() => OptionSet.Load(file));
            }
            finally
            {
                file.Delete();
            }
        }

        [Fact]
        public void ConfigChangedBelongsToEachOptionSetAndCanBeCleared()
        {
            // Two fresh instances, with only one modified, show that the changed flag is kept per
            // instance and not shared between them.
            var changed = new DemoFileProcessorOptions();
            var untouched = new DemoFileProcessorOptions();

            changed.BoolOption = true;

            Assert.True(changed.ConfigChanged);
            Assert.False(untouched.ConfigChanged);

            // The flag can also be set directly, which is how a caller clears it after handling a
            // change.
            changed.ConfigChanged = false;

            Assert.False(changed.ConfigChanged);
        }

        [Fact]
        public void AutomationOptionsFindsASetByNameAndItsDeepCloneIsIndependent()
        {
            var options = new AutomationOptions();
            var held = new DemoFileProcessorOptions { Name = "Held" };
            options.Add(held);

            OptionSet found;
            // The set is found under the value of its Name, so Name acts as the collection's key.
            Assert.True(options.TryGetValue("Held", out found));
            Assert.Same(held, found);
            Assert.Same(held, options["Held"]);
            Assert.False(options.ContainsKey("Other"));

            // Changing the clone's set and then checking the original shows that DeepClone copies
            // the held sets and not just the collection.
            var clone = options.DeepClone();
            ((DemoFileProcessorOptions)clone["Held"]).BoolOption = true;

            Assert.NotSame(held, clone["Held"]);
            Assert.False(held.BoolOption);
        }

        [Fact]
        public void AChangeInsideAHeldSetReachesPropertyChangedAndListChanged()
        {
            var options = new AutomationOptions();
            var held = new DemoFileProcessorOptions { Name = "Held" };
            options.Add(held);
            var changed = new List<string>();
            ListChangedType? listChange = null;
            // The handlers are attached after Add, so they record only the change made below.
            options.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            options.ListChanged += (sender, e) => listChange = e.ListChangedType;

            // The set is changed directly, not through the collection; the collection still
            // reports it by property name, marks itself changed and raises ItemChanged.
            held.BoolOption = true;

            Assert.Contains("BoolOption", changed);
            Assert.True(options.ConfigChanged);
            Assert.Equal(ListChangedType.ItemChanged, listChange);
        }

        [Fact]
        public void WorkingDirectoryBuildsItsFolderFromTheTopLevelNameAndCreatesIt()
        {
            // The "N" format gives 32 hex digits with no dashes, which makes a folder name unique
            // to this run.
            var topLevel = "prirenixTest" + Guid.NewGuid().ToString("N");
            var expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), topLevel, Assembly.GetEntryAssembly().GetName().Name);
            try
            {
                var directory = new WorkingDirectory { TopLevelWorkingFolderName = topLevel };

                // Reading Info is enough to make the folder exist on disk.
                Assert.Equal(expected, directory.Info.FullName);
                Assert.True(Directory.Exists(expected));
            }
            finally
            {
                // Deleting the top-level folder recursively also removes the assembly-named folder
                // created inside it.
                Directory.Delete(Path.GetDirectoryName(expected), true);
            }
        }
    }
}
