/*
 * Holds the identity of the connected node as one shared, bindable object: serial and type number,
 * hardware ID, three MAC strings, and whether the second DW1000 is present. All of it is cleared
 * when a Disconnected message arrives through the event aggregator.
 */
using System.Threading.Tasks;
using System.Threading;
using Caliburn.Micro;
using System.ComponentModel.Composition;
using RTLSStart.Classes;

namespace RTLSStart.Globals
{
    /// <summary>
    /// One shared MEF instance, so every importer sees the same values.
    /// </summary>
    [Export(typeof(GlobalNode))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GlobalNode : PropertyChangedBase, IHandle<MessageClass>
    {
        private string _serialNumber;
        private string _typeNumber;
        private uint? _hardwareID;
        private string _macDW1000A;
        private string _macDW1000B;
        private string _macAT86;
        private bool _isDW1000BAvailable;

        public string SerialNumber
        {
            get => _serialNumber;
            set => Set(ref _serialNumber, value);
        }

        public string TypeNumber
        {
            get => _typeNumber;
            set => Set(ref _typeNumber, value);
        }

        public uint? HardwareID
        {
            get => _hardwareID;
            set => Set(ref _hardwareID, value);
        }

        public string MACDW1000A
        {
            get => _macDW1000A;
            set => Set(ref _macDW1000A, value);
        }

        public string MACDW1000B
        {
            get => _macDW1000B;
            set => Set(ref _macDW1000B, value);
        }

        public string MACAT86
        {
            get => _macAT86;
            set => Set(ref _macAT86, value);
        }

        public bool IsDW1000BAvailable
        {
            get => _isDW1000BAvailable;
            set => Set(ref _isDW1000BAvailable, value);
        }

        [ImportingConstructor]
        public GlobalNode(IEventAggregator eventAggregator)
        {
            // Messages are delivered on the UI thread, so the property changes raised in
            // HandleAsync reach bindings there.
            eventAggregator.SubscribeOnUIThread(this);
        }

        public Task HandleAsync(MessageClass message, CancellationToken cancellationToken)
        {
            // Only Disconnected messages act; null messages and any other type are ignored. Set
            // raises a notification only for values that actually change.
            if (message?.MessageType == MessageClass.EnumMessageType.Disconnected)
            {
                SerialNumber = null;
                TypeNumber = null;
                HardwareID = null;
                MACDW1000A = null;
                MACDW1000B = null;
                MACAT86 = null;
                IsDW1000BAvailable = false;
            }
            return Task.CompletedTask;
        }
    }
}
