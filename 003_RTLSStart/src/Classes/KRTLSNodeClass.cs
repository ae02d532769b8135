using System.Text.RegularExpressions;
using RTLSLib;

namespace RTLSStart.Classes
{
    /// <summary>
    /// A node placed in the room layout: reached over IP or through the backbone, with its
    /// position, orientation, the MACs of its two UWB transceivers and the anchor each of them
    /// ranges as.
    /// </summary>
    public class KRTLSNodeClass : SearchNodeClass
    {
        private const string _regexMAC8Pattern = "^([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})$";

        private bool _isBackboneConnected;
        private string _backboneAddressAsString;
        private int? _x;
        private int? _y;
        private short? _orientationAngle;
        private tMAC64 _dw1000AMAC;
        private tMAC64 _dw1000BMAC;
        private (tMAC64 MAC, RangingAnchorClass Anchor) _rangingInstanceA;
        private (tMAC64 MAC, RangingAnchorClass Anchor) _rangingInstanceB;

        public bool IsBackboneConnected
        {
            get => _isBackboneConnected;
            set => Set(ref _isBackboneConnected, value);
        }

        /// <summary>
        /// The node's 8-byte backbone MAC, as text.
        /// </summary>
        public string BackboneAddressAsString
        {
            get => _backboneAddressAsString;
            set
            {
                if (Set(ref _backboneAddressAsString, value))
                    NotifyOfPropertyChange(nameof(BackboneAdressHasError));
            }
        }

        public bool BackboneAdressHasError => _backboneAddressAsString == null || !Regex.IsMatch(_backboneAddressAsString, _regexMAC8Pattern);

        public int? X
        {
            get => _x;
            set => Set(ref _x, value);
        }

        public int? Y
        {
            get => _y;
            set => Set(ref _y, value);
        }

        public short? OrientationAngle
        {
            get => _orientationAngle;
            set => Set(ref _orientationAngle, value);
        }

        public tMAC64 DW1000AMAC
        {
            get => _dw1000AMAC;
            set => Set(ref _dw1000AMAC, value);
        }

        public tMAC64 DW1000BMAC
        {
            get => _dw1000BMAC;
            set => Set(ref _dw1000BMAC, value);
        }

        /// <summary>
        /// The transceiver's MAC and the anchor it ranges as; Anchor is null while the transceiver
        /// has no ranging instance.
        /// </summary>
        public (tMAC64 MAC, RangingAnchorClass Anchor) RangingInstanceA
        {
            get => _rangingInstanceA;
            set => Set(ref _rangingInstanceA, value);
        }

        public (tMAC64 MAC, RangingAnchorClass Anchor) RangingInstanceB
        {
            get => _rangingInstanceB;
            set => Set(ref _rangingInstanceB, value);
        }
    }
}
