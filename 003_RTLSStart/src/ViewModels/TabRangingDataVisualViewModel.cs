using RTLSStart.Classes;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// The option tab that shows the room layout with its anchors (TabRangingDataVisualView).
    /// Its ranging job is not written yet, so it is not exported as a tab.
    /// </summary>
    class TabRangingDataVisualViewModel : OptionTabViewModelClass
    {
        private KRTLSNodeClass _selectedNode;

        public override bool IsBusy { get; set; }
        public override string Abbreviation { get; set; } = "RDV";
        public override string DisplayName { get; set; } = "Ranging data visual";

        /// <summary>
        /// While ranging runs, the anchors cannot be picked or moved.
        /// </summary>
        public bool RangingIsRunning { get; private set; }

        /// <summary>
        /// The anchor picked in the layout.
        /// </summary>
        public KRTLSNodeClass SelectedNode
        {
            get => _selectedNode;
            set => Set(ref _selectedNode, value);
        }
    }
}
