/*
 * Starts the Caliburn.Micro WPF application with a MEF container. The constructor triggers
 * Configure, which builds the container from this assembly's exports and adds shared dialog, event
 * and window services. GetInstance, GetAllInstances and BuildUp then answer every framework
 * resolution request from that container. On startup the saved window position, size and state are
 * handed to the main window view model's window.
 */
using Caliburn.Micro;
using MahApps.Metro;
using MahApps.Metro.Controls.Dialogs;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;
using RTLSStart.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Dynamic;
using System.Linq;
using System.Windows;

namespace RTLSStart {
    internal class Bootstrapper: BootstrapperBase {

        #region [rgn] private fields (0)

        /// <summary>
        /// Created in Configure and read by all resolution overrides, so none of them may run
        /// before Configure.
        /// </summary>
        private CompositionContainer _compositionContainer;

        #endregion [rgn] private fields (0)

        #region [rgn] ctors (1)

        /// <summary>
        /// Passing true ties the bootstrapper to the WPF Application's startup so that OnStartup
        /// runs; Initialize then calls Configure.
        /// </summary>
        public Bootstrapper() : base(useApplication: true) {
            LogManager.GetLog = _ => new DebugLogger();

            // ReSharper disable once VirtualMemberCallInConstructor
            Initialize();
        }
        #endregion [rgn] ctors (1)

        #region [rgn] protected methods (9)

        protected override void Configure() {
            // Only parts exported from the running assembly are discovered; types in other
            // assemblies are not found unless exported values are added.
            var catalog = new AggregateCatalog(new AssemblyCatalog(System.Reflection.Assembly.GetExecutingAssembly()));

            _compositionContainer = new CompositionContainer(catalog);
            var batch = new CompositionBatch();

            // These four services are registered as single instances, so every import of the same
            // interface receives the same object.
            AttributedModelServices.AddExportedValue(batch, (IDialogCoordinator)new DialogCoordinator());
            AttributedModelServices.AddExportedValue(batch, (IDialogManager)new Classes.DialogManager());
            AttributedModelServices.AddExportedValue(batch, (IEventAggregator)new EventAggregator());
            AttributedModelServices.AddExportedValue(batch, (IWindowManager)new WindowManager());
            _compositionContainer.Compose(batch);
            // The dialog manager cancels its dialogs on Disconnected, so it listens to the aggregator.
            _compositionContainer.GetExportedValue<IEventAggregator>().SubscribeOnUIThread(_compositionContainer.GetExportedValue<IDialogManager>());
        }

        protected override object GetInstance(Type service, string key) {
            // Without a key, the contract name is derived from the requested type; with a key, the
            // type is ignored. For example, a null key asking for IWindowManager resolves the
            // WindowManager added in Configure.
            var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            var exports = _compositionContainer.GetExportedValues<object>(contract).ToList();

            // When several exports match, the first one is returned; when none match, the
            // exception below is thrown instead of returning null.
            if (exports.Any()) {
                return exports.First();
            }

            throw new Exception("Could not locate any instances of contract " + contract + ".");
        }

        protected override IEnumerable<object> GetAllInstances(Type service) {
            // Unlike GetInstance, this returns an empty sequence rather than throwing when nothing
            // matches.
            return _compositionContainer.GetExportedValues<object>(AttributedModelServices.GetContractName(service));
        }

        protected override void BuildUp(object instance) {
            // Fills the imports of an object created outside the container, without tracking it
            // for recomposition.
            AttributedModelServices.SatisfyImportsOnce(_compositionContainer, instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e) {
            // Resolved through GetInstance, so startup throws if no ApplicationSettings export
            // exists.
            var settings = IoC.Get<ApplicationSettings>();

            dynamic config = new ExpandoObject();

            // Registered before the root view is shown so the window can use this accent when it
            // is first drawn.
            ThemeManager.AddAccent("BRILAVEL", new Uri("pack://application:,,,/RTLSStart;component/Resources/AccentColor.xaml"));

            config.Left = settings.Left;
            config.Top = settings.Top;
            config.Height = settings.Height;
            config.Width = settings.Width;
            config.WindowState = settings.WindowState;

            // Caliburn copies each property of the settings object onto the root window by name,
            // restoring the stored geometry and state.
            DisplayRootViewForAsync<WindowMainViewModel>(config);
        }
        #endregion [rgn] protected methods (9)

        /// <summary>
        /// Logger that discards all messages.
        /// </summary>
        private class DebugLogger: ILog {
            #region [rgn] private methods (1)

            private static string CreateLogMessage(string format, params object[] args) {
                return "[" + DateTime.Now.ToString("o") + "] " + string.Format(format, args);
            }

            #endregion [rgn] private methods (1)

            #region [rgn] public methods (4)

            /// <summary>
            /// Logs an info message.
            /// </summary>
            /// <param name="format">info format.</param>
            /// <param name="args">The args used in formatting the message.</param>
            public void Info(string format, params object[] args) {
            }

            /// <summary>
            /// Logs a warning message.
            /// </summary>
            /// <param name="format">The warn format.</param>
            /// <param name="args">The args used in formatting the message.</param>
            public void Warn(string format, params object[] args) {
            }

            /// <summary>
            /// Logs an error.
            /// </summary>
            /// <param name="exception">The error.</param>
            public void Error(Exception exception) {
            }
            #endregion [rgn] public methods (4)
        }
    }
}
