/*
 * Backs the Scan tab, which finds RTLS nodes, asks each one for its identity and configuration,
 * and can write one firmware file to every node it lists. Nodes come either from a ten-second
 * network search or from a file of IP addresses, and all of them go into ScanResults. Requests go
 * out through each entry's RTLSLib, and answers come back through the ResultHandler callbacks.
 * Each callback fills the matching ScanClass and releases that entry's per-request semaphore,
 * which the sending task is waiting on. Backbone access points also report their attached nodes,
 * which become child entries that are queried through a relay after their parent. A shared
 * one-slot semaphore lets slow mode keep only one request step in progress across all nodes, and
 * results can be saved as XML or as semicolon-separated text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Caliburn.Micro;
using Effects;
using Microsoft.Win32;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// MEF exports the tab under its base type, so it is picked up wherever OptionTabViewModelClass
    /// parts are imported.
    /// </summary>
    [Export(typeof(OptionTabViewModelClass))]
    public class TabScanViewModel : OptionTabViewModelClass, IHandle<MessageClass>
    {
        #region Member
        // ReSharper disable InconsistentNaming
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;
        /// <summary>
        /// Starts enabled. HandleAsync turns it off when a Connected message arrives and back on
        /// when a Disconnected message arrives.
        /// </summary>
        private bool _isEnabled = true;
        /// <summary>
        /// True for the whole of a scan or an update. While it is true, all six Can guards report
        /// false.
        /// </summary>
        private bool _scanIsBusy;
        /// <summary>
        /// One glow state per toolbar button. Each is set by the matching action to show success,
        /// error or activity.
        /// </summary>
        private Effects.GlowBehavior.GlowState _addGlowState;
        private Effects.GlowBehavior.GlowState _startGlowState;
        private Effects.GlowBehavior.GlowState _updateGlowState;
        private Effects.GlowBehavior.GlowState _exportXMLGlowState;
        private Effects.GlowBehavior.GlowState _exportCSVGlowState;
        private Effects.GlowBehavior.GlowState _clearGlowState;
        /// <summary>
        /// Read before every request step in GetInformationTask and UpdateTask. It decides whether
        /// that step must first take the shared slot in _semaphoreSlowScan.
        /// </summary>
        private bool _slowScan = true;
        /// <summary>
        /// Initial count 1, so at most one step holds the slot at a time. A step holds it from
        /// sending its request until the answer arrives or the wait times out.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlowScan = new SemaphoreSlim(1);
        // ReSharper restore InconsistentNaming
        #endregion

        #region Public Enums
        public enum EnumChecks
        {
            /// <summary>
            /// Each value is a key into ScanClass.Semaphores. A request awaits its own key, and the
            /// result handler for that request releases the same key.
            /// </summary>
            GetAT86MAC = 0,
            GetDW1000AMAC = 1,
            GetDW1000BMAC = 2,
            GetNetworkInformation = 3,
            AT86GetRole = 4,
            AT86SetRole = 5,
            GetBackboneNodeTable = 6,
            GetBackboneNodeStates = 7,
            GetBackboneConfiguration = 8,
            GetSerialNumber = 9,
            GetInfo = 10,
            GetResponderNumberDW1000A = 11,
            GetResponderNumberDW1000B = 12,
            GetRangingRoleDW1000A = 13,
            GetRangingRoleDW1000B = 14,
            GetRangeConfigurationDW1000A = 15,
            GetRangeConfigurationDW1000B = 16,
            /// <summary>
            /// UpdatePrepare through Reboot are the steps of a firmware update, in the order
            /// UpdateTask sends them.
            /// </summary>
            UpdatePrepare = 17,
            UpdateTransmitData = 18,
            UpdateFlash = 19,
            Reboot = 20
        }
        #endregion
 
        #region OptionTabViewModelClass
        /// <summary>
        /// Uses Set, so a change notification is raised only when the value actually changes.
        /// </summary>
        public override bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        public override string Abbreviation { get; set; } = "SCA";
        public override string DisplayName { get; set; } = "Scan";
        public override bool IsBusy { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Holds top-level entries only, and child nodes live in each entry's Children. Every
        /// result handler finds its entry here by comparing RTLSLib instances, so an entry that is
        /// not in this collection gets no answers.
        /// </summary>
        public BindableCollection<ScanClass> ScanResults { get; } = new BindableCollection<ScanClass>();

        public bool ScanIsBusy
        {
            get => _scanIsBusy;
            set
            {
                // Set returns false when the value is unchanged, so the guards are re-announced
                // only on a real change. Caliburn.Micro binds each Can<Name> property to the
                // action method <Name>, which enables or disables its button.
                if (!Set(ref _scanIsBusy, value)) return;
                NotifyOfPropertyChange(() => CanAdd);
                NotifyOfPropertyChange(() => CanStart);
                NotifyOfPropertyChange(() => CanUpdate);
                NotifyOfPropertyChange(() => CanExportXML);
                NotifyOfPropertyChange(() => CanExportCSV);
                NotifyOfPropertyChange(() => CanClear);
            }
        }

        public bool SlowScan 
        { 
            get => _slowScan; 
            set => Set(ref _slowScan, value); 
        }

        /// <summary>
        /// The glow properties store the value and notify on every assignment, even when the same
        /// state is assigned again. The Set-based properties above do not do this.
        /// </summary>
        public Effects.GlowBehavior.GlowState AddGlowState
        {
            get => _addGlowState;
            set
            {
                _addGlowState = value;
                NotifyOfPropertyChange(nameof(AddGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState StartGlowState
        {
            get => _startGlowState;
            set
            {
                _startGlowState = value;
                NotifyOfPropertyChange(nameof(StartGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState UpdateGlowState
        {
            get => _updateGlowState;
            set
            {
                _updateGlowState = value;
                NotifyOfPropertyChange(nameof(UpdateGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState ExportXMLGlowState
        {
            get => _exportXMLGlowState;
            set
            {
                _exportXMLGlowState = value;
                NotifyOfPropertyChange(nameof(ExportXMLGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState ExportCSVGlowState
        {
            get => _exportCSVGlowState;
            set
            {
                _exportCSVGlowState = value;
                NotifyOfPropertyChange(nameof(ExportCSVGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState ClearGlowState
        {
            get => _clearGlowState;
            set
            {
                _clearGlowState = value;
                NotifyOfPropertyChange(nameof(ClearGlowState));
            }
        }

        /// <summary>
        /// All six buttons share one rule: each is disabled while a scan or an update is in
        /// progress.
        /// </summary>
        public bool CanAdd => !_scanIsBusy;
        public bool CanStart => !_scanIsBusy;
        public bool CanUpdate => !_scanIsBusy;
        public bool CanExportXML => !_scanIsBusy;
        public bool CanExportCSV => !_scanIsBusy;
        public bool CanClear => !_scanIsBusy;
        #endregion

        #region Constructor
        /// <summary>
        /// MEF calls this constructor and supplies both services.
        /// </summary>
        [ImportingConstructor]
        public TabScanViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager)
        {
            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread makes HandleAsync run there, so IsEnabled changes reach
            // bindings on that thread.
            _eventAggregator.SubscribeOnUIThread(this);
            _dialogManager = dialogManager;
        }
        #endregion

        #region Public Functions

        #region Add
        /// <summary>
        /// Loads a list of IP addresses from a .scaf file and scans only those addresses instead of
        /// searching the network.
        /// </summary>
        public void Add()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = @"Scan add file|*.scaf"
            };
            var result = openFileDialog.ShowDialog();

            // A cancelled or closed dialog returns false or null, and then nothing happens.
            if (!(result.HasValue && result.Value)) return;
            try
            {
                var scanResults = new List<ScanClass>();
                foreach (var line in File.ReadAllLines(openFileDialog.FileName))
                {
                    // Lines that do not parse as an IP address, such as blank lines, are skipped
                    // without any message.
                    if (!(IPAddress.TryParse(line, out _))) continue;
                    // Duplicate check: the raw line is compared with IPAddressAsString of the
                    // entries already collected from this file.
                    var scanResult = scanResults.FirstOrDefault(c => c.IPAddressAsString == line);
                    if (scanResult != null) continue;
                    // IsBusy is set here, before ScanTask sees the entry. ScanTask's wait loop
                    // therefore counts the entry as busy even before its GetInformationTask has
                    // started.
                    scanResult = new ScanClass(ScanClass.EnumConnectionType.Ethernet) { IPAddress = IPAddress.Parse(line).GetAddressBytes(), IsBusy = true };
                    scanResults.Add(scanResult);
                }
                // Fire and forget. The catch below reports only dialog or file-reading failures,
                // not anything that happens inside ScanTask.
                Task.Run(() => ScanTask(scanResults));
            }
            catch (Exception e)
            {
                // The status message is published without being awaited.
                _eventAggregator.PublishOnUIThreadAsync(new StatusClass(e.Message, StatusClass.EnumType.Error));
            }
        }
        #endregion

        #region Start        
        /// <summary>
        /// Passing null selects the network-search branch of ScanTask.
        /// </summary>
        public void Start()
        {
            Task.Run(() => ScanTask(null));
        }
        #endregion

        #region Update
        /// <summary>
        /// Reads the whole firmware file into memory on the UI thread, then runs the update for
        /// every listed node on a worker thread.
        /// </summary>
        public void Update()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = @"Firmware update file|*.bin"
            };
            var result = openFileDialog.ShowDialog();

            // A cancelled dialog leaves everything unchanged.
            if (!(result.HasValue && result.Value)) return;
            try
            {
                // A read failure, such as a locked or missing file, is reported through the catch,
                // and no update starts.
                var updateFile = File.ReadAllBytes(openFileDialog.FileName);
                Task.Run(() => UpdateTask(updateFile));
            }
            catch (Exception e)
            {
                _eventAggregator.PublishOnUIThreadAsync(new StatusClass(e.Message, StatusClass.EnumType.Error));
            }
        }
        #endregion

        #region ExportXML
        /// <summary>
        /// Writes a ScanResults root that holds one ScanResult element per top-level entry. Each
        /// ScanResult holds the entry's field elements followed by a Children element with one
        /// Child element per direct child. Grandchildren are not written.
        /// </summary>
        public async void ExportXML()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = @"Scan result|*.xml"
            };
            var result = saveFileDialog.ShowDialog();

            if (!(result.HasValue && result.Value)) return;
            try
            {
                // The writer is disposed when the using block ends, which closes the file before
                // the success glow is set.
                using (var xmlWriter = XmlWriter.Create(saveFileDialog.FileName, App.XmlWriterSettings))
                {
                    await xmlWriter.WriteStartElementAsync(null, GlobalStrings.ScanResults, null);
                    foreach (var scanResult in ScanResults)
                    {
                        await xmlWriter.WriteStartElementAsync(null, GlobalStrings.ScanResult, null);

                        // st writes the flat list of field elements, the same way for parents and
                        // children.
                        await st(xmlWriter, scanResult);

                        // The Children element is written even when the entry has no children, so
                        // every ScanResult has the same shape.
                        await xmlWriter.WriteStartElementAsync(null, GlobalStrings.Children, null);
                        foreach (var child in scanResult.Children)
                        {
                            await xmlWriter.WriteStartElementAsync(null, GlobalStrings.Child, null);

                            await st(xmlWriter, child);

                            await xmlWriter.WriteEndElementAsync();
                        }

                        // The first end call closes Children and the second closes ScanResult.
                        // Both are needed to keep the nesting balanced.
                        await xmlWriter.WriteEndElementAsync();
                        await xmlWriter.WriteEndElementAsync();
                    }

                    // Closes the root element. The flush then pushes buffered output to the file
                    // before it is disposed.
                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.FlushAsync();
                }
                ExportXMLGlowState = Effects.GlowBehavior.GlowState.Success;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("ExportXML ... successful", StatusClass.EnumType.Info));
            }
            catch (Exception e)
            {
                // Stops only when a debugger is attached. Without one, the error is only shown
                // through the glow state and the status message.
                if (Debugger.IsAttached) Debugger.Break();
                ExportXMLGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"ExportXML ... error ({e.Message})", StatusClass.EnumType.Error));
            }
        }
        #endregion 

        #region ExportCSV
        /// <summary>
        /// Writes a header line and then one row per entry. Each parent's child rows follow
        /// directly after it, and grandchildren are not written.
        /// </summary>
        public async void ExportCSV()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = @"Scan result|*.csv"
            };
            var result = saveFileDialog.ShowDialog();

            if (!(result.HasValue && result.Value)) return;
            try
            {
                using (var streamWriter = File.CreateText(saveFileDialog.FileName))
                {
                    // The header has 48 columns, separated by semicolons. su must write its values
                    // in exactly this order, or the columns will not line up.
                    await streamWriter.WriteAsync("ConnectionType;");
                    await streamWriter.WriteAsync("Hostname;");
                    await streamWriter.WriteAsync("IPAddressAsString;");
                    await streamWriter.WriteAsync("SubnetMaskAsString;");
                    await streamWriter.WriteAsync("GatewayAsString;");
                    await streamWriter.WriteAsync("DHCP;");
                    await streamWriter.WriteAsync("MACAddressAsString;");
                    await streamWriter.WriteAsync("MAC64AT86AsString;");
                    await streamWriter.WriteAsync("MAC64DW1000AAsString;");
                    await streamWriter.WriteAsync("MAC64DW1000BAsString;");
                    await streamWriter.WriteAsync("BackboneRole;");
                    await streamWriter.WriteAsync("BackboneEnabled;");
                    await streamWriter.WriteAsync("BackboneChannelNumber;");
                    await streamWriter.WriteAsync("BackboneTimeoutToPoll;");
                    await streamWriter.WriteAsync("SerialNumber;");
                    await streamWriter.WriteAsync("FirmwareVersion;");
                    await streamWriter.WriteAsync("ResponderNumberDW1000A;");
                    await streamWriter.WriteAsync("GroupNumberDW1000A;");
                    await streamWriter.WriteAsync("RangingRoleDW1000A;");
                    await streamWriter.WriteAsync("ResponderNumberDW1000B;");
                    await streamWriter.WriteAsync("GroupNumberDW1000B;");
                    await streamWriter.WriteAsync("RangingRoleDW1000B;");
                    await streamWriter.WriteAsync("ChannelModeDW1000A;");
                    await streamWriter.WriteAsync("DiscoveryTimeoutDW1000A;");
                    await streamWriter.WriteAsync("RangeInitToPollDelayDW1000A;");
                    await streamWriter.WriteAsync("FinalToPollDelayDW1000A;");
                    await streamWriter.WriteAsync("RangeRepetitionsDW1000A;");
                    await streamWriter.WriteAsync("BlinkRepetitionsDW1000A;");
                    await streamWriter.WriteAsync("PollTxToRxDelayDW1000A;");
                    await streamWriter.WriteAsync("BlinkTxToRxDelayDW1000A;");
                    await streamWriter.WriteAsync("ResponseRxToTxDelayDW1000A;");
                    await streamWriter.WriteAsync("AntennaDelayDW1000A;");
                    await streamWriter.WriteAsync("ActivityCodeDW1000A;");
                    await streamWriter.WriteAsync("ActivityParameterDW1000A;");
                    await streamWriter.WriteAsync("AnchorCountDW1000A;");
                    await streamWriter.WriteAsync("ChannelModeDW1000B;");
                    await streamWriter.WriteAsync("DiscoveryTimeoutDW1000B;");
                    await streamWriter.WriteAsync("RangeInitToPollDelayDW1000B;");
                    await streamWriter.WriteAsync("FinalToPollDelayDW1000B;");
                    await streamWriter.WriteAsync("RangeRepetitionsDW1000B;");
                    await streamWriter.WriteAsync("BlinkRepetitionsDW1000B;");
                    await streamWriter.WriteAsync("PollTxToRxDelayDW1000B;");
                    await streamWriter.WriteAsync("BlinkTxToRxDelayDW1000B;");
                    await streamWriter.WriteAsync("ResponseRxToTxDelayDW1000B;");
                    await streamWriter.WriteAsync("AntennaDelayDW1000B;");
                    await streamWriter.WriteAsync("ActivityCodeDW1000B;");
                    await streamWriter.WriteAsync("ActivityParameterDW1000B;");
                    // The last column has no trailing semicolon, and su's last value matches this.
                    await streamWriter.WriteAsync("AnchorCountDW1000B");

                    // Ends the header line. Each su call ends its own row the same way.
                    await streamWriter.WriteAsync(Environment.NewLine);

                    foreach (var scanResult in ScanResults)
                    {
                        await su(streamWriter, scanResult);

                        // Only direct children are written. Their ConnectionType column tells them
                        // apart from their parent.
                        foreach (var child in scanResult.Children) await su(streamWriter, child);
                    }
                    await streamWriter.FlushAsync();
                }
                ExportCSVGlowState = Effects.GlowBehavior.GlowState.Success;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("ExportCSV ... successful", StatusClass.EnumType.Info));
            }
            catch (Exception e)
            {
                if(Debugger.IsAttached) Debugger.Break();
                ExportCSVGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"ExportCSV ... error ({e.Message})", StatusClass.EnumType.Error));
            }
        }
        #endregion

        #region Clear
        /// <summary>
        /// Only empties the list of results and marks the button successful. It does not send any
        /// request.
        /// </summary>
        public void Clear()
        {
            ScanResults.Clear();
            ClearGlowState = Effects.GlowBehavior.GlowState.Success;
        }
        #endregion
        #endregion

        #region Private Functions
        /// <summary>
        /// Runs a scan. It closes the previous results, fills ScanResults either from the given
        /// list or from a network search, and then waits until every entry has finished its
        /// queries.
        /// </summary>
        private async Task ScanTask(IReadOnlyCollection<ScanClass> scanResults)
        {
            // Setting ScanIsBusy disables all six buttons until the last line of the method.
            ScanIsBusy = true;
            StartGlowState = Effects.GlowBehavior.GlowState.Success;

            // Closes the connections of the previous results on a worker thread before they are
            // removed from the list.
            await Task.Run(() =>
            {
                ScanResults.Apply(c => c.RTLSLib.DisconnectNode());
            });
            ScanResults.Clear();

            // A null list (Start) and an empty list both lead to the search. For example, a .scaf
            // file with no valid IP lines makes Add search the whole network instead.
            if (scanResults?.Count > 0)
            {
                foreach (var scanResult in scanResults)
                {
                    // Each entry is queried in its own task. Entries run side by side unless slow
                    // mode makes their steps take turns through the shared slot.
                    _ = Task.Run(() => GetInformationTask(scanResult));
                    ScanResults.Add(scanResult);
                }
            }
            else
            {
                // Called once for each node found by the search. A node whose MAC address is
                // already listed is ignored, so repeated replies from one node add only one entry.
                RTLSLibDotNet.SetResultHandlerFoundNode(node =>
                {
                    // Entries without a MACAddress never match, so only entries that already have
                    // a MAC address count as duplicates.
                    var scanResult = ScanResults.FirstOrDefault(c => c.MACAddress != null && c.MACAddress.SequenceEqual(node.rgubMACAddress));
                    if (scanResult == null)
                    {
                        // Copies the address arrays from the search result, so each entry holds
                        // its own buffers. Because DHCP is already filled in here,
                        // GetInformationTask skips the network information request for nodes found
                        // this way.
                        scanResult = new ScanClass(ScanClass.EnumConnectionType.Ethernet)
                        {
                            Hostname = node.pcHostname,
                            IPAddress = (byte[])node.rgubIPAddress.Clone(),
                            SubnetMask = (byte[])node.rgubSubnetMask.Clone(),
                            Gateway = (byte[])node.rgubGateway.Clone(),
                            DHCP = node.bDHCP > 0,
                            MACAddress = (byte[])node.rgubMACAddress.Clone(),
                            IsBusy = true
                        };
                        _ = Task.Run(() => GetInformationTask(scanResult));
                        ScanResults.Add(scanResult);
                    }
                });

                RTLSLibDotNet.StartSearchNode();
                // The search runs for a fixed ten seconds. Nodes that answer after StopSearchNode
                // are not added.
                await Task.Delay(10000);
                RTLSLibDotNet.StopSearchNode();
                // Removing the handler means late callbacks can no longer add entries once the
                // scan has moved on.
                RTLSLibDotNet.SetResultHandlerFoundNode(null);
            }

            while (ScanResults.Any(c => c.IsBusy)) await Task.Delay(100);

            // Reached after the polling loop finds no busy top-level entry. A parent clears IsBusy
            // only after its children are done, so this also covers every child.
            ScanIsBusy = false;
        }

        /// <summary>
        /// Queries one entry and then, recursively, its children. Each step sends one request and
        /// waits for the callback that fills the entry. On every path that does not throw, IsBusy
        /// is true while this runs and false when it ends.
        /// </summary>
        private async Task GetInformationTask(ScanClass scanResult)
        {
            // Stays null for entries reached over Ethernet. For child entries it is built from the
            // parent's and the child's AT86 MAC, and it is passed with every request.
            tRelay relay = null;
            var ksrErrorCode = tKSRErrorCode.KSREC_NoError;
            
            // Set again here because child entries reach this method without going through Add or
            // the search handler.
            scanResult.IsBusy = true;
            
            // Only Ethernet entries get a connection of their own. They register every result
            // handler on their RTLSLib before connecting and before any request, so each answer
            // finds its callback.
            if(scanResult.ConnectionType == ScanClass.EnumConnectionType.Ethernet)
            {
                scanResult.RTLSLib.SetEventHandlerPortClosed(EventHandlerPortClosed);
                scanResult.RTLSLib.SetResultHandlerGetAT86MAC(ResultHandlerGetAT86MAC);
                scanResult.RTLSLib.SetResultHandlerGetDW1000AMAC(ResultHandlerGetDW1000AMAC);
                scanResult.RTLSLib.SetResultHandlerGetDW1000BMAC(ResultHandlerGetDW1000BMAC);
                scanResult.RTLSLib.SetResultHandlerGetNetworkInformation(ResultHandlerGetNetworkInformation);
                scanResult.RTLSLib.SetResultHandlerAT86GetRole(ResultHandlerAT86GetRole);
                scanResult.RTLSLib.SetResultHandlerGetBackboneNodeTable(ResultHandlerGetBackboneNodeTable);
                scanResult.RTLSLib.SetResultHandlerGetBackboneNodeStates(ResultHandlerGetBackboneNodeStates);
                scanResult.RTLSLib.SetResultHandlerGetBackboneConfiguration(ResultHandlerGetBackboneConfiguration);
                scanResult.RTLSLib.SetResultHandlerGetSerialNumber(ResultHandlerGetSerialNumber);
                scanResult.RTLSLib.SetResultHandlerGetInfo(ResultHandlerGetInfo);
                scanResult.RTLSLib.SetResultHandlerGetResponderNumberDW1000A(ResultHandlerGetResponderNumberDW1000A);
                scanResult.RTLSLib.SetResultHandlerGetResponderNumberDW1000B(ResultHandlerGetResponderNumberDW1000B);
                scanResult.RTLSLib.SetResultHandlerGetRangingRoleDW1000A(ResultHandlerGetRangingRoleDW1000A);
                scanResult.RTLSLib.SetResultHandlerGetRangingRoleDW1000B(ResultHandlerGetRangingRoleDW1000B);
                scanResult.RTLSLib.SetResultHandlerGetRangeConfigurationDW1000A(ResultHandlerGetRangeConfigurationDW1000A);
                scanResult.RTLSLib.SetResultHandlerGetRangeConfigurationDW1000B(ResultHandlerGetRangeConfigurationDW1000B);

                // ConnectNode blocks, so it runs on a worker thread. Its error code decides
                // whether any request below is sent.
                ksrErrorCode = await Task.Run(() => scanResult.RTLSLib.ConnectNode(new tCommunicationConfig { enConnectionType = tConnectionType.ENC_Ethernet, stEthernet = new tEthernet { sIPAddress = scanResult.IPAddressAsString } }));
                // IsOnline becomes false on a failed connect, and EventHandlerPortClosed can set
                // it to false later.
                scanResult.IsOnline = ksrErrorCode == tKSRErrorCode.KSREC_NoError;
            }
            else if(scanResult.Parent != null) relay = new tRelay(null, scanResult.Parent.MAC64AT86, scanResult.MAC64AT86);
            else ksrErrorCode = tKSRErrorCode.KSREC_NotInitialized;

            // Entries of other connection types that have a parent are reached with a relay. An
            // entry with neither an Ethernet connection nor a parent gets NotInitialized, skips
            // every request and only clears IsBusy.
            if (ksrErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // Every step follows one pattern. In slow mode it waits up to 10 s for the shared
                // slot and skips the step if the slot does not come. It then sends the request and
                // waits up to 5 s for the handler's release. A timeout is not an error, and the
                // slot is released in either case. This step is skipped when the AT86 MAC is
                // already known, as it is for children taken from the backbone table.
                if (scanResult.MAC64AT86 == null && (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000)))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetAT86MAC(relay));
                    await scanResult.Semaphores[EnumChecks.GetAT86MAC].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                // Asked only while the DW1000A MAC is unknown.
                if (scanResult.MAC64DW1000A == null && (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000)))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetDW1000AMAC(relay));
                    await scanResult.Semaphores[EnumChecks.GetDW1000AMAC].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                // Asked only while the DW1000B MAC is unknown.
                if (scanResult.MAC64DW1000B == null && (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000)))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetDW1000BMAC(relay));
                    await scanResult.Semaphores[EnumChecks.GetDW1000BMAC].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                // DHCP is null only for entries that have no network information yet. Entries from
                // Add and children are asked, while entries from the search already have it.
                if (scanResult.DHCP == null && (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000)))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetNetworkInformation(relay));
                    await scanResult.Semaphores[EnumChecks.GetNetworkInformation].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                // The role is always asked, because the backbone check below depends on it.
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.AT86GetRole(relay));
                    await scanResult.Semaphores[EnumChecks.AT86GetRole].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                // Must come before the backbone check, because its handler sets BackboneEnabled.
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetBackboneConfiguration(relay));
                    await scanResult.Semaphores[EnumChecks.GetBackboneConfiguration].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                // Only an Ethernet entry with the backbone enabled and the CAP role asks for
                // attached nodes. If the role or configuration answer timed out, or the role
                // matched no BackboneRoleClass entry, the pattern fails and the entry gets no
                // children.
                if (scanResult.ConnectionType == ScanClass.EnumConnectionType.Ethernet && scanResult is { BackboneEnabled: true, BackboneRole.Value: tBackboneRole.CAP })
                {
                    if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                    {
                        // States come first. Their handler adds each listed node as a child and
                        // marks it online only if its state is Active.
                        await Task.Run(() => scanResult.RTLSLib.GetBackboneNodeStates(relay));
                        await scanResult.Semaphores[EnumChecks.GetBackboneNodeStates].WaitAsync(5000);
                        if (_slowScan) _semaphoreSlowScan.Release();
                    }
                    // The node table is asked only when the states produced no children. Children
                    // from the table get an unknown online state, so the loop below still tries
                    // them.
                    if (scanResult.Children.Count == 0 && (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000)))
                    {
                        await Task.Run(() => scanResult.RTLSLib.GetBackboneNodeTable(relay));
                        await scanResult.Semaphores[EnumChecks.GetBackboneNodeTable].WaitAsync(5000);
                        if (_slowScan) _semaphoreSlowScan.Release();
                    }
                }
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetSerialNumber(relay));
                    await scanResult.Semaphores[EnumChecks.GetSerialNumber].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetInfo(relay));
                    await scanResult.Semaphores[EnumChecks.GetInfo].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                // The handler splits the answer into a responder number and a group number.
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetResponderNumberDW1000A(relay));
                    await scanResult.Semaphores[EnumChecks.GetResponderNumberDW1000A].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetResponderNumberDW1000B(relay));
                    await scanResult.Semaphores[EnumChecks.GetResponderNumberDW1000B].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetRangingRoleDW1000A(relay));
                    await scanResult.Semaphores[EnumChecks.GetRangingRoleDW1000A].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetRangingRoleDW1000B(relay));
                    await scanResult.Semaphores[EnumChecks.GetRangingRoleDW1000B].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                // The handler copies all thirteen range configuration values into the DW1000A
                // fields.
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetRangeConfigurationDW1000A(relay));
                    await scanResult.Semaphores[EnumChecks.GetRangeConfigurationDW1000A].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }
                if (!_slowScan || await _semaphoreSlowScan.WaitAsync(10000))
                {
                    await Task.Run(() => scanResult.RTLSLib.GetRangeConfigurationDW1000B(relay));
                    await scanResult.Semaphores[EnumChecks.GetRangeConfigurationDW1000B].WaitAsync(5000);
                    if (_slowScan) _semaphoreSlowScan.Release();
                }

                // Children are queried one after another, and only after all of the parent's own
                // steps. A child known to be offline is skipped, while one with an unknown state
                // is tried.
                foreach(var child in scanResult.Children)
                {
                    // Children are not Ethernet entries, so the recursive call takes the relay
                    // branch above.
                    if (!child.IsOnline.HasValue || child.IsOnline.Value) await GetInformationTask(child);
                }

                // Disconnecting only after the children loop keeps this node's connection open
                // until they are done. Entries that never connected are not disconnected.
                if (scanResult.ConnectionType == ScanClass.EnumConnectionType.Ethernet) scanResult.RTLSLib.DisconnectNode();
            }
                
            // Cleared last, so ScanTask's wait loop sees this entry as busy until its children are
            // done as well.
            scanResult.IsBusy = false;
        }

        /// <summary>
        /// Updates every scanned node, each with its children, from one update file. The nodes
        /// run side by side; in slow mode the shared slot takes them one at a time.
        /// </summary>
        internal async Task UpdateTask(byte[] updateFile)
        {
            // Active glow while running. It is replaced by Error or Success once every node has
            // returned.
            ScanIsBusy = true;
            UpdateGlowState = Effects.GlowBehavior.GlowState.Active;

            // Starts one task per top-level entry. The count is passed along so each task can
            // scale its wait for the shared slot, and WhenAll collects each task's error flag.
            var errors = await Task.WhenAll(ScanResults.Select(c => UpdateTask(c, updateFile, ScanResults.Count)));
            // Any true flag reports an error. A node that could not be reached returns false, so
            // it does not count as an error.
            if (errors.Any(c => c))
            {
                UpdateGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Update ... error", StatusClass.EnumType.Error));
            }
            else
            {
                UpdateGlowState = Effects.GlowBehavior.GlowState.Success;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Update ... successful", StatusClass.EnumType.Info));
            }

            ScanIsBusy = false;
        }

        /// <summary>
        /// Updates one node and then its children. It returns true only when a data chunk was
        /// rejected or not acknowledged in time. Every other way the update can stop early returns
        /// false.
        /// </summary>
        private async Task<bool> UpdateTask(ScanClass scanResult, byte[] updateFile, int totalNumberOfScanResults)
        {
            // Set only inside the transfer loop. The prepare, flash and reboot answers do not
            // change it.
            bool error = false;
            tRelay relay = null;
            var ksrErrorCode = tKSRErrorCode.KSREC_NoError;

            scanResult.IsBusy = true;
            scanResult.UpdateIsRunning = true;
            // Progress starts at 0 of 1 so a progress display has a valid range before the prepare
            // answer supplies the real length.
            scanResult.UpdateProgress = 0;
            scanResult.UpdateProgressMaximum = 1;

            if (scanResult.ConnectionType == ScanClass.EnumConnectionType.Ethernet)
            {
                // Registers only the four update result handlers and the port-closed event on this
                // entry's library before connecting.
                scanResult.RTLSLib.SetEventHandlerPortClosed(EventHandlerPortClosed);
                scanResult.RTLSLib.SetResultHandlerFirmwareUpdatePrepare(ResultHandlerFirmwareUpdatePrepare);
                scanResult.RTLSLib.SetResultHandlerFirmwareUpdateTransmitData(ResultHandlerFirmwareUpdateTransmitData);
                scanResult.RTLSLib.SetResultHandlerFirmwareUpdateFlash(ResultHandlerFirmwareUpdateFlash);
                scanResult.RTLSLib.SetResultHandlerReboot(ResultHandlerReboot);

                ksrErrorCode = await Task.Run(() => scanResult.RTLSLib.ConnectNode(new tCommunicationConfig
                {
                    enConnectionType = tConnectionType.ENC_Ethernet,
                    stEthernet = new tEthernet { sIPAddress = scanResult.IPAddressAsString }
                }));
                scanResult.IsOnline = ksrErrorCode == tKSRErrorCode.KSREC_NoError;
            }
            else if (scanResult.Parent != null) relay = new tRelay(null, scanResult.Parent.MAC64AT86, scanResult.MAC64AT86);
            else ksrErrorCode = tKSRErrorCode.KSREC_NotInitialized;

            // An unreachable node clears its flags and returns false immediately. Its children are
            // not updated either.
            if (ksrErrorCode != tKSRErrorCode.KSREC_NoError)
            {
                scanResult.IsBusy = false;
                scanResult.UpdateIsRunning = false;
                return error;
            }

            // In slow mode one node holds the slot for its whole transfer, so the wait grows with
            // the number of nodes. For example, 3 top-level entries wait up to 30000 ms. If the
            // slot does not come, this node's own update is skipped without an error, but its
            // children below are still tried.
            if (!_slowScan || await _semaphoreSlowScan.WaitAsync(totalNumberOfScanResults * 10000))
            {
                // UpdatePrepare
                var header = new byte[4];
                // The file must be longer than the 4 size bytes. A file of 4 bytes or fewer sends
                // nothing and returns false.
                if (updateFile.Length > header.Length)
                {
                    // The first four bytes form a little-endian header size. For example, the
                    // bytes 0x00 0x01 0x00 0x00 give 256.
                    int headerFilesSize = updateFile[0];
                    headerFilesSize |= updateFile[1] << 8;
                    headerFilesSize |= updateFile[2] << 16;
                    headerFilesSize |= updateFile[3] << 24;
                    // A header size larger than the file sends nothing, and the flag stays false.
                    if (updateFile.Length >= headerFilesSize)
                    {
                        // The header sent to the device is the first headerFilesSize bytes of the
                        // file, including the four size bytes themselves.
                        header = new byte[headerFilesSize];
                        Array.Copy(updateFile, header, header.Length);
                        await Task.Run(() => scanResult.RTLSLib.FirmwareUpdatePrepare(header, relay));

                        // Three conditions must hold: the prepare answer arrived within 5 s, it
                        // reported NoError, and the file holds UpdateLength bytes from
                        // UpdateOffset onward. For example, a 10000-byte file with offset 512 and
                        // length 9488 passes exactly. If any condition fails, nothing more is
                        // sent.
                        if (await scanResult.Semaphores[EnumChecks.UpdatePrepare].WaitAsync(5000) && scanResult.UpdateResultFlag == tKSRResultFlag.NoError && updateFile.Length - scanResult.UpdateOffset >= scanResult.UpdateLength)
                        {
                            // The device chooses where the data starts, how much is sent and the
                            // largest chunk it accepts. The loop below uses these values as they
                            // are.
                            var byteOffset = scanResult.UpdateOffset;
                            var bytesLeft = scanResult.UpdateLength;
                            uint bytesSend = 0;
                            var blockSize = scanResult.UpdateMaxDataSize;
                            // From here on, progress counts bytes, so the maximum becomes the real
                            // transfer length.
                            scanResult.UpdateProgressMaximum = scanResult.UpdateLength;
                            scanResult.UpdateProgress = bytesSend;

                            // UpdateTransmitData
                            while (bytesLeft > 0)
                            {
                                // When bytesLeft exceeds blockSize the inner test is false and
                                // blockSize is taken; otherwise bytesLeft is taken. The result is
                                // the smaller of the two, so with bytesLeft 1000 and blockSize 256
                                // the chunk is 256 bytes.
                                var bytesToSendLength = bytesLeft > blockSize ? bytesLeft < blockSize ? bytesLeft : blockSize : bytesLeft;
                                var bytesToSend = new byte[bytesToSendLength];
                                // Copies this chunk out of the file, starting at the current
                                // offset.
                                Array.Copy(updateFile, byteOffset, bytesToSend, 0, bytesToSendLength);
                                await Task.Run(() => scanResult.RTLSLib.FirmwareUpdateTransmitData(bytesToSend, relay));

                                // Each chunk waits for its own answer before the next one is sent,
                                // so chunks reach the device in file order.
                                if (await scanResult.Semaphores[EnumChecks.UpdateTransmitData].WaitAsync(5000))
                                {
                                    if (scanResult.UpdateResultFlag == tKSRResultFlag.NoError)
                                    {
                                        // With length 1000 and block size 256, the chunks are 256,
                                        // 256, 256 and 232 bytes, and progress goes 256, 512, 768,
                                        // 1000.
                                        byteOffset += bytesToSendLength;
                                        bytesLeft -= bytesToSendLength;
                                        bytesSend += bytesToSendLength;
                                        scanResult.UpdateProgress = bytesSend;
                                    }
                                    else
                                    {
                                        // A rejected chunk marks the error and sets bytesLeft to 0
                                        // to leave the loop, so flashing is skipped.
                                        error = true;
                                        bytesLeft = 0;
                                    }
                                }
                                else
                                {
                                    // A chunk with no answer within 5 s is handled the same way as
                                    // a rejected chunk.
                                    error = true;
                                    bytesLeft = 0;
                                }
                            }

                            // UpdateFlash
                            if (!error)
                            {
                                // Flashing is asked only after every chunk has been acknowledged
                                // with NoError.
                                await Task.Run(() => scanResult.RTLSLib.FirmwareUpdateFlash(relay));

                                // The node is rebooted only when the flash answer arrives within 5
                                // s and reports NoError.
                                if (await scanResult.Semaphores[EnumChecks.UpdateFlash].WaitAsync(5000))
                                {
                                    if (scanResult.UpdateResultFlag == tKSRResultFlag.NoError)
                                    {
                                        await Task.Run(() => scanResult.RTLSLib.Reboot(relay));

                                        // Waits up to 5 s for the reboot answer. Its result flag
                                        // is not examined.
                                        await scanResult.Semaphores[EnumChecks.Reboot].WaitAsync(5000);
                                    }
                                }
                            }
                        }
                    }
                }
                // Released only after the whole prepare, transfer, flash and reboot sequence, so
                // in slow mode nodes are updated strictly one after another.
                if (_slowScan) _semaphoreSlowScan.Release();
            }

            // Children are updated after the parent, one at a time. Their returned flags are
            // discarded, so this node's result covers only the node itself.
            foreach (var child in scanResult.Children)
            {
                if (!child.IsOnline.HasValue || child.IsOnline.Value) await UpdateTask(child, updateFile, totalNumberOfScanResults);
            }

            // Only Ethernet entries hold a connection. It is closed after the children, whose
            // updates are sent through a relay.
            if (scanResult.ConnectionType == ScanClass.EnumConnectionType.Ethernet) scanResult.RTLSLib.DisconnectNode();

            scanResult.IsBusy = false;
            scanResult.UpdateIsRunning = false;

            return error;
        }
        #endregion

        #region ResultHandlers
        /// <summary>
        /// Every result handler follows one pattern. It finds the top-level entry whose RTLSLib
        /// raised the callback; without a relay the answer belongs to that entry, and with a relay
        /// it belongs to the child whose dash-separated AT86 MAC equals the relay's source address.
        /// The value is stored only on NoError, and the semaphore is released on any flag, so a
        /// failed answer ends the wait early instead of after 5 s.
        /// </summary>
        private void ResultHandlerGetAT86MAC(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, byte[] mac)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    // When no child matches the relay address, the value is dropped, but the
                    // semaphore below is still released.
                    if (target != null) target.MAC64AT86 = new tMAC64(mac);
                }

                scanResult.Semaphores[EnumChecks.GetAT86MAC].Release();
            }
        }
        /// <summary>
        /// Same pattern as the AT86 handler, for the DW1000A radio's 64-bit MAC.
        /// </summary>
        private void ResultHandlerGetDW1000AMAC(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, byte[] mac)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null) target.MAC64DW1000A = new tMAC64(mac);
                }

                scanResult.Semaphores[EnumChecks.GetDW1000AMAC].Release();
            }
        }
        /// <summary>
        /// Same pattern, for the DW1000B radio's 64-bit MAC.
        /// </summary>
        private void ResultHandlerGetDW1000BMAC(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, byte[] mac)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null) target.MAC64DW1000B = new tMAC64(mac);
                }

                scanResult.Semaphores[EnumChecks.GetDW1000BMAC].Release();
            }
        }
        /// <summary>
        /// Overwrites every network field of the target at once. DHCP becomes true for any nonzero
        /// byte.
        /// </summary>
        private void ResultHandlerGetNetworkInformation(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, byte[] ipAddress, byte[] subnetMask, byte[] gateway, byte[] mac, string hostname, byte dhcp, uint keepAliveTime)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null)
                    {
                        target.Hostname = hostname;
                        // The arrays are cloned so the entry keeps its own copies.
                        target.IPAddress = (byte[])ipAddress.Clone();
                        target.SubnetMask = (byte[])subnetMask.Clone();
                        target.Gateway = (byte[])gateway.Clone();
                        target.DHCP = dhcp > 0;
                        target.MACAddress = (byte[])mac.Clone();
                    }
                }

                scanResult.Semaphores[EnumChecks.GetNetworkInformation].Release();
            }
        }
        /// <summary>
        /// Maps the raw role onto the matching BackboneRoleClass entry. A role missing from that
        /// list leaves BackboneRole null.
        /// </summary>
        private void ResultHandlerAT86GetRole(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, tBackboneRole backboneRole)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null) target.BackboneRole = RTLSStart.Classes.BackboneRoleClass.BackboneRoles.FirstOrDefault(c => c.Value == backboneRole);
                }

                scanResult.Semaphores[EnumChecks.AT86GetRole].Release();
            }
        }
        /// <summary>
        /// Creates one child per listed MAC with an unknown online state. Children are attached to
        /// the entry whose library answered, and the relay is not used.
        /// </summary>
        private void ResultHandlerGetBackboneNodeTable(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, tMAC64[] mac64List)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    foreach (var mac64 in mac64List)
                    {
                        var child = new ScanClass(ScanClass.EnumConnectionType.AT86, scanResult)
                        {
                            MAC64AT86 = new tMAC64(mac64),
                            IsOnline = null // Don't know
                        };
                        // A MAC that is already a child is not added again, so repeated answers do
                        // not duplicate children.
                        if (scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == child.MAC64AT86AsString) is null) scanResult.Children.Add(child);
                    }
                }

                scanResult.Semaphores[EnumChecks.GetBackboneNodeTable].Release();
            }
        }
        /// <summary>
        /// Like the node table handler, but here each child's online state is known: only the
        /// Active state counts as online.
        /// </summary>
        private void ResultHandlerGetBackboneNodeStates(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, tBackboneNodes[] backboneNodeList)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    foreach (var node in backboneNodeList)
                    {
                        var child = new ScanClass(ScanClass.EnumConnectionType.AT86, scanResult)
                        {
                            MAC64AT86 = new tMAC64(node.stMAC64),
                            IsOnline = node.enBackboneNodeState == tBackboneNodeState.Active
                        };
                        // Deduplicated by AT86 MAC string, the same way as in the node table
                        // handler.
                        if (scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == child.MAC64AT86AsString) is null) scanResult.Children.Add(child);
                    }
                }

                scanResult.Semaphores[EnumChecks.GetBackboneNodeStates].Release();
            }
        }
        /// <summary>
        /// Any nonzero enabled byte counts as enabled. GetInformationTask reads this value right
        /// after the answer to decide whether to ask for children.
        /// </summary>
        private void ResultHandlerGetBackboneConfiguration(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, byte enabled, ushort channelNumber, ushort timeoutToPoll)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null)
                    {
                        target.BackboneEnabled = enabled > 0;
                        target.BackboneChannelNumber = channelNumber;
                        target.BackboneTimeoutToPoll = timeoutToPoll;
                    }
                }

                scanResult.Semaphores[EnumChecks.GetBackboneConfiguration].Release();
            }
        }
        /// <summary>
        /// Stores the serial number text only when the answer reports NoError.
        /// </summary>
        private void ResultHandlerGetSerialNumber(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, string serialNumber)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null) target.SerialNumber = serialNumber;
                }

                scanResult.Semaphores[EnumChecks.GetSerialNumber].Release();
            }
        }
        /// <summary>
        /// Both raw version numbers go into one VersionClass, which the exports write as text.
        /// </summary>
        private void ResultHandlerGetInfo(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, uint firmwareVersionHighLowSub, uint firmwareVersionBuild)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null) target.FirmwareVersion = new VersionClass(firmwareVersionHighLowSub, firmwareVersionBuild);
                }

                scanResult.Semaphores[EnumChecks.GetInfo].Release();
            }
        }
        /// <summary>
        /// The low 16 bits are the responder number and the high 16 bits the group number. For
        /// example, 0x00020005 gives responder 5 and group 2.
        /// </summary>
        private void ResultHandlerGetResponderNumberDW1000A(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, uint responderNumber)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null)
                    {
                        target.ResponderNumberDW1000A = responderNumber & 0xFFFF;
                        target.GroupNumberDW1000A = (responderNumber >> 16) & 0xFFFF;
                    }
                }

                scanResult.Semaphores[EnumChecks.GetResponderNumberDW1000A].Release();
            }
        }
        /// <summary>
        /// The same split as for DW1000A, stored in the DW1000B fields.
        /// </summary>
        private void ResultHandlerGetResponderNumberDW1000B(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, uint responderNumber)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null)
                    {
                        target.ResponderNumberDW1000B = responderNumber & 0xFFFF;
                        target.GroupNumberDW1000B = (responderNumber >> 16) & 0xFFFF;
                    }
                }

                scanResult.Semaphores[EnumChecks.GetResponderNumberDW1000B].Release();
            }
        }
        /// <summary>
        /// Stores the DW1000A ranging role as received, without mapping it.
        /// </summary>
        private void ResultHandlerGetRangingRoleDW1000A(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, tRangingRole rangingRole)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null) target.RangingRoleDW1000A = rangingRole;
                }

                scanResult.Semaphores[EnumChecks.GetRangingRoleDW1000A].Release();
            }
        }
        /// <summary>
        /// Stores the DW1000B ranging role as received.
        /// </summary>
        private void ResultHandlerGetRangingRoleDW1000B(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, tRangingRole rangingRole)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null) target.RangingRoleDW1000B = rangingRole;
                }

                scanResult.Semaphores[EnumChecks.GetRangingRoleDW1000B].Release();
            }
        }
        /// <summary>
        /// Copies all thirteen range configuration values into the DW1000A fields of the target in
        /// one step.
        /// </summary>
        private void ResultHandlerGetRangeConfigurationDW1000A(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, tChannelMode channelMode, ushort discoveryTimeout, uint rangeInitToPollDelay, uint finalToPollDelay, byte rangeRepetitions, byte blinkRepetitions, uint pollTxToRxDelay, uint blinkTxToRxDelay, uint responseRxToTxDelay, ushort antennaDelay, byte activityCode, ushort activityParameter, byte anchorCount)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null)
                    {
                        target.ChannelModeDW1000A = channelMode;
                        target.DiscoveryTimeoutDW1000A = discoveryTimeout;
                        target.RangeInitToPollDelayDW1000A = rangeInitToPollDelay;
                        target.FinalToPollDelayDW1000A = finalToPollDelay;
                        target.RangeRepetitionsDW1000A = rangeRepetitions;
                        target.BlinkRepetitionsDW1000A = blinkRepetitions;
                        target.PollTxToRxDelayDW1000A = pollTxToRxDelay;
                        target.BlinkTxToRxDelayDW1000A = blinkTxToRxDelay;
                        target.ResponseRxToTxDelayDW1000A = responseRxToTxDelay;
                        target.AntennaDelayDW1000A = antennaDelay;
                        target.ActivityCodeDW1000A = activityCode;
                        target.ActivityParameterDW1000A = activityParameter;
                        target.AnchorCountDW1000A = anchorCount;
                    }
                }

                scanResult.Semaphores[EnumChecks.GetRangeConfigurationDW1000A].Release();
            }
        }
        /// <summary>
        /// The same copy as for DW1000A, into the DW1000B fields.
        /// </summary>
        private void ResultHandlerGetRangeConfigurationDW1000B(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, tChannelMode channelMode, ushort discoveryTimeout, uint rangeInitToPollDelay, uint finalToPollDelay, byte rangeRepetitions, byte blinkRepetitions, uint pollTxToRxDelay, uint blinkTxToRxDelay, uint responseRxToTxDelay, ushort antennaDelay, byte activityCode, ushort activityParameter, byte anchorCount)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                if (ksrResultFlag == tKSRResultFlag.NoError)
                {
                    var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                    if (target != null)
                    {
                        target.ChannelModeDW1000B = channelMode;
                        target.DiscoveryTimeoutDW1000B = discoveryTimeout;
                        target.RangeInitToPollDelayDW1000B = rangeInitToPollDelay;
                        target.FinalToPollDelayDW1000B = finalToPollDelay;
                        target.RangeRepetitionsDW1000B = rangeRepetitions;
                        target.BlinkRepetitionsDW1000B = blinkRepetitions;
                        target.PollTxToRxDelayDW1000B = pollTxToRxDelay;
                        target.BlinkTxToRxDelayDW1000B = blinkTxToRxDelay;
                        target.ResponseRxToTxDelayDW1000B = responseRxToTxDelay;
                        target.AntennaDelayDW1000B = antennaDelay;
                        target.ActivityCodeDW1000B = activityCode;
                        target.ActivityParameterDW1000B = activityParameter;
                        target.AnchorCountDW1000B = anchorCount;
                    }
                }

                scanResult.Semaphores[EnumChecks.GetRangeConfigurationDW1000B].Release();
            }
        }
        /// <summary>
        /// Unlike the query handlers, the update handlers store the result flag whatever its value,
        /// because UpdateTask decides what to do from it.
        /// </summary>
        private void ResultHandlerFirmwareUpdatePrepare(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag, uint maxDataSize, uint offset, uint length)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                if (target != null)
                {
                    // Every answer writes UpdateResultFlag, which UpdateTask reads after each
                    // wait before it takes the other values.
                    target.UpdateResultFlag = ksrResultFlag;
                    target.UpdateMaxDataSize = maxDataSize;
                    target.UpdateOffset = offset;
                    target.UpdateLength = length;
                }

                scanResult.Semaphores[EnumChecks.UpdatePrepare].Release();
            }
        }
        /// <summary>
        /// Stores only the chunk's result flag, then releases the wait so UpdateTask can send the
        /// next chunk or stop.
        /// </summary>
        private void ResultHandlerFirmwareUpdateTransmitData(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                // UpdateTask checks the flag after each chunk.
                if (target != null) target.UpdateResultFlag = ksrResultFlag;

                scanResult.Semaphores[EnumChecks.UpdateTransmitData].Release();
            }
        }
        /// <summary>
        /// UpdateTask sends the reboot only when this stored flag is NoError.
        /// </summary>
        private void ResultHandlerFirmwareUpdateFlash(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                if (target != null) target.UpdateResultFlag = ksrResultFlag;

                scanResult.Semaphores[EnumChecks.UpdateFlash].Release();
            }
        }
        /// <summary>
        /// Stores the reboot flag, which UpdateTask does not check further.
        /// </summary>
        private void ResultHandlerReboot(RTLSLibDotNet rtlsLib, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null)
            {
                var target = relay != null ? scanResult.Children.FirstOrDefault(c => c.MAC64AT86AsString == relay.stSourceAddress.ToString(@"-")) : scanResult;
                if (target != null) target.UpdateResultFlag = ksrResultFlag;

                scanResult.Semaphores[EnumChecks.Reboot].Release();
            }
        }
        /// <summary>
        /// Marks the matching top-level entry offline. No semaphore is released, so a step that is
        /// already waiting still runs to its 5 s timeout.
        /// </summary>
        private void EventHandlerPortClosed(RTLSLibDotNet rtlsLib)
        {
            var scanResult = ScanResults.FirstOrDefault(c => c.RTLSLib == rtlsLib);
            if (scanResult != null) scanResult.IsOnline = false;
        }
        #endregion

        #region IHandle
        public Task HandleAsync(MessageClass message, CancellationToken cancellationToken)
        {
            // Connected disables the tab and Disconnected enables it again. Any other message type
            // keeps the current value.
            IsEnabled = message.MessageType switch
            {
                MessageClass.EnumMessageType.Connected => false,
                MessageClass.EnumMessageType.Disconnected => true,
                _ => IsEnabled
            };
            return Task.CompletedTask;
        }
        #endregion

        #region Private Functions
        // ReSharper disable InconsistentNaming
        internal static async Task st(XmlWriter xmlWriter, ScanClass scanResult)
        // ReSharper restore InconsistentNaming
        {
            // Writes one element per field, in the same order as the CSV columns. Null strings
            // become empty elements, and nullable values that have no value also interpolate to
            // empty text.
            await xmlWriter.WriteElementStringAsync(null, "ConnectionType", null, $"{scanResult.ConnectionType}");
            
            await xmlWriter.WriteElementStringAsync(null, "Hostname", null, scanResult.Hostname ?? "");
            await xmlWriter.WriteElementStringAsync(null, "IPAddress", null, scanResult.IPAddressAsString ?? "");
            await xmlWriter.WriteElementStringAsync(null, "SubnetMask", null, scanResult.SubnetMaskAsString ?? "");
            await xmlWriter.WriteElementStringAsync(null, "Gateway", null, scanResult.GatewayAsString ?? "");
            // DHCP is nullable, so an entry whose network information never arrived gets an empty
            // DHCP element rather than False.
            await xmlWriter.WriteElementStringAsync(null, "DHCP", null, $"{scanResult.DHCP}");
            await xmlWriter.WriteElementStringAsync(null, "MACAddress", null, scanResult.MACAddressAsString ?? "");

            await xmlWriter.WriteElementStringAsync(null, "MAC64AT86", null, scanResult.MAC64AT86AsString ?? "");
            await xmlWriter.WriteElementStringAsync(null, "MAC64DW1000A", null, scanResult.MAC64DW1000AAsString ?? "");
            await xmlWriter.WriteElementStringAsync(null, "MAC64DW1000B", null, scanResult.MAC64DW1000BAsString ?? "");

            await xmlWriter.WriteElementStringAsync(null, "BackboneRole", null, $"{scanResult.BackboneRole}");
            await xmlWriter.WriteElementStringAsync(null, "BackboneEnabled", null, $"{scanResult.BackboneEnabled}");
            await xmlWriter.WriteElementStringAsync(null, "BackboneChannelNumber", null, $"{scanResult.BackboneChannelNumber}");
            await xmlWriter.WriteElementStringAsync(null, "BackboneTimeoutToPoll", null, $"{scanResult.BackboneTimeoutToPoll}");

            await xmlWriter.WriteElementStringAsync(null, "SerialNumber", null, scanResult.SerialNumber ?? "");
            await xmlWriter.WriteElementStringAsync(null, "FirmwareVersion", null, $"{scanResult.FirmwareVersion}");

            await xmlWriter.WriteElementStringAsync(null, "ResponderNumberDW1000A", null, $"{scanResult.ResponderNumberDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "GroupNumberDW1000A", null, $"{scanResult.GroupNumberDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "RangingRoleDW1000A", null, $"{scanResult.RangingRoleDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "ResponderNumberDW1000B", null, $"{scanResult.ResponderNumberDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "GroupNumberDW1000B", null, $"{scanResult.GroupNumberDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "RangingRoleDW1000B", null, $"{scanResult.RangingRoleDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "ChannelModeDW1000A", null, $"{scanResult.ChannelModeDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "DiscoveryTimeoutDW1000A", null, $"{scanResult.DiscoveryTimeoutDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "RangeInitToPollDelayDW1000A", null, $"{scanResult.RangeInitToPollDelayDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "FinalToPollDelayDW1000A", null, $"{scanResult.FinalToPollDelayDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "RangeRepetitionsDW1000A", null, $"{scanResult.RangeRepetitionsDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "BlinkRepetitionsDW1000A", null, $"{scanResult.BlinkRepetitionsDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "PollTxToRxDelayDW1000A", null, $"{scanResult.PollTxToRxDelayDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "BlinkTxToRxDelayDW1000A", null, $"{scanResult.BlinkTxToRxDelayDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "ResponseRxToTxDelayDW1000A", null, $"{scanResult.ResponseRxToTxDelayDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "AntennaDelayDW1000A", null, $"{scanResult.AntennaDelayDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "ActivityCodeDW1000A", null, $"{scanResult.ActivityCodeDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "ActivityParameterDW1000A", null, $"{scanResult.ActivityParameterDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "AnchorCountDW1000A", null, $"{scanResult.AnchorCountDW1000A}");
            await xmlWriter.WriteElementStringAsync(null, "ChannelModeDW1000B", null, $"{scanResult.ChannelModeDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "DiscoveryTimeoutDW1000B", null, $"{scanResult.DiscoveryTimeoutDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "RangeInitToPollDelayDW1000B", null, $"{scanResult.RangeInitToPollDelayDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "FinalToPollDelayDW1000B", null, $"{scanResult.FinalToPollDelayDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "RangeRepetitionsDW1000B", null, $"{scanResult.RangeRepetitionsDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "BlinkRepetitionsDW1000B", null, $"{scanResult.BlinkRepetitionsDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "PollTxToRxDelayDW1000B", null, $"{scanResult.PollTxToRxDelayDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "BlinkTxToRxDelayDW1000B", null, $"{scanResult.BlinkTxToRxDelayDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "ResponseRxToTxDelayDW1000B", null, $"{scanResult.ResponseRxToTxDelayDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "AntennaDelayDW1000B", null, $"{scanResult.AntennaDelayDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "ActivityCodeDW1000B", null, $"{scanResult.ActivityCodeDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "ActivityParameterDW1000B", null, $"{scanResult.ActivityParameterDW1000B}");
            await xmlWriter.WriteElementStringAsync(null, "AnchorCountDW1000B", null, $"{scanResult.AnchorCountDW1000B}");
        }

        // ReSharper disable InconsistentNaming
        internal static async Task su(TextWriter textWriter, ScanClass scanResult)
        // ReSharper restore InconsistentNaming
        {
            // Writes one CSV row for the entry, in the same order as the header written by
            // ExportCSV. Null strings concatenate to empty fields, and values are written without
            // quoting.
            await textWriter.WriteAsync($"{scanResult.ConnectionType};");

            await textWriter.WriteAsync(scanResult.Hostname + ";");
            await textWriter.WriteAsync(scanResult.IPAddressAsString + ";");
            await textWriter.WriteAsync(scanResult.SubnetMaskAsString + ";");
            await textWriter.WriteAsync(scanResult.GatewayAsString + ";");
            await textWriter.WriteAsync($"{scanResult.DHCP};");
            await textWriter.WriteAsync(scanResult.MACAddressAsString + ";");

            await textWriter.WriteAsync(scanResult.MAC64AT86AsString + ";");
            await textWriter.WriteAsync(scanResult.MAC64DW1000AAsString + ";");
            await textWriter.WriteAsync(scanResult.MAC64DW1000BAsString + ";");

            await textWriter.WriteAsync($"{scanResult.BackboneRole};");
            await textWriter.WriteAsync($"{scanResult.BackboneEnabled};");
            await textWriter.WriteAsync($"{scanResult.BackboneChannelNumber};");
            await textWriter.WriteAsync($"{scanResult.BackboneTimeoutToPoll};");

            await textWriter.WriteAsync(scanResult.SerialNumber + ";");
            await textWriter.WriteAsync($"{scanResult.FirmwareVersion};");

            await textWriter.WriteAsync($"{scanResult.ResponderNumberDW1000A};");
            await textWriter.WriteAsync($"{scanResult.GroupNumberDW1000A};");
            await textWriter.WriteAsync($"{scanResult.RangingRoleDW1000A};");
            await textWriter.WriteAsync($"{scanResult.ResponderNumberDW1000B};");
            await textWriter.WriteAsync($"{scanResult.GroupNumberDW1000B};");
            await textWriter.WriteAsync($"{scanResult.RangingRoleDW1000B};");
            await textWriter.WriteAsync($"{scanResult.ChannelModeDW1000A};");
            await textWriter.WriteAsync($"{scanResult.DiscoveryTimeoutDW1000A};");
            await textWriter.WriteAsync($"{scanResult.RangeInitToPollDelayDW1000A};");
            await textWriter.WriteAsync($"{scanResult.FinalToPollDelayDW1000A};");
            await textWriter.WriteAsync($"{scanResult.RangeRepetitionsDW1000A};");
            await textWriter.WriteAsync($"{scanResult.BlinkRepetitionsDW1000A};");
            await textWriter.WriteAsync($"{scanResult.PollTxToRxDelayDW1000A};");
            await textWriter.WriteAsync($"{scanResult.BlinkTxToRxDelayDW1000A};");
            await textWriter.WriteAsync($"{scanResult.ResponseRxToTxDelayDW1000A};");
            await textWriter.WriteAsync($"{scanResult.AntennaDelayDW1000A};");
            await textWriter.WriteAsync($"{scanResult.ActivityCodeDW1000A};");
            await textWriter.WriteAsync($"{scanResult.ActivityParameterDW1000A};");
            await textWriter.WriteAsync($"{scanResult.AnchorCountDW1000A};");
            await textWriter.WriteAsync($"{scanResult.ChannelModeDW1000B};");
            await textWriter.WriteAsync($"{scanResult.DiscoveryTimeoutDW1000B};");
            await textWriter.WriteAsync($"{scanResult.RangeInitToPollDelayDW1000B};");
            await textWriter.WriteAsync($"{scanResult.FinalToPollDelayDW1000B};");
            await textWriter.WriteAsync($"{scanResult.RangeRepetitionsDW1000B};");
            await textWriter.WriteAsync($"{scanResult.BlinkRepetitionsDW1000B};");
            await textWriter.WriteAsync($"{scanResult.PollTxToRxDelayDW1000B};");
            await textWriter.WriteAsync($"{scanResult.BlinkTxToRxDelayDW1000B};");
            await textWriter.WriteAsync($"{scanResult.ResponseRxToTxDelayDW1000B};");
            await textWriter.WriteAsync($"{scanResult.AntennaDelayDW1000B};");
            await textWriter.WriteAsync($"{scanResult.ActivityCodeDW1000B};");
            await textWriter.WriteAsync($"{scanResult.ActivityParameterDW1000B};");
            // The last field has no trailing semicolon and is followed by the line break, matching
            // the header line.
            await textWriter.WriteAsync($"{scanResult.AnchorCountDW1000B}");

            await textWriter.WriteAsync(Environment.NewLine);
        }
        #endregion
    }
}
