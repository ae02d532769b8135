using RTLSStart.Classes;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// The ranging data tab (last in the tab order). Its ranging and localisation job is not
    /// written yet, so it is not exported as a tab.
    /// </summary>
    class TabRangingDataViewModel : TabViewModelClass
    {
        public override bool IsBusy { get; set; }
        public override string Abbreviation { get; set; } = "RAD";
        public override string DisplayName { get; set; } = "Ranging data";
    }
}
