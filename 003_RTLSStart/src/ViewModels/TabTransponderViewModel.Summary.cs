using System.ComponentModel.Composition;
using System.Windows;

using Caliburn.Micro;

using MahApps.Metro.Controls;



namespace RTLSStart.ViewModels
{
    /// <summary>
    /// The transponder tab view model class.
    /// </summary>
    partial class TabTransponderViewModel : Classes.TabViewModelClass, IHandle<Classes.MessageClass>, Interfaces.IDeactivateViewModel
    {
    }
}
