using System.Windows;
using RTLSStart.Classes;
using RTLSStart.ViewModels;

namespace RTLSStart.Views
{
    public partial class WindowMainView
    {
        public WindowMainView()
        {
            InitializeComponent();
            // The view model delays the first close until its tabs have deactivated.
            Closing += (sender, e) => ((WindowMainViewModel)DataContext).OnClose(e);
        }

        private void FlyoutCloseClick(object sender, RoutedEventArgs e)
        {
            ((FlyoutBaseViewModel)((FrameworkElement)sender).DataContext).IsOpen = false;
        }
    }
}
