using System.ComponentModel.Composition;
using Caliburn.Micro;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Interfaces;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// The option tab that shows the room layout with its anchors (TabRangingDataVisualView).
    /// The ranging data tab sets RangingIsRunning and hands it each reading.
    /// </summary>
    [Export(typeof(OptionTabViewModelClass))]
    [Export(typeof(TabRangingDataVisualViewModel))]
    class TabRangingDataVisualViewModel : OptionTabViewModelClass
    {
        private KRTLSNodeClass _selectedNode;
        private bool _rangingIsRunning;

        [ImportingConstructor]
        public TabRangingDataVisualViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager)
        {
        }

        public override bool IsBusy { get; set; }
        public override string Abbreviation { get; set; } = "RDV";
        public override string DisplayName { get; set; } = "Ranging data visual";

        /// <summary>
        /// While ranging runs, the anchors cannot be picked or moved.
        /// </summary>
        public bool RangingIsRunning
        {
            get => _rangingIsRunning;
            set => Set(ref _rangingIsRunning, value);
        }

        /// <summary>
        /// The anchor picked in the layout.
        /// </summary>
        public KRTLSNodeClass SelectedNode
        {
            get => _selectedNode;
            set => Set(ref _selectedNode, value);
        }

        /// <summary>
        /// One reading of the ranging data tab, for the localisation.
        /// </summary>
        public void AddRangingData(tRangingData rangingData)
        {
        }
    }
}
