/*
 * Tests two Solmevel parts. The install tests each get a fresh temp folder and a logger with file
 * writing turned off, and check the ExitCode that MakeSelfInstallableWithStatus returns for
 * contradictory switches, unknown switches and a service that cannot be built. The presentation
 * tests check the commands a PresentationEntity runs from a string, the order of the change
 * notices that the Dependency attribute adds, and the item commands that act on the Solmevel
 * ObservableCollection holding the item, including a remove that is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.ServiceProcess;
using System.Windows.Input;
using Solmevel;
using Solmevel.Presentation;
using Solmevel.ServiceProcess;
using Xunit;

namespace Minolin.Tests
{
    /// <summary>
    /// InstallHelper's argument rules that are decided before the service control manager is asked.
    /// </summary>
    public class LibsInstallHelperTests : IDisposable
    {
        public class LibsTestService : ServiceBase
        {
            public LibsTestService() { ServiceName = "MinolinLibsTestService"; }
        }

        public class LibsBrokenService : ServiceBase
        {
            /// <summary>
            /// The constructor throws, so every attempt to create this service fails.
            /// </summary>
            public LibsBrokenService() { throw new InvalidOperationException("No service here."); }
        }

        readonly string prvFolder;
        readonly Logger prvLogger;

        public LibsInstallHelperTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own uniquely named
            // folder ending in a separator. Dispose removes the folder with everything in it.
            prvFolder = Path.Combine(Path.GetTempPath(), "libs-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(prvFolder);
            prvLogger = new Logger("install", prvFolder) { WriteToFile = false };
        }

        public void Dispose()
        {
            prvLogger.Dispose();
            Directory.Delete(prvFolder, true);
        }

        [Fact]
        public void ContradictorySwitchesAreRejected()
        {
            // "/install" and "/u" together cannot both be carried out, so the result is
            // IncompatibleParameters.
            var result = InstallHelper.MakeSelfInstallableWithStatus<LibsTestService>(new[] { "/install", "/u" }, prvLogger, managerWithoutSwitch: false);

            Assert.Equal(InstallHelper.ExitCode.IncompatibleParameters, result);
        }

        [Fact]
        public void NoKnownSwitchLeavesStartupToTheCaller()
        {
            // 011 and 014 start with "/td <folder>", which they handle themselves.
            var args = new[] { "/td", prvFolder };

            // With no switch it knows, the helper returns NotHandled and the caller goes on with
            // its own startup.
            Assert.Equal(InstallHelper.ExitCode.NotHandled, InstallHelper.MakeSelfInstallableWithStatus<LibsTestService>(args, prvLogger, managerWithoutSwitch: false));
        }

        [Fact]
        public void ServiceThatCannotBeCreatedGivesError()
        {
            // Here managerWithoutSwitch keeps its default. Building LibsBrokenService throws, and
            // the helper reports Error instead of letting the exception out.
            var result = InstallHelper.MakeSelfInstallableWithStatus<LibsBrokenService>(new[] { "/install" }, prvLogger);

            Assert.Equal(InstallHelper.ExitCode.Error, result);
        }
    }

    /// <summary>
    /// The "Method:" / "Command:" convention of PresentationEntity and its ObservableCollection.
    /// </summary>
    public class LibsPresentationTests
    {
        /// <summary>
        /// Links Total to Price: Total has no setter and is computed from Price, so a change notice
        /// for Price is followed by one for Total.
        /// </summary>
        [Dependency("Total", "Price")]
        public class LibsItem : PresentationEntity
        {
            public int Price { get { return GetValue<int>(); } set { SetValue(value); } }
            public int Total { get { return Price * 2; } }
            public int SaveCount;
            /// <summary>
            /// This method is private and nothing in the class calls it. The "Method:Save" command
            /// is what reaches it.
            /// </summary>
            void Save() { SaveCount++; }
        }

        [Fact]
        public void MethodCommandCallsTheNamedMethod()
        {
            var item = new LibsItem();

            ((ICommand)item).Execute("Method:Save");

            Assert.Equal(1, item.SaveCount);
        }

        [Fact]
        public void DependentPropertyIsNotifiedAfterItsSource()
        {
            var item = new LibsItem();
            var names = new List<string>();
            item.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            item.Price = 3;

            // The order is part of the check: Price first, then Total.
            Assert.Equal(new[] { "Price", "Total" }, names);
        }

        [Fact]
        public void ItemCommandsActOnTheirCollection()
        {
            var a = new LibsItem();
            var b = new LibsItem();
            var c = new LibsItem();
            // The collection initializer adds a, b and c in that order.
            var list = new Solmevel.Presentation.ObservableCollection<LibsItem> { a, b, c };

            ((ICommand)c).Execute("Command:MoveUp");
            // MoveUp on the last item swaps it with the one before it, giving a, c, b.
            Assert.Same(c, list[1]);
            Assert.Same(b, list[2]);

            // Remove is called on the item, yet it is the collection that loses it.
            b.Remove();
            Assert.Equal(2, list.Count);
            Assert.Same(a, list[0]);
            Assert.Same(c, list[1]);
        }

        [Fact]
        public void CancelledRemoveKeepsTheItem()
        {
            var a = new LibsItem();
            var list = new Solmevel.Presentation.ObservableCollection<LibsItem> { a };
            int changed = 0;
            list.CollectionChanged += (s, e) => changed++;
            // The handler cancels only Remove actions, so any other action would go ahead.
            list.NotifyCollectionChanging += (s, e) => e.Cancel = e.Action == NotifyCollectionChangedAction.Remove;

            a.Remove();

            Assert.Same(a, Assert.Single(list));
            // A zero count shows the cancelled remove raised no CollectionChanged.
            Assert.Equal(0, changed);
        }
    }
}
