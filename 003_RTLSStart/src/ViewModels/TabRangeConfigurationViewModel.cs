/*
 * Shows range settings for two DW1000 radios and keeps them current while the tab is active.
 * Connected and Disconnected messages from the event aggregator set the connection flag. While
 * connected, radio A is refreshed and then radio B, but B only if the node reports it available.
 * This happens when the tab activates and whenever the relay's IsRelay property changes. The relay
 * subscription exists only between OnActivateTask and OnDeactivateTask, so the two calls must be
 * paired.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Threading;
using RTLSStart.Interfaces;
using Caliburn.Micro;
using RTLSStart.Classes;
using RTLSStart.Globals;

namespace RTLSStart.ViewModels
{
    [Export(typeof(TabViewModelClass))]
    class TabRangeConfigurationViewModel : TabViewModelClass, IHandle<MessageClass>, IActivateViewModel, IDeactivateViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly GlobalRelay _globalRelay;

        /// <summary>
        /// Read directly by both refresh paths; changed only through IsConnected, so a notification
        /// fires only when the value actually changes.
        /// </summary>
        private bool _isConnected;

        public override bool IsBusy { get; set; }
        public override string Abbreviation { get; set; } = "RAC";
        public override string DisplayName { get; set; } = "Range configuration";

        public GlobalNode GlobalNode { get; set; }

        public RangeConfigurationClass RangeConfigurationDW1000A { get; }
        public RangeConfigurationClass RangeConfigurationDW1000B { get; }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    NotifyOfPropertyChange(() => IsConnected);
                }
            }
        }

        [ImportingConstructor]
        public TabRangeConfigurationViewModel(IEventAggregator eventAggregator, GlobalRelay globalRelay, GlobalNode globalNode)
        {
            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread makes HandleAsync run there, so IsConnected change
            // notifications reach bindings on that thread.
            _eventAggregator.SubscribeOnUIThread(this);

            _globalRelay = globalRelay;
            GlobalNode = globalNode;

            // Each instance is tied to one radio number and shares the same aggregator and relay.
            RangeConfigurationDW1000A = new RangeConfigurationClass(eventAggregator, globalRelay, RTLSLib.tDW1000Number.DW1000A);
            RangeConfigurationDW1000B = new RangeConfigurationClass(eventAggregator, globalRelay, RTLSLib.tDW1000Number.DW1000B);
        }

        public async Task OnActivateTask()
        {
            // Each activation adds the handler once more, so it must be balanced by
            // OnDeactivateTask.
            _globalRelay.PropertyChanged += GlobalRelay_PropertyChanged;

            // When disconnected nothing is loaded, and a later Connected message does not refresh
            // from this class.
            if (_isConnected)
            {
                await RangeConfigurationDW1000A.RefreshTask();

                if (GlobalNode.IsDW1000BAvailable)
                {
                    await RangeConfigurationDW1000B.RefreshTask();
                }
            }
        }

        public Task OnDeactivateTask()
        {
            _globalRelay.PropertyChanged -= GlobalRelay_PropertyChanged;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Being async void, nothing awaits this handler, so RefreshTask failures reach no caller.
        /// </summary>
        private async void GlobalRelay_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(_globalRelay.IsRelay))
            {
                if (_isConnected)
                {
                    await RangeConfigurationDW1000A.RefreshTask();

                    if (GlobalNode.IsDW1000BAvailable)
                    {
                        await RangeConfigurationDW1000B.RefreshTask();
                    }
                }
            }
        }

        public Task HandleAsync(MessageClass message, CancellationToken cancellationToken)
        {
            // A null message or any other message type keeps the current value.
            IsConnected = message?.MessageType switch
            {
                MessageClass.EnumMessageType.Connected => true,
                MessageClass.EnumMessageType.Disconnected => false,
                _ => IsConnected
            };
            return Task.CompletedTask;
        }
    }
}
