using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RTLSLib;
using Xunit;

namespace RTLS.Tests
{
    // RTLSLibDotNet against the stand-in of its native half (stubs/KSRLIB, nodes from nodes.xml).
    // The nodes keep their state for the whole run, so these tests run one after the other.
    public class RTLSLibTests : IDisposable
    {
        /// <summary>
        /// Eight-byte addresses used for relaying and for the backbone table. The relay test
        /// expects a request sent to A0-02 to be answered by another node than the connected one.
        /// It also expects 7A-01 to be a transponder that has only one DW1000.
        /// </summary>
        private static readonly tMAC64 Anchor2AT86 = new tMAC64(new byte[] { 0, 0, 0, 0, 0, 0, 0xA0, 0x02 });
        private static readonly tMAC64 TransponderDW1000A = new tMAC64(new byte[] { 0, 0, 0, 0, 0, 0, 0x7A, 0x01 });

        /// <summary>
        /// xUnit builds a new instance for every test, so each test holds its own connection here,
        /// next to any instance it creates itself.
        /// </summary>
        private readonly RTLSLibDotNet _rtls = new RTLSLibDotNet();

        public RTLSLibTests()
        {
            Assert.Equal(tKSRErrorCode.KSREC_NoError, _rtls.ConnectNode(Ethernet("127.0.0.2")));
        }

        /// <summary>
        /// Runs after every test, so the next test's constructor can connect again.
        /// </summary>
        public void Dispose() => _rtls.DisconnectNode();

        /// <summary>
        /// Only the connection type and the IP address are filled in; every other config field
        /// keeps its default.
        /// </summary>
        private static tCommunicationConfig Ethernet(string sIPAddress) =>
            new tCommunicationConfig { enConnectionType = tConnectionType.ENC_Ethernet, stEthernet = new tEthernet { sIPAddress = sIPAddress } };

        // Sends a request and waits for the reply that its handler passes on.
        private static T Ask<T>(Action<Action<T>> setHandler, Func<tKSRErrorCode> request)
        {
            // RunContinuationsAsynchronously keeps continuations of the reply task off the
            // library's callback thread while it is inside the handler.
            TaskCompletionSource<T> reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler goes in before the request is sent, so a reply that arrives quickly
            // cannot be missed. A second call of SetResult on the same source would throw.
            setHandler(reply.SetResult);
            // The synchronous return code only says that the request was sent. The node's own
            // answer, usually a tKSRResultFlag, comes through the handler.
            Assert.Equal(tKSRErrorCode.KSREC_NoError, request());
            // Waits at most five seconds and fails with "no reply" if no answer comes. Result is
            // only read after this wait has succeeded.
            Assert.True(reply.Task.Wait(5000), "no reply");
            return reply.Task.Result;
        }

        [Fact]
        public void ConnectOpensOnlyANodeOfTheDataFile()
        {
            RTLSLibDotNet rtls = new RTLSLibDotNet();
            int iError = 0;
            Assert.Equal(tKSRErrorCode.KSREC_CommandError, rtls.ConnectNodeEx(Ethernet("127.0.0.9"), ref iError));
            Assert.Equal(10061, iError);
            // The same instance can still connect after a failed attempt.
            Assert.Equal(tKSRErrorCode.KSREC_NoError, rtls.ConnectNodeEx(Ethernet("127.0.0.3"), ref iError));
            Assert.Equal("anchor-2", Ask<string>(h => rtls.SetResultHandlerGetNetworkInformation((l, r, f, ip, mask, gw, mac, host, dhcp, keepAlive) => h(host)), () => rtls.GetNetworkInformation()));
            rtls.Dispose();
        }

        [Fact]
        public void RequestBeforeConnectIsNotInitialized()
        {
            RTLSLibDotNet rtls = new RTLSLibDotNet();
            // The instance here has never connected. Every call, including DisconnectNode, is
            // expected to return NotInitialized and not to throw.
            Assert.Equal(tKSRErrorCode.KSREC_NotInitialized, rtls.GetTime());
            Assert.Equal(tKSRErrorCode.KSREC_NotInitialized, rtls.SetColor(1, 2, 3, 4));
            Assert.Equal(tKSRErrorCode.KSREC_NotInitialized, rtls.GetVoltageLevel(tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL));
            Assert.Equal(tKSRErrorCode.KSREC_NotInitialized, rtls.DW1000GetCalibrationTxPower(tDW1000Number.DW1000A, tChannelMode.ChannelMode0));
            Assert.Equal(tKSRErrorCode.KSREC_NotInitialized, rtls.AT86GetRole());
            Assert.Equal(tKSRErrorCode.KSREC_NotInitialized, rtls.SetMACEthernet(new byte[6]));
            Assert.Equal(tKSRErrorCode.KSREC_NotInitialized, rtls.DisconnectNode());
        }

