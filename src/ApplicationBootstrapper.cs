using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using ZensaLix.Command;
using Prism.Mef;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;

namespace Spotlight.Wpf
{
    public class ApplicationBootstrapper : MefBootstrapper
    {
        private static Log Log = Log.GetThisLog();

        protected override void ConfigureAggregateCatalog()
        {
            // Add this assembly to the MEF catelog
            AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(ApplicationBootstrapper).Assembly));
        }

        protected override CompositionContainer CreateContainer()
        {
            // Registers the container as an export of itself, so parts can import the
            // CompositionContainer.
            var container = base.CreateContainer();
           
            // Satisfy the MEF for the container reference
            AttributedModelServices.ComposeExportedValue(container, container);

            return container;
        }

        protected override DependencyObject CreateShell()
        {
            // MainWindow is resolved through MEF, so its imports are satisfied before it is shown.
            return Container.GetExportedValue<MainWindow>();
        }

        protected override void InitializeShell()
        {
            Application.Current.MainWindow = (MainWindow)this.Shell;
        }

        protected override void InitializeModules()
        {
            // The batch is exported before modules are initialized, so a module can import it
            // during its own initialization.
            // Register available modules into container
            this.CreateDefaultCompositionBatch();

            base.InitializeModules();
        }

        // HACK: Prism doesn't have support for handling the registration of mef exports, so we use reflection to bypass this limitation
        // Iterate through all exported modules and add them to the default catelog batch for proper instantiation via the container
        private void CreateDefaultCompositionBatch()
        {
            // Reads the private fields "_partExportProvider" and "_parts" from the MEF container.
            // A MEF version that renames them makes this throw a NullReferenceException.
            BindingFlags privateFlag = BindingFlags.Instance | BindingFlags.NonPublic;
            var partExportProvider = (ComposablePartExportProvider)this.Container.GetType().GetField("_partExportProvider", privateFlag).GetValue(this.Container);
            IList<ComposablePart> parts = (IList<ComposablePart>)partExportProvider.GetType().GetField("_parts", privateFlag).GetValue(partExportProvider);
            var batch = new CompositionBatch();

            foreach (ComposablePart part in parts)
            {
                batch.AddPart(part);
            }

            // Exported under the contract name "DefaultBatch" so modules can import the
            // already-registered parts.
            AttributedModelServices.ComposeExportedValue(this.Container, "DefaultBatch", batch);
        }
    }
}
