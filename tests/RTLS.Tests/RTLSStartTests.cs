using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Caliburn.Micro;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.ViewModels;
using Xunit;
using GlowState = Effects.GlowBehavior.GlowState;

// The simulated nodes of stubs/KSRLIB keep their state for the whole run and RTLSFunctions holds
// one connection, so no two tests run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RTLS.Tests
{
    // The jobs of 003_RTLSStart that touch no WPF type, run through its view models as the program
    // joins them (RTLSFunctions, GlobalRelay, GlobalNode) against the RTLSLib stand-in.
    public class RTLSStartTests : IAsyncLifetime
    {
        /// <summary>
        /// One aggregator per test instance. GlobalRelay, GlobalNode and every tab of the test are
        /// built on it.
        /// </summary>
        private readonly EventAggregator _eventAggregator = new EventAggregator();
        private readonly GlobalRelay _globalRelay;
        private readonly GlobalNode _globalNode;

        public RTLSStartTests()
        {
            _globalRelay = new GlobalRelay(_eventAggregator);
            _globalNode = new GlobalNode(_eventAggregator);
        }

        /// <summary>
        /// Nothing to prepare; each test connects on its own through ConnectAsync.
        /// </summary>
        public Task InitializeAsync() => Task.CompletedTask;

        // Every test leaves the node as the data file has it.
        public async Task DisposeAsync()
        {
            // Relaying is switched off before the node is reset and disconnected.
            _globalRelay.IsRelay = false;
            await RTLSFunctions.SetFactoryDefaultTask();
            await RTLSFunctions.DisconnectNode();
        }

        // The connect tab's path: ConnectNodeEx, then Connected to every tab.
        private async Task ConnectAsync(string ipAddress, IHandle<MessageClass> tab)
        {
            // ConnectNodeExAsync returns a pair; only the error code is checked.
            var (ksrErrorCode, _) = await RTLSFunctions.ConnectNodeExAsync(new tCommunicationConfig { enConnectionType = tConnectionType.ENC_Ethernet, stEthernet = new tEthernet { sIPAddress = ipAddress } });
            Assert.Equal(tKSRErrorCode.KSREC_NoError, ksrErrorCode);
            // The reset comes before Connected reaches the tab, so whatever the tab reads on
            // Connected is the node's default state.
            await RTLSFunctions.SetFactoryDefaultTask();
            // The tab handles Connected as it would in the program, for example by reading from
            // the node.
            await tab.HandleAsync(new MessageClass(MessageClass.EnumMessageType.Connected, ipAddress), default);
        }

        // The actions are async void, as the view calls them; this waits until their busy flag drops.
        private static async Task Until(Func<bool> done, int milliseconds = 10000)
        {
            // The condition is checked before each wait, so a condition that is already true
            // returns at once. With the default 10000 ms the loop waits at most 200 times 50 ms.
            for (var waited = 0; !done(); waited += 50)
            {
                Assert.True(waited < milliseconds, "timed out");
                await Task.Delay(50);
            }
        }

        [Fact]
        public async Task ConfigurationTabReadsTheNodeAndWritesItsNetworkSettings()
        {
            var tab = new TabConfigurationViewModel(_eventAggregator, _globalNode, _globalRelay);
            await ConnectAsync("127.0.0.3", tab);
            // Activation reads the node, so the next check sees the values of 127.0.0.3.
            await tab.OnActivateTask();
            // The serial number also lands in the shared GlobalNode, not only in the tab.
            Assert.Equal(("anchor-2", "127.0.0.3", "KS-0002", "KS-0002"), (tab.NetworkInformation.HostnameAsString, tab.NetworkInformation.IPAddressAsString, tab.SerialNumber, _globalNode.SerialNumber));

            tab.NetworkInformation.HostnameAsString = "anchor-2b";
            // SetNetworkInformation is async void and returns at once. Until waits for its busy
            // flag to drop.
            tab.SetNetworkInformation();
            await Until(() => !tab.GetSetNetworkInformationIsBusy);
            Assert.Equal(GlowState.Success, tab.SetNetworkInformationGlowState);
            // Reads the hostname straight from the node, without the tab, to show the write
            // arrived.
            Assert.Equal("anchor-2b", (await RTLSFunctions.GetNetworkInformationTask()).Result.Hostname);
        }

        [Fact]
        public async Task RelayModeSendsToTheDestinationNodeAndTakesOnlyItsAnswer()
        {
            var tab = new TabConfigurationViewModel(_eventAggregator, _globalNode, _globalRelay);
            await ConnectAsync("127.0.0.2", tab);
            // The source is the connected node's AT86 radio, A0-01; the destination is given as
            // text.
            _globalRelay.SourceMAC = new RelayClass("AT86", new byte[] { 0, 0, 0, 0, 0, 0, 0xA0, 0x01 });
            _globalRelay.DestinationMACAsString = "00-00-00-00-00-00-A0-02";
            _globalRelay.IsRelay = true;
            // Also resets the destination node, so its serial is its data-file value KS-0002.
            await RTLSFunctions.SetFactoryDefaultTask(_globalRelay.Relay);

            tab.GetSerialNumber();
            await Until(() => !tab.GetSetSerialNumberIsBusy);
            Assert.Equal("KS-0002", tab.SerialNumber);

            _globalRelay.IsRelay = false;
            tab.GetSerialNumber();
            await Until(() => !tab.GetSetSerialNumberIsBusy);
            // With relaying off, the same action reads the connected node's own KS-0001.
            Assert.Equal("KS-0001", tab.SerialNumber);
        }

        [Fact]
        public async Task BackboneTabWritesItsConfigurationAndNodeTable()
        {
            var tab = new TabBackboneViewModel(_eventAggregator, _globalRelay, null);
            await ConnectAsync("127.0.0.3", tab);
            await tab.OnActivateTask();

            tab.Enabled = true;
            tab.ChannelNumber = 11;
            tab.TimeoutToPoll = 500;
            tab.SetBackboneConfiguration();
            await Until(() => !tab.GetSetBackboneConfigurationIsBusy);
            // The tab reads the configuration back after the write, so these values and the
            // Success glow reflect the node.
            Assert.Equal((GlowState.Success, true, (ushort?)11, (ushort?)500), (tab.SetBackboneConfigurationGlowState, tab.Enabled, tab.ChannelNumber, tab.TimeoutToPoll));

            var node = new BackboneNodeClass(null);
            // SetValue parses the dashed MAC text and reports success.
            Assert.True(node.SetValue("00-00-00-00-00-00-A0-01"));
            tab.BackboneNodes.Add(node);
            tab.SetBackboneNodeTable();
            await Until(() => !tab.GetSetBackboneNodeTableIsBusy);
            Assert.Equal(GlowState.Success, tab.SetBackboneNodeTableGlowState);
            // After the table is written, the tab shows the node's reported state for each entry.
            // A0-01 is expected to be Active.
            Assert.Equal(new tBackboneNodeState?[] { tBackboneNodeState.Active }, tab.BackboneNodes.Select(n => n.BackboneNodeState));
        }

        [Fact]
        public async Task RangeConfigurationTabWritesResponderNumberAndGroupInOneWord()
        {
            var tab = new TabRangeConfigurationViewModel(_eventAggregator, _globalRelay, _globalNode);
            await ConnectAsync("127.0.0.3", tab);
            var dw1000A = tab.RangeConfigurationDW1000A;
            dw1000A.ResponderNumber = 5;
            dw1000A.ResponderGroupID = 3;
            // The number and the group are written by one action.
            dw1000A.SetResponderNumber();
            await Until(() => !dw1000A.GetSetResponderNumberIsBusy);
            Assert.Equal((GlowState.Success, (ushort?)5, (ushort?)3), (dw1000A.SetResponderNumberGlowState, dw1000A.ResponderNumber, dw1000A.ResponderGroupID));
            // The node stores both in one word: group 3 in the upper 16 bits and number 5 in the
            // lower, 0x00030005.
            Assert.Equal(0x00030005u, (await RTLSFunctions.GetResponderNumberDW1000ATask()).Result.ResponderNumber);
        }

        [Fact]
        public async Task TransponderTabReadsTheStatusOfTheTransponderThroughTheDataChannel()
        {
            var tab = new TabTransponderViewModel(_eventAggregator, _globalRelay);
            await ConnectAsync("127.0.0.2", tab);
            // The transponder's DW1000A address, used to open the data channel to it.
            tab.TransponderMACAsString = "00-00-00-00-00-00-7A-01";
            tab.StartGetSetStatus();
            // StartGetSetStatus runs until its running flag drops.
            await Until(() => !tab.GetSetStatusIsRunning);
            // Hardware id 8193 and voltage 3010 are what the transponder reports through the
            // channel.
            Assert.Equal(((uint?)8193, (uint?)3010), (tab.HardwareID, tab.Voltage));
            // Versions are compared by their text form.
            Assert.Equal(new VersionClass(0x01040002, 5).ToString(), tab.FirmwareVersion.ToString());
        }

        // The main window imports every exported tab; the transponder tab, in eleven partial files,
        // is one export.
        [Fact]
        public void TransponderTabIsExportedOnce()
        {
            // Inherited attributes are excluded, so this counts ExportAttribute on the class
            // itself: exactly one.
            Assert.Single(typeof(TabTransponderViewModel).GetCustomAttributes(typeof(ExportAttribute), false));
        }

        [Fact]
        public async Task ScanFindsTheNodesAndReadsEach()
        {
            var tab = new TabScanViewModel(_eventAggregator, null);
            tab.Start();
            // Waits for the busy flag to rise first. Otherwise the next wait could pass before the
            // scan has even started.
            await Until(() => tab.ScanIsBusy);
            // The scan connects to each node in turn, so it gets 30 seconds.
            await Until(() => !tab.ScanIsBusy, 30000);
            // Each node stays online after the scan has read it and disconnected.
            Assert.Equal(new[] { ("127.0.0.2", "anchor-1", "KS-0001", (bool?)true), ("127.0.0.3", "anchor-2", "KS-0002", (bool?)true), ("127.0.0.4", "anchor-3", "KS-0003", (bool?)true) },
                         tab.ScanResults.Select(s => (s.IPAddressAsString, s.Hostname, s.SerialNumber, s.IsOnline)).OrderBy(s => s.IPAddressAsString));
        }

        [Fact]
        public async Task AnchorDialogTakesAFoundNodeAndWritesTheEditBack()
        {
            var anchor = new KRTLSNodeClass { X = 100, Y = 200 };
            // The dialog edits a copy of the anchor in Node. Do writes the copy back into anchor.
            var dialog = new DialogAddEditDeleteAnchorViewModel(anchor, DialogAddEditDeleteAnchorViewModel.EnumAddEditDelete.Edit);
            // Nothing can be applied until a found node has been chosen.
            Assert.False(dialog.CanApplyNode);
            dialog.RefreshNodes();
            await Until(() => dialog.FoundNodes.Any(n => n.IPAddressAsString == "127.0.0.3"));
            dialog.FoundNode = dialog.FoundNodes.First(n => n.IPAddressAsString == "127.0.0.3");
            Assert.True(dialog.CanApplyNode);
            // ApplyNode takes the found node's IP and hostname into dialog.Node.
            dialog.ApplyNode();
            dialog.Node.X = 250;
            dialog.Do();
            // X comes from the edit (250) and Y from the original anchor (200). The found node
            // does not change either.
            Assert.Equal(("127.0.0.3", "anchor-2", (int?)250, (int?)200, false), (anchor.IPAddressAsString, anchor.HostnameAsString, anchor.X, anchor.Y, anchor.IsBackboneConnected));
        }

        [Fact]
        public void AboutShowsTheLibraryVersionsAndTheLinkTime()
        {
            ushort major = 0, minor = 0, sub = 0;
            uint build = 0;
            // The library's own version is the reference for the About text.
            RTLSLibDotNet.GetLibraryVersion(ref major, ref minor, ref sub, ref build);
            Assert.Equal($"{major}.{minor}.{sub}.{build}", DialogAboutViewModel.RTLSLibVersionAsString);
            // The three other library versions are all expected to read 1.0.0.1.
            Assert.All(new[] { DialogAboutViewModel.TOFLibVersionAsString, DialogAboutViewModel.TDOALibVersionAsString, DialogAboutViewModel.AOALibVersionAsString }, v => Assert.Equal("1.0.0.1", v));

            // The link time in the PE header is when the build wrote the assembly.
            var buildDate = DateTime.Parse(DialogAboutViewModel.AssemblyBuildDateAsString, CultureInfo.CurrentCulture);
            var written = File.GetLastWriteTime(typeof(DialogAboutViewModel).Assembly.Location);
            // The link time may be up to an hour before the file was written and at most a minute
            // after.
            Assert.InRange(buildDate, written.AddHours(-1), written.AddMinutes(1));
        }

        // Connecting re-evaluates the guards of the tx power buttons, so the view enables them.
        [Fact]
        public async Task BackboneTabSetsTheTxPowerAndReadsItBack()
        {
            var tab = new TabBackboneViewModel(_eventAggregator, _globalRelay, null);
            var changed = new List<string>();
            // Records every property change so the test can check the guard was re-raised.
            tab.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            await ConnectAsync("127.0.0.3", tab);
            // Connect must raise the change for CanSetBackboneTxPower so the view updates its
            // button.
            Assert.Contains(nameof(tab.CanSetBackboneTxPower), changed);
            tab.BackboneTxPower = 17;
            tab.SetBackboneTxPower();
            await Until(() => !tab.GetSetAT86IsBusy);
            // Clearing the value before the read means the 17 that follows can only come from the
            // node.
            tab.BackboneTxPower = 0;
            tab.GetBackboneTxPower();
            await Until(() => !tab.GetSetAT86IsBusy);
            Assert.Equal((GlowState.Success, GlowState.Success, (byte?)17), (tab.SetBackboneTxPowerGlowState, tab.GetBackboneTxPowerGlowState, tab.BackboneTxPower));
        }

        // The thirteen fields differ from each other, so a field sent in another's place shows.
        [Fact]
        public async Task RangeConfigurationTabWritesTheDW1000BConfigurationAndReadsItBack()
        {
            var tab = new TabRangeConfigurationViewModel(_eventAggregator, _globalRelay, _globalNode);
            await ConnectAsync("127.0.0.3", tab);
            var dw1000B = tab.RangeConfigurationDW1000B;
            (dw1000B.ChannelMode, dw1000B.DiscoveryTimeout, dw1000B.RangeInitToPollDelay, dw1000B.FinalToPollDelay, dw1000B.RangeRepetitions, dw1000B.BlinkRepetitions, dw1000B.PollTxToRxDelay) = (tChannelMode.ChannelMode3, 1001, 1002u, 1003u, 4, 5, 1006u);
            (dw1000B.BlinkTxToRxDelay, dw1000B.ResponseRxToTxDelay, dw1000B.AntennaDelay, dw1000B.ActivityCode, dw1000B.ActivityParameter, dw1000B.AnchorCount) = (1007u, 1008u, 1009, 10, 1011, 12);
            dw1000B.SetRangeConfiguration();
            // One busy flag covers the write and the read-back that follows it, which is why both
            // glow states are checked.
            await Until(() => !dw1000B.GetSetRangeConfigurationIsBusy);
            Assert.Equal((GlowState.Success, GlowState.Success), (dw1000B.SetRangeConfigurationGlowState, dw1000B.GetRangeConfigurationGlowState));
            // Reads the stored configuration straight from the node, without the tab.
            var stored = (await RTLSFunctions.GetRangeConfigurationDW1000BTask()).Result;
            Assert.Equal((tChannelMode.ChannelMode3, (ushort)1001, 1002u, 1003u, (byte)4, (byte)5, 1006u, 1007u, 1008u, (ushort)1009, (byte)10, (ushort)1011, (byte)12),
                         (stored.ChannelMode, stored.DiscoveryTimeout, stored.RangeInitToPollDelay, stored.FinalToPollDelay, stored.RangeRepetitions, stored.BlinkRepetitions, stored.PollTxToRxDelay, stored.BlinkTxToRxDelay, stored.ResponseRxToTxDelay, stored.AntennaDelay, stored.ActivityCode, stored.ActivityParameter, stored.AnchorCount));
        }

        [Fact]
        public async Task TransponderTabWritesAndReadsTheLEDOutputFunctionThroughTheDataChannel()
        {
            var tab = new TabTransponderViewModel(_eventAggregator, _globalRelay);
            await ConnectAsync("127.0.0.2", tab);
            tab.TransponderMACAsString = "00-00-00-00-00-00-7A-01";
            (tab.LEDOutputFunction, tab.LEDOutputFunctionColorIndex, tab.LEDOutputFunctionPatternIndex, tab.GetSetLEDOutputFunction) = (LEDOutputFunctionClass.LEDOutputFunctionAuto, 5, 3, true);
            tab.StartGetSetLEDOutputFunction();
            await Until(() => !tab.GetSetLEDOutputFunctionIsRunning);

            (tab.LEDOutputFunction, tab.LEDOutputFunctionColorIndex, tab.LEDOutputFunctionPatternIndex, tab.GetSetLEDOutputFunction) = (LEDOutputFunctionClass.LEDOutputFunctionOff, 0, 0, false);
            tab.StartGetSetLEDOutputFunction();
            await Until(() => !tab.GetSetLEDOutputFunctionIsRunning);
            Assert.Equal((LEDOutputFunctionClass.EnumLEDOutputFunctions.Auto, (byte)5, (byte)3), (tab.LEDOutputFunction.Value, tab.LEDOutputFunctionColorIndex, tab.LEDOutputFunctionPatternIndex));
            // The anchor that opened the channel keeps its own.
            Assert.Equal((byte)0, (await RTLSFunctions.GetLEDOutputFunctionTask()).Result.LEDOutputFunctionColorIndex);
            // DisposeAsync resets only the connected anchor, so the transponder is reset here
            // through its own relay.
            await RTLSFunctions.SetFactoryDefaultTask(new tRelay(null, null, new tMAC64(new byte[] { 0, 0, 0, 0, 0, 0, 0x7A, 0x01 })));
        }

        [Fact]
        public async Task ConfigurationTabWritesTheSerialNumberAndTheDW1000BMAC()
        {
            var tab = new TabConfigurationViewModel(_eventAggregator, _globalNode, _globalRelay);
            await ConnectAsync("127.0.0.3", tab);
            tab.SerialNumber = "KS-0102";
            tab.SetSerialNumber();
            await Until(() => !tab.GetSetSerialNumberIsBusy);
            // Colon separators are accepted. After the read-back the tab shows the MAC with
            // dashes.
            tab.DW1000BMAC = "00:00:00:00:00:00:D1:22";
            tab.SetDW1000BInformation();
            await Until(() => !tab.GetSetDW1000BInformationIsBusy);
            // The Get after each Set puts the node's values into the tab and the shared node.
            Assert.Equal((GlowState.Success, GlowState.Success, "KS-0102", "00-00-00-00-00-00-D1-22"), (tab.SetSerialNumberGlowState, tab.SetDW1000BInformationGlowState, _globalNode.SerialNumber, tab.DW1000BMAC));

            tab.DW1000BMAC = "00-00-00-00-00-00-D1";
            // Seven groups are not a valid MAC, so the set action is disabled.
            Assert.False(tab.CanSetDW1000BInformation);
        }

        // One ranging round of the stand-in ranges the tag of nodes.xml by each anchor radio; the
        // tab's tree holds its readings, which match the geometry of nodes.xml.
        [Fact]
        public async Task RangingDataTabShowsTheTagRangedByEveryAnchor()
        {
            var visual = new TabRangingDataVisualViewModel(_eventAggregator, null);
            // The ranging tab is given the visual tab, and starting and stopping ranging turns the
            // visual tab's RangingIsRunning flag on and off.
            var tab = new TabRangingDataViewModel(_eventAggregator, visual);
            await ConnectAsync("127.0.0.2", tab);
            tab.StartRanging();
            Assert.True(visual.RangingIsRunning);
            // Waits until the first tag has more than one localization, so index 0 below is a
            // complete round.
            await Until(() => tab.RangingData.Count > 0 && tab.RangingData[0].Localizations.Count > 1);
            tab.StopRanging();
            await Until(() => !tab.RangingIsRunning);
            Assert.False(visual.RangingIsRunning);

            // nodes.xml is read from the test output directory.
            var nodes = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "nodes.xml")).Root.Elements("Node").ToList();
            // The tag is the one node of the data file without an IP address.
            var tag = nodes.Single(n => n.Attribute("IPAddress") == null);
            // Tag and anchor ids use dashes, while nodes.xml uses colons, so the separators are
            // converted before comparing.
            var anchors = tab.RangingData.Single(t => t.TagID == ((string)tag.Attribute("MACDW1000A")).Replace(':', '-')).Localizations[0].Anchors;
            // The test expects six anchor readings. Each one is matched below to a node through
            // its A or B radio address.
            Assert.Equal(6, anchors.Count);
            foreach (var node in nodes.Where(n => n.Attribute("IPAddress") != null))
                foreach (var anchor in anchors.Where(a => a.AnchorID.Replace('-', ':') == (string)node.Attribute("MACDW1000A") || a.AnchorID.Replace('-', ':') == (string)node.Attribute("MACDW1000B")))
                {
                    double dx = (int)tag.Attribute("X") - (int)node.Attribute("X"), dy = (int)tag.Attribute("Y") - (int)node.Attribute("Y");
                    // Distance times 100 must be within 3 of the straight-line distance between
                    // the tag and the node in nodes.xml.
                    Assert.InRange(anchor.RangingDataTOF.Single().Distance * 100 - Math.Sqrt(dx * dx + dy * dy), -3, 3);
                    var bearing = (int)node.Attribute("OrientationAngle") - anchor.RangingDataAOA.Single().AngleOfArrival;
                    // The node's orientation minus the angle of arrival must match the direction
                    // to the tag. IEEERemainder folds the difference into −180..180, so 358 counts
                    // as −2 and passes.
                    Assert.InRange(Math.IEEERemainder(bearing - Math.Atan2(dy, dx) * 180 / Math.PI, 360), -3, 3);
                }
        }

        // The serial path of the connect tab. The ApplicationSettings it takes can be made once per
        // process (the program's MEF shares it); it saves the port in the program's settings file,
        // which here starts cut off mid-write, longer than the empty root that replaces it.
        [Fact]
        public async Task ConnectTabConnectsOverTheCOMPortOfTheNode()
        {
            // Makes sure the settings directory exists before the file is written.
            Directory.CreateDirectory(GlobalStrings.GlobalPath);
            // The settings file ends inside COMPort, so it is not valid XML when
            // ApplicationSettings reads it.
            File.WriteAllText(GlobalStrings.PathApplicationSettings, "<ApplicationSettings><Hostname>anchor-1</Hostname><IPAddress>127.0.0.3</IPAddress><COMPort>");
            var tab = new TabConnectViewModel(_eventAggregator, _globalRelay, new ApplicationSettings(), _globalNode);
            // The stand-in's anchor-1 answers on COM 3; no COM names are listed on this machine.
            tab.COMPort = new COMPortClass(3);
            tab.ConnectCOM();
            await Until(() => !tab.TryToConnect);
            // A successful connect over COM fills GlobalNode and stores port 3 in the settings.
            Assert.Equal((true, GlowState.Success, "KS-0001", (byte?)3), (tab.IsConnected, tab.ConnectCOMGlowState, _globalNode.SerialNumber, tab.ApplicationSettings.COMPort));
            // The file on disk now holds COMPort 3 as valid XML, in place of the broken text.
            Assert.Equal("3", (string)XDocument.Load(GlobalStrings.PathApplicationSettings).Root.Element("COMPort"));
            // Connected over COM, only the COM disconnect is enabled, not the Ethernet one.
            Assert.Equal((false, true), (tab.CanDisconnect, tab.CanDisconnectCOM));

            tab.DisconnectCOM();
            // The glow is set after the Disconnected message, so the wait is for the glow.
            await Until(() => tab.DisconnectCOMGlowState != GlowState.Stop);
            Assert.Equal((false, GlowState.Success), (tab.IsConnected, tab.DisconnectCOMGlowState));

            // A port that no node is on fails and leaves the tab disconnected.
            tab.COMPort = new COMPortClass(4);
            tab.ConnectCOM();
            await Until(() => !tab.TryToConnect);
            // A failed connect leaves the COM connect enabled, so it can be tried again.
            Assert.Equal((false, GlowState.Error, true), (tab.IsConnected, tab.ConnectCOMGlowState, tab.CanConnectCOM));
        }

        [Fact]
        public async Task UpdateFlashesTheFileIntoEachScannedNode()
        {
            var tab = new TabScanViewModel(_eventAggregator, null);
            // Waits for the busy flag to rise and then to fall, the same way as the scan test.
            async Task Scan() { tab.Start(); await Until(() => tab.ScanIsBusy); await Until(() => !tab.ScanIsBusy, 30000); }
            await Scan();
            // Header: its own length (12), the image length (1000), version 3.1.7; then the image.
            var updateFile = new byte[1012];
            new byte[] { 12, 0, 0, 0, 0xE8, 0x03, 0, 0, 3, 1, 7, 0 }.CopyTo(updateFile, 0);
            // Sends the file to every node in the scan results.
            await tab.UpdateTask(updateFile);

            // The scan reads each node's firmware version again.
            await Scan();
            // The nodes go back to the data file's firmware before the checks.
            foreach (var ipAddress in new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4" }) await ConnectAsync(ipAddress, tab);
            // The update's glow state is checked only after the scan and the resets.
            Assert.Equal(GlowState.Success, tab.UpdateGlowState);
            Assert.Equal(new[] { ("127.0.0.2", "3.1.7"), ("127.0.0.3", "3.1.7"), ("127.0.0.4", "3.1.7") },
                         tab.ScanResults.Select(s => (s.IPAddressAsString, $"{s.FirmwareVersion.High}.{s.FirmwareVersion.Low}.{s.FirmwareVersion.Sub}")).OrderBy(s => s.Item1));
        }

        // The room layout as ApplicationSettings keeps it (ApplicationSettings can be made once per process): the
        // tab reads a node with its position and both anchors and writes the same layout back.
        [Fact]
        public void RoomLayoutTabReadsAndWritesTheLayout()
        {
            // A room of 800 by 600 and one node with two anchors, whose flags differ from each
            // other.
            const string layout = "<RangingVisualData><Room><X>800</X><Y>600</Y></Room><Image>plan.png</Image><Nodes><Node><Hostname>anchor-1</Hostname>"
                + "<IPAddress>127.0.0.2</IPAddress><ETHMACAddress>02-00-00-00-00-01</ETHMACAddress><BackboneConnected>False</BackboneConnected><RelayAddress></RelayAddress>"
                + "<X>100</X><Y>250</Y><OrientationAngle>-90</OrientationAngle><DW1000AMAC>00-00-00-00-00-00-D0-01</DW1000AMAC><DW1000BMAC>00-00-00-00-00-00-D1-01</DW1000BMAC><Anchors>"
                + "<Anchor Index=\"0\"><GroupNumber>2</GroupNumber><ResponderNumber>0</ResponderNumber><TOFActive>True</TOFActive><TDOAActive>False</TDOAActive><AOAActive>True</AOAActive></Anchor>"
                + "<Anchor Index=\"1\"><GroupNumber>2</GroupNumber><ResponderNumber>1</ResponderNumber><TOFActive>False</TOFActive><TDOAActive>True</TDOAActive><AOAActive>False</AOAActive></Anchor>"
                + "</Anchors></Node></Nodes></RangingVisualData>";
            var xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.LoadXml(layout);
            var tab = new TabRangingDataVisualViewModel(_eventAggregator, null);
            // ReadLayout takes the root element of the layout.
            tab.ReadLayout(xmlDoc.DocumentElement);
            var node = Assert.Single(tab.Nodes);
            Assert.Equal((800, 600, "plan.png", (int?)100, (int?)250, (short?)-90), (tab.RoomX, tab.RoomY, tab.ImageFilename, node.X, node.Y, node.OrientationAngle));
            // Both anchors take the node's X (100) and the group 2 from their entries. The flags
            // follow the Anchor Index elements.
            Assert.Equal(new[] { ("00-00-00-00-00-00-D0-01", (int?)100, (uint?)2, true, false, true), ("00-00-00-00-00-00-D1-01", (int?)100, (uint?)2, false, true, false) },
                         tab.Anchors.Select(a => (a.AnchorID, a.X, a.GroupNumber, a.TOFActive, a.TDOAActive, a.AOAActive)));
            // The output is compared as text. Element order, "True"/"False" casing and the empty
            // RelayAddress must come out exactly as they were read.
            Assert.Equal(layout, tab.WriteLayout().OuterXml);
        }

        // The node AddAnchor hands to the anchor dialog: the connected node, with an anchor for each
        // radio whose flags the dialog edits. (AddAnchor shows the dialog through a dialog manager,
        // which names the WPF MetroWindow and so cannot run here.)
        [Fact]
        public async Task RoomLayoutTabAddsTheConnectedNodeWithItsAnchors()
        {
            var tab = new TabRangingDataVisualViewModel(_eventAggregator, null);
            // GlobalNode is the handler here, so Connected fills the shared node that
            // GetConnectedNodeTask reads.
            await ConnectAsync("127.0.0.3", _globalNode);
            var node = await tab.GetConnectedNodeTask();
            var dialog = new DialogAddEditDeleteAnchorViewModel(node, DialogAddEditDeleteAnchorViewModel.EnumAddEditDelete.Add);
            // Both radio instances can be edited in Add mode.
            Assert.True(dialog.CanEditInstanceA && dialog.CanEditInstanceB);
            dialog.AnchorB.TDOAActive = true;
            dialog.Do();
            // The anchor ids are the radios' DW1000A and DW1000B MACs, and the TDOA flag set in
            // the dialog reaches the node.
            Assert.Equal(("127.0.0.3", "00-00-00-00-00-00-D0-02", "00-00-00-00-00-00-D1-02", true),
                         (node.IPAddressAsString, node.RangingInstanceA.Anchor.AnchorID, node.RangingInstanceB.Anchor.AnchorID, node.RangingInstanceB.Anchor.TDOAActive));
        }
    }
}
