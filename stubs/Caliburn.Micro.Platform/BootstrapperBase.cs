// Stand-in for Caliburn.Micro's WPF bootstrapper (BootstrapperBase), which is not served here.
// Written from the program's calls in 003_RTLSStart/src/Bootstrapper.cs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
    {
    /// <summary>
    /// Starts the application: sets the WPF platform provider, runs Configure, hands the
    /// container overrides to IoC and, with useApplication, runs OnStartup on Application.Startup.
    /// </summary>
    public abstract class BootstrapperBase
        {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
            {
            _useApplication = useApplication;
            }

        public void Initialize()
            {
            if (_isInitialized)
                return;
            _isInitialized = true;

            PlatformProvider.Current = new WpfPlatformProvider();

            if (_useApplication && Application.Current != null)
                Application.Current.Startup += OnStartup;

            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            }

        protected abstract void Configure();

        protected abstract object GetInstance(Type service, string key);

        protected abstract IEnumerable<object> GetAllInstances(Type service);

        protected abstract void BuildUp(object instance);

        protected abstract void OnStartup(object sender, StartupEventArgs e);

        /// <summary>
        /// Shows the view of TViewModel as the application's main window; each settings entry is
        /// set on the window property of that name.
        /// </summary>
        protected Task DisplayRootViewForAsync<TViewModel>(IDictionary<string, object> settings = null)
            {
            var viewModel = IoC.GetInstance(typeof(TViewModel), null);
            return IoC.Get<IWindowManager>().ShowWindowAsync(viewModel, null, settings);
            }
        }
    }