        [Fact]
        public void TimeIsAnsweredOnAnotherThreadAndRunsOnFromTheTimeSet()
        {
            // Sets the node time and waits for the flag, so the time is in place before it is
            // read.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetTime((l, r, f) => h(f)), () => _rtls.SetTime(1000000)));
            (uint udwTime, int iThread) = Ask<(uint, int)>(h => _rtls.SetResultHandlerGetTime((l, r, f, t) => h((t, Environment.CurrentManagedThreadId))), () => _rtls.GetTime());
            // Allows two ticks on top of 1000000 for the time that passes between SetTime and
            // GetTime.
            Assert.InRange(udwTime, 1000000u, 1000002u);
            // The handler records the id of the thread it runs on; it must differ from the test
            // thread, which blocks in Ask.
            Assert.NotEqual(Environment.CurrentManagedThreadId, iThread);
        }

        [Fact]
        public void NetworkSettingsRoundTrip()
        {
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetNetworkInformation((l, r, f) => h(f)),
                () => _rtls.SetNetworkInformation(new byte[] { 127, 0, 0, 2 }, new byte[] { 255, 255, 0, 0 }, new byte[] { 127, 0, 0, 254 }, "renamed", 0xFF, 60)));
            // The handler ignores the IP and MAC it receives and keeps only the five values that
            // were written.
            var info = Ask<(byte[] mask, byte[] gw, string host, byte dhcp, uint keepAlive)>(h => _rtls.SetResultHandlerGetNetworkInformation((l, r, f, ip, mask, gw, mac, host, dhcp, k) => h((mask, gw, host, dhcp, k))), () => _rtls.GetNetworkInformation());
            Assert.Equal(new byte[] { 255, 255, 0, 0 }, info.mask);
            Assert.Equal(new byte[] { 127, 0, 0, 254 }, info.gw);
            Assert.Equal(("renamed", (byte)0xFF, 60u), (info.host, info.dhcp, info.keepAlive));

            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetSNTPServer((l, r, f) => h(f)), () => _rtls.SetSNTPServer(new byte[] { 127, 0, 0, 123 })));
            // The SNTP address comes back as the same four bytes that were written.
            Assert.Equal(new byte[] { 127, 0, 0, 123 }, Ask<byte[]>(h => _rtls.SetResultHandlerGetSNTPServer((l, r, f, s) => h(s)), () => _rtls.GetSNTPServer()));

            // Factory default brings back the node of the data file.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetFactoryDefault((l, r, f) => h(f)), () => _rtls.SetFactoryDefault()));
            // Reading anchor-1 again shows that the reset also undid the hostname "renamed" that
            // was written above.
            Assert.Equal("anchor-1", Ask<string>(h => _rtls.SetResultHandlerGetNetworkInformation((l, r, f, ip, mask, gw, mac, host, dhcp, k) => h(host)), () => _rtls.GetNetworkInformation()));
        }

        [Fact]
        public void IdentitySetGetRoundTripAndBadLengthIsRejected()
        {
            // Type number, hardware id and DW1000B MAC are each written and then read back through
            // their own handlers.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetTypeNumber((l, r, f) => h(f)), () => _rtls.SetTypeNumber("RTLS-X9")));
            Assert.Equal("RTLS-X9", Ask<string>(h => _rtls.SetResultHandlerGetTypeNumber((l, r, f, s) => h(s)), () => _rtls.GetTypeNumber()));
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetHardwareID((l, r, f) => h(f)), () => _rtls.SetHardwareID(77)));
            Assert.Equal(77u, Ask<uint>(h => _rtls.SetResultHandlerGetHardwareID((l, r, f, id) => h(id)), () => _rtls.GetHardwareID()));

            byte[] mac = { 1, 2, 3, 4, 5, 6, 7, 8 };
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetMACDW1000B((l, r, f) => h(f)), () => _rtls.SetMACDW1000B(mac)));
            Assert.Equal(mac, Ask<byte[]>(h => _rtls.SetResultHandlerGetDW1000BMAC((l, r, f, m) => h(m)), () => _rtls.GetDW1000BMAC()));
            // The same eight-byte address that DW1000B accepts is refused for Ethernet. The answer
            // is KSR_REJECTED in the result flag, not an error code from the call.
            Assert.Equal(tKSRResultFlag.KSR_REJECTED, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetMACEthernet((l, r, f) => h(f)), () => _rtls.SetMACEthernet(mac)));

            // Factory default brings the type number back to RTLS-A2, so later tests see the node
            // as the data file has it.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetFactoryDefault((l, r, f) => h(f)), () => _rtls.SetFactoryDefault()));
            Assert.Equal("RTLS-A2", Ask<string>(h => _rtls.SetResultHandlerGetTypeNumber((l, r, f, s) => h(s)), () => _rtls.GetTypeNumber()));
        }

        [Fact]
        public void RangingSetGetRoundTrip()
        {
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetRangingRoleDW1000B((l, r, f) => h(f)), () => _rtls.SetRangingRoleDW1000B(tRangingRole.Listener)));
            Assert.Equal(tRangingRole.Listener, Ask<tRangingRole>(h => _rtls.SetResultHandlerGetRangingRoleDW1000B((l, r, f, role) => h(role)), () => _rtls.GetRangingRoleDW1000B()));
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetResponderNumberDW1000A((l, r, f) => h(f)), () => _rtls.SetResponderNumberDW1000A(12)));
            Assert.Equal(12u, Ask<uint>(h => _rtls.SetResultHandlerGetResponderNumberDW1000A((l, r, f, n) => h(n)), () => _rtls.GetResponderNumberDW1000A()));

            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetDW1000Configuration((l, r, f, m) => h(f)), () => _rtls.SetDW1000Configuration(tChannelMode.ChannelMode3, 5, 2, 3, 4, 9, 10, 1, 2, 0, 4161)));
            // GetDW1000Configuration takes the channel mode it should read. The check compares the
            // mode, the second argument (5) and the last one (4161) with what
            // SetDW1000Configuration was given.
            Assert.Equal((tChannelMode.ChannelMode3, (byte)5, (ushort)4161), Ask<(tChannelMode, byte, ushort)>(h => _rtls.SetResultHandlerGetDW1000Configuration((l, r, f, m, ch, prf, pl, pac, tx, rx, sfd, dr, phr, to) => h((m, ch, to))), () => _rtls.GetDW1000Configuration(tChannelMode.ChannelMode3)));

            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetRangeConfigurationDW1000A((l, r, f) => h(f)), () => _rtls.SetRangeConfigurationDW1000A(tChannelMode.ChannelMode1, 100, 2000, 3000, 4, 5, 600, 700, 800, 16436, 1, 2, 3)));
            // Of the thirteen written values, the check reads back the mode, the first (100),
            // third (3000), tenth (16436) and last (3). It would notice if a field were shifted.
            Assert.Equal((tChannelMode.ChannelMode1, (ushort)100, 3000u, (ushort)16436, (byte)3), Ask<(tChannelMode, ushort, uint, ushort, byte)>(h => _rtls.SetResultHandlerGetRangeConfigurationDW1000A((l, r, f, m, dt, ri, fp, rr, br, pt, bt, rt, ad, ac, ap, n) => h((m, dt, fp, ad, n))), () => _rtls.GetRangeConfigurationDW1000A()));

            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetLocalisationCounter((l, r, f) => h(f)), () => _rtls.SetLocalisationCounter(4711)));
            Assert.Equal(4711u, Ask<uint>(h => _rtls.SetResultHandlerGetLocalisationCounter((l, r, f, n) => h(n)), () => _rtls.GetLocalisationCounter()));
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetRangingCounter((l, r, f) => h(f)), () => _rtls.SetRangingCounter(815)));
            Assert.Equal(815u, Ask<uint>(h => _rtls.SetResultHandlerGetRangingCounter((l, r, f, n) => h(n)), () => _rtls.GetRangingCounter()));
        }

        [Fact]
        public void LEDSetGetRoundTrip()
        {
            // SetColor answers with the index it wrote, here 2, next to the flag.
            Assert.Equal((tKSRResultFlag.NoError, (byte)2), Ask<(tKSRResultFlag, byte)>(h => _rtls.SetResultHandlerSetColor((l, r, f, i) => h((f, i))), () => _rtls.SetColor(2, 10, 20, 30)));
            Assert.Equal(((byte)10, (byte)20, (byte)30), Ask<(byte, byte, byte)>(h => _rtls.SetResultHandlerGetColor((l, r, f, i, cr, cg, cb) => h((cr, cg, cb))), () => _rtls.GetColor(2)));
            // Index 3 is never written by these tests and reads a red value of 0. This shows the
            // write to index 2 went only to that index.
            Assert.Equal((byte)0, Ask<byte>(h => _rtls.SetResultHandlerGetColor((l, r, f, i, cr, cg, cb) => h(cr)), () => _rtls.GetColor(3)));
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetPattern((l, r, f, i) => h(f)), () => _rtls.SetPattern(1, 1, 2, 3, 4, 5, 6)));
            // Only the first timing value (1) and the last argument (6) of SetPattern are checked
            // after reading the pattern back.
            Assert.Equal(((byte)1, (byte)6), Ask<(byte, byte)>(h => _rtls.SetResultHandlerGetPattern((l, r, f, i, rise, on, fall, off, lum, it) => h((rise, it))), () => _rtls.GetPattern(1)));
            // Enum value 2 is written through a cast; the colour and pattern indexes 2 and 1 come
            // back unchanged.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetLEDOutputFunction((l, r, f) => h(f)), () => _rtls.SetLEDOutputFunction((tLEDOutputFunction)2, 2, 1)));
            Assert.Equal(((tLEDOutputFunction)2, (byte)2, (byte)1), Ask<(tLEDOutputFunction, byte, byte)>(h => _rtls.SetResultHandlerGetLEDOutputFunction((l, r, f, fn, c, p) => h((fn, c, p))), () => _rtls.GetLEDOutputFunction()));
        }

        [Fact]
        public void BackboneTableGivesTheStatesOfItsNodes()
        {
            // Enable 1, channel 11 and timeout 500 come back as the same tuple.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetBackboneConfiguration((l, r, f) => h(f)), () => _rtls.SetBackboneConfiguration(1, 11, 500)));
            Assert.Equal(((byte)1, (ushort)11, (ushort)500), Ask<(byte, ushort, ushort)>(h => _rtls.SetResultHandlerGetBackboneConfiguration((l, r, f, e, c, t) => h((e, c, t))), () => _rtls.GetBackboneConfiguration()));
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerAT86SetRole((l, r, f) => h(f)), () => _rtls.AT86SetRole(tBackboneRole.CAP)));

            tMAC64 unknown = new tMAC64(new byte[] { 9, 9, 9, 9, 9, 9, 9, 9 });
            // The table mixes an address the data file knows with one it does not know.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetBackboneNodeTable((l, r, f) => h(f)), () => _rtls.SetBackboneNodeTable(new[] { Anchor2AT86, unknown })));
            // Compares the text forms, so the table comes back in the order it was written.
            Assert.Equal(new[] { Anchor2AT86.ToString(), unknown.ToString() }, Ask<string[]>(h => _rtls.SetResultHandlerGetBackboneNodeTable((l, r, f, t) => h(t.Select(m => m.ToString()).ToArray())), () => _rtls.GetBackboneNodeTable()));
            tBackboneNodes[] states = Ask<tBackboneNodes[]>(h => _rtls.SetResultHandlerGetBackboneNodeStates((l, r, f, n) => h(n)), () => _rtls.GetBackboneNodeStates());
            // The states follow the table order: Active for the known anchor, Inactive for the
            // unknown address.
            Assert.Equal(new[] { tBackboneNodeState.Active, tBackboneNodeState.Inactive }, states.Select(s => s.enBackboneNodeState));
            // The state entry also carries the address it belongs to.
            Assert.Equal(unknown.ToString(), states[1].stMAC64.ToString());
        }

        [Fact]
        public void SensorAndTransponderSettingsRoundTrip()
        {
            // The level is stored per kind. Reading the WARNING level returns the 3400 that was
            // written for it.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetVoltageLevel((l, r, f, v) => h(f)), () => _rtls.SetVoltageLevel(tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING, 3400)));
            Assert.Equal((tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING, (ushort)3400), Ask<(tVoltageLevel, ushort)>(h => _rtls.SetResultHandlerGetVoltageLevel((l, r, f, v, u) => h((v, u))), () => _rtls.GetVoltageLevel(tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING)));
            // The voltage 5012 and the temperature 330 are values the node reports on its own;
            // nothing in this test writes them.
            Assert.Equal((ushort)5012, Ask<ushort>(h => _rtls.SetResultHandlerGetVoltage((l, r, f, u) => h(u)), () => _rtls.GetVoltage()));
            Assert.Equal((short)330, Ask<short>(h => _rtls.SetResultHandlerGetTemperature((l, r, f, s, t) => h(t)), () => _rtls.GetTemperature(tTemperatureSensor.TEMPERATURE_DW1000_B)));
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerACCSetSensitivityLevel((l, r, f) => h(f)), () => _rtls.ACCSetSensitivityLevel(3)));
            Assert.Equal((byte)3, Ask<byte>(h => _rtls.SetResultHandlerACCGetSensitivityLevel((l, r, f, s) => h(s)), () => _rtls.ACCGetSensitivityLevel()));
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetTransponderConfiguration((l, r, f) => h(f)), () => _rtls.SetTransponderConfiguration(4, 1, 2, 3, 600, 70000, 1)));
            // Of the seven values written to the transponder configuration, the first (4), the
            // sixth (70000) and the last (1) are checked.
            Assert.Equal(((byte)4, 70000u, (byte)1), Ask<(byte, uint, byte)>(h => _rtls.SetResultHandlerGetTransponderConfiguration((l, r, f, z, t, s, m, n, timer, hb) => h((z, timer, hb))), () => _rtls.GetTransponderConfiguration()));
        }

        [Fact]
        public void CalibrationSetGetRoundTrip()
        {
            // Tx power is stored per radio and per channel mode. It is read back with the same
            // DW1000B and ChannelMode5 pair.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerDW1000SetCalibrationTxPower((l, r, f, n, m) => h(f)), () => _rtls.DW1000SetCalibrationTxPower(tDW1000Number.DW1000B, tChannelMode.ChannelMode5, 0x1F1F1F1F)));
            Assert.Equal(0x1F1F1F1Fu, Ask<uint>(h => _rtls.SetResultHandlerDW1000GetCalibrationTxPower((l, r, f, n, m, p) => h(p)), () => _rtls.DW1000GetCalibrationTxPower(tDW1000Number.DW1000B, tChannelMode.ChannelMode5)));
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerDW1000SetCalibrationFrequency((l, r, f, n) => h(f)), () => _rtls.DW1000SetCalibrationFrequency(tDW1000Number.DW1000A, 17)));
            Assert.Equal((byte)17, Ask<byte>(h => _rtls.SetResultHandlerDW1000GetCalibrationFrequency((l, r, f, n, q) => h(q)), () => _rtls.DW1000GetCalibrationFrequency(tDW1000Number.DW1000A)));
            // The phase correction is signed; −5 comes back as sbyte −5.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerUWBSetPhaseCorrection((l, r, f) => h(f)), () => _rtls.UWBSetPhaseCorrection(-5)));
            Assert.Equal((sbyte)-5, Ask<sbyte>(h => _rtls.SetResultHandlerUWBGetPhaseCorrection((l, r, f, p) => h(p)), () => _rtls.UWBGetPhaseCorrection()));
        }

        [Fact]
        public void RelayedRequestReachesTheRelayedNode()
        {
            // Only the destination is set. The two null fields leave the relay's source side to
            // the library.
            tRelay relay = new tRelay(null, null, Anchor2AT86);
            // The write goes through the connected node to A0-02 and changes that node's serial
            // only.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetSerialNumber((l, r, f) => h(f)), () => _rtls.SetSerialNumber("KS-RELAYED", relay)));
            (string sSerial, tRelay answer) = Ask<(string, tRelay)>(h => _rtls.SetResultHandlerGetSerialNumber((l, r, f, s) => h((s, r))), () => _rtls.GetSerialNumber(relay));
            Assert.Equal("KS-RELAYED", sSerial);
            // The relay given to the result handler carries the answering node as its source
            // address.
            Assert.Equal(Anchor2AT86.ToString(), answer.stSourceAddress.ToString());
            // Asked without a relay, the connected node still has its own KS-0001, so the relayed
            // write did not touch it.
            Assert.Equal("KS-0001", Ask<string>(h => _rtls.SetResultHandlerGetSerialNumber((l, r, f, s) => h(s)), () => _rtls.GetSerialNumber()));

            // A node that does not exist does not answer.
            tRelay nowhere = new tRelay(null, null, new tMAC64(new byte[] { 1, 1, 1, 1, 1, 1, 1, 1 }));
            // For an address no node has, the library reports ResponseTimeout in the result flag
            // within the five seconds Ask waits. Ask's own timeout is not reached.
            Assert.Equal(tKSRResultFlag.ResponseTimeout, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerGetSerialNumber((l, r, f, s) => h(f)), () => _rtls.GetSerialNumber(nowhere)));
            // The transponder has no second DW1000.
            Assert.Equal(tKSRResultFlag.KSR_R_NOT_AVAILABLE, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerGetRangingRoleDW1000B((l, r, f, role) => h(f)), () => _rtls.GetRangingRoleDW1000B(new tRelay(null, null, TransponderDW1000A))));
        }

        [Fact]
        public void TransponderDataChannelGivesTheRelayToTheTransponder()
        {
            // The second handler of OpenTransponderDataChannel delivers a relay for the
            // transponder later and separately from the first reply. It needs its own completion
            // source.
            TaskCompletionSource<tRelay> transponder = new TaskCompletionSource<tRelay>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Ask waits only for the first handler's flag. The relay may come later, so it is
            // awaited below.
            tKSRResultFlag enSync = Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerOpenTransponderDataChannel((l, r, f, n) => h(f), (l, r, f, t) => transponder.SetResult(t)), () => _rtls.OpenTransponderDataChannel(tDW1000Number.DW1000A, TransponderDW1000A));
            Assert.Equal(tKSRResultFlag.NoError, enSync);
            // Waits up to five seconds for the relay to the transponder.
            Assert.True(SpinWait.SpinUntil(() => transponder.Task.IsCompleted, 5000));
            // Reading KS-T001 with that relay shows the request reached the transponder and not
            // the anchor.
            Assert.Equal("KS-T001", Ask<string>(h => _rtls.SetResultHandlerGetSerialNumber((l, r, f, s) => h(s)), () => _rtls.GetSerialNumber(transponder.Task.Result)));
        }

        [Fact]
        public void FirmwareUpdateWalksPrepareTransmitFlash()
        {
            // Header: its own length (12), the image length (1000), version 3.1.7.
            byte[] header = { 12, 0, 0, 0, 0xE8, 0x03, 0, 0, 3, 1, 7, 0 };
            (uint max, uint offset, uint length) = Ask<(uint, uint, uint)>(h => _rtls.SetResultHandlerFirmwareUpdatePrepare((l, r, f, m, o, n) => h((m, o, n))), () => _rtls.FirmwareUpdatePrepare(header));
            // The node allows at most 240 bytes per transmit. The image starts at offset 12, right
            // after the header, and is 1000 bytes long (0xE8 + 0x03·256 = 1000 in the
            // little-endian header).
            Assert.Equal((240u, 12u, 1000u), (max, offset, length));

            // Flashing before any image data has been sent is refused.
            Assert.Equal(tKSRResultFlag.KSR_REJECTED, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerFirmwareUpdateFlash((l, r, f) => h(f)), () => _rtls.FirmwareUpdateFlash()));
            // A block of 241 bytes, one more than the maximum, is refused.
            Assert.Equal(tKSRResultFlag.KSR_REJECTED, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerFirmwareUpdateTransmitData((l, r, f) => h(f)), () => _rtls.FirmwareUpdateTransmitData(new byte[241])));
            // Sends the image in blocks. With 1000 bytes and a maximum of 240 this means four
            // blocks of 240 and a last block of 40.
            for (uint sent = 0; sent < length; sent += max)
                Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerFirmwareUpdateTransmitData((l, r, f) => h(f)), () => _rtls.FirmwareUpdateTransmitData(new byte[Math.Min(max, length - sent)])));
            // Once the full 1000 bytes are in, even one more byte is refused.
            Assert.Equal(tKSRResultFlag.KSR_REJECTED, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerFirmwareUpdateTransmitData((l, r, f) => h(f)), () => _rtls.FirmwareUpdateTransmitData(new byte[1])));
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerFirmwareUpdateFlash((l, r, f) => h(f)), () => _rtls.FirmwareUpdateFlash()));
            // The header's version bytes 3, 1, 7 come back packed as 0x03010007: 3 in the top
            // byte, 1 in the next, 7 in the low word.
            Assert.Equal(0x03010007u, Ask<uint>(h => _rtls.SetResultHandlerGetInfo((l, r, f, v, b) => h(v)), () => _rtls.GetInfo()));

            // The reset brings back the firmware version of the data file for later tests.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerSetFactoryDefault((l, r, f) => h(f)), () => _rtls.SetFactoryDefault()));
        }

        [Fact]
        public void PortClosedIsRaisedWhenTheNodeClosesTheConnectionNotOnDisconnect()
        {
            ManualResetEventSlim closed = new ManualResetEventSlim();
            // The handler only sets the event. It must be installed before the reboot.
            _rtls.SetEventHandlerPortClosed(l => closed.Set());
            // The connected node reboots, and with that closes the connection.
            Assert.Equal(tKSRResultFlag.NoError, Ask<tKSRResultFlag>(h => _rtls.SetResultHandlerReboot((l, r, f) => h(f)), () => _rtls.Reboot()));
            Assert.True(closed.Wait(5000));
            // After the node has closed the connection, requests fail with CommandError and not
            // NotInitialized.
            Assert.Equal(tKSRErrorCode.KSREC_CommandError, _rtls.GetTime());

            closed.Reset();
            // Connects again so the rest of the test, and Dispose afterwards, start from an open
            // connection.
            Assert.Equal(tKSRErrorCode.KSREC_NoError, _rtls.ConnectNode(Ethernet("127.0.0.2")));
            Assert.Equal(tKSRErrorCode.KSREC_NoError, _rtls.DisconnectNode());
            // After an explicit disconnect, requests return NotInitialized again.
            Assert.Equal(tKSRErrorCode.KSREC_NotInitialized, _rtls.GetTime());
            // A disconnect by the caller must not raise PortClosed, so nothing should set the
            // event within half a second.
            Assert.False(closed.Wait(500));
        }

        [Fact]
        public void SearchFindsTheNodesOfTheDataFileAndBlinkNeedsAKnownMAC()
        {
            ConcurrentDictionary<string, tFoundNode> found = new ConcurrentDictionary<string, tFoundNode>();
            // The handler is static. Results are keyed by dotted IP, so a node that answers more
            // than once still counts once.
            RTLSLibDotNet.SetResultHandlerFoundNode(n => found[string.Join(".", n.rgubIPAddress)] = n);
            Assert.Equal(tKSRErrorCode.KSREC_NoError, RTLSLibDotNet.StartSearchNode());
            // Waits until all three nodes of the data file have been found.
            Assert.True(SpinWait.SpinUntil(() => found.Count == 3, 5000));
            // Stops the search before the found results are checked.
            RTLSLibDotNet.StopSearchNode();
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4" }, found.Keys.OrderBy(k => k));
            Assert.Equal(("anchor-2", 0x02020000u, 9u), (found["127.0.0.3"].pcHostname, found["127.0.0.3"].udwFirmwareVersionHighLowSub, found["127.0.0.3"].udwFirmwareVersionBuild));

            // Blinking with the Ethernet MAC of a found node succeeds.
            Assert.Equal(tKSRErrorCode.KSREC_NoError, RTLSLibDotNet.BlinkNode(found["127.0.0.3"].rgubMACAddress, 5));
            // The test expects a MAC that none of the found nodes reported to be refused with
            // CommandError.
            Assert.Equal(tKSRErrorCode.KSREC_CommandError, RTLSLibDotNet.BlinkNode(new byte[6], 5));
        }
    }
}
