// Stand-in for the native library that RTLSLib wraps: the requests to the nodes. Each one returns
// 0 when it was sent; the node's answer comes later through the reply callback (see Send in
// RTLS.cs). A Set stores in the node's state, the Get after it returns what was stored; a request
// the node can't carry out gets a failure flag.
using System;
using System.Linq;
using Flag = tKSRResultFlag;
using unsafe Ack = delegate* unmanaged[Cdecl]<tKSRResultFlag, void*, tRelay*, void*, void>;
using unsafe AckByte = delegate* unmanaged[Cdecl]<tKSRResultFlag, byte, void*, tRelay*, void*, void>;
using unsafe AckDW = delegate* unmanaged[Cdecl]<tKSRResultFlag, tDW1000Number, void*, tRelay*, void*, void>;
using unsafe U8 = delegate* unmanaged[Cdecl]<tKSRResultFlag, byte, void*, tRelay*, void*, void>;
using unsafe U16 = delegate* unmanaged[Cdecl]<tKSRResultFlag, ushort, void*, tRelay*, void*, void>;
using unsafe U32 = delegate* unmanaged[Cdecl]<tKSRResultFlag, uint, void*, tRelay*, void*, void>;
using unsafe Bytes = delegate* unmanaged[Cdecl]<tKSRResultFlag, byte*, void*, tRelay*, void*, void>;
using unsafe Text = delegate* unmanaged[Cdecl]<tKSRResultFlag, sbyte*, void*, tRelay*, void*, void>;
using unsafe Data = delegate* unmanaged[Cdecl]<tKSRResultFlag, byte*, uint, void*, tRelay*, void*, void>;
using unsafe DWData = delegate* unmanaged[Cdecl]<tKSRResultFlag, tDW1000Number, byte*, uint, void*, tRelay*, void*, void>;
using unsafe XYZ = delegate* unmanaged[Cdecl]<tKSRResultFlag, short, short, short, void*, tRelay*, void*, void>;
using unsafe Range = delegate* unmanaged[Cdecl]<tKSRResultFlag, tChannelMode, ushort, uint, uint, byte, byte, uint, uint, uint, ushort, byte, ushort, byte, void*, tRelay*, void*, void>;

public static unsafe partial class RTLS
{
    private static readonly Reply Acknowledge = (n, f, fp, t, r) => ((Ack)fp)(f, t, r, null);

    private static readonly Func<Node, Flag> Read = n => Flag.NoError;

    private static Func<Node, Flag> Store(string sKey, params object[] rgValues) => n => { n.Set(sKey, rgValues); return Flag.NoError; };

    // A request to one DW1000: rejected for an unknown number, not available where the node has none.
    private static Func<Node, Flag> On(tDW1000Number enDW1000Number, Func<Node, Flag> work) => n =>
        enDW1000Number != tDW1000Number.DW1000A && enDW1000Number != tDW1000Number.DW1000B ? Flag.KSR_REJECTED
        : !n.Has("MACDW1000" + (char)('A' + (int)enDW1000Number)) ? Flag.KSR_R_NOT_AVAILABLE
        : work(n);

    private static byte[] Copy(byte* p, int iLength) => p == null ? null : new ReadOnlySpan<byte>(p, iLength).ToArray();

    private static string Copy(sbyte* pc) => pc == null ? null : new string(pc);

    private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    // The last frame a DW1000 sent; a DW1000 that receives gets it.
    private static byte[] _rgubAir = Array.Empty<byte>();

    private static void Answer(IntPtr fp, Flag f, byte[] rgub, void* t, tRelay* r)
    {
        fixed (byte* p = rgub) ((Data)fp)(f, p, (uint)(rgub?.Length ?? 0), t, r, null);
    }

    private static void Answer(IntPtr fp, Flag f, string s, void* t, tRelay* r)
    {
        fixed (byte* p = System.Text.Encoding.ASCII.GetBytes((s ?? string.Empty) + "\0")) ((Text)fp)(f, (sbyte*)p, t, r, null);
    }

    private static void Answer(IntPtr fp, Flag f, byte[] rgubMAC, void* t, tRelay* r, bool bMAC)
    {
        fixed (byte* p = rgubMAC) ((Bytes)fp)(f, p, t, r, null);
    }

    #region network and time

    public static int getNetworkInformation(CPort* p, tRelay* r) => Send(p, r, "GetNetworkInformation", Read, (n, f, fp, t, rr) =>
    {
        fixed (byte* ip = n.Get<byte[]>("NetworkInformation", 0), mask = n.Get<byte[]>("NetworkInformation", 1), gw = n.Get<byte[]>("NetworkInformation", 2), mac = n.MAC("MACEthernet"), host = System.Text.Encoding.ASCII.GetBytes(n.Get<string>("NetworkInformation", 3) + "\0"))
            ((delegate* unmanaged[Cdecl]<Flag, byte*, byte*, byte*, byte*, sbyte*, byte, uint, void*, tRelay*, void*, void>)fp)(f, ip, mask, gw, mac, (sbyte*)host, n.Get<byte>("NetworkInformation", 4), n.Get<uint>("NetworkInformation", 5), t, rr, null);
    });

    public static int setNetworkInformation(CPort* p, byte* rgubIPAddress, byte* rgubSubnetMask, byte* rgubGateway, sbyte* pcHostname, byte bDHCP, uint udwKeepAliveTime, tRelay* r)
    {
        byte[] ip = Copy(rgubIPAddress, 4), mask = Copy(rgubSubnetMask, 4), gw = Copy(rgubGateway, 4);
        string sHostname = Copy(pcHostname);
        return Send(p, r, "SetNetworkInformation", n => ip == null || mask == null || gw == null || sHostname == null ? Flag.KSR_REJECTED : Store("NetworkInformation", ip, mask, gw, sHostname, bDHCP, udwKeepAliveTime)(n), Acknowledge);
    }

    public static int getSNTPServer(CPort* p, tRelay* r) => Send(p, r, "GetSNTPServer", Read, (n, f, fp, t, rr) => Answer(fp, f, n.Get<byte[]>("SNTPServer") ?? new byte[4], t, rr, true));

    public static int setSNTPServer(CPort* p, byte* rgubSNTPServer, tRelay* r)
    {
        byte[] sntp = Copy(rgubSNTPServer, 4);
        return Send(p, r, "SetSNTPServer", n => sntp == null ? Flag.KSR_REJECTED : Store("SNTPServer", (object)sntp)(n), Acknowledge);
    }

    // The node's clock runs on from the time set last.
    public static int getTime(CPort* p, tRelay* r) => Send(p, r, "GetTime", Read, (n, f, fp, t, rr) => ((U32)fp)(f, f == Flag.NoError ? (uint)(Now + n.Get<long>("TimeOffset")) : 0, t, rr, null));

    public static int setTime(CPort* p, uint udwTime, tRelay* r) => Send(p, r, "SetTime", Store("TimeOffset", udwTime - Now), Acknowledge);

    #endregion

    #region identity and maintenance

    public static int getInfo(CPort* p, tRelay* r) => Send(p, r, "GetInfo", Read, (n, f, fp, t, rr) => ((delegate* unmanaged[Cdecl]<Flag, uint, uint, void*, tRelay*, void*, void>)fp)(f, n.Get<uint>("Info", 0), n.Get<uint>("Info", 1), t, rr, null));

    public static int getSerialNumber(CPort* p, tRelay* r) => Send(p, r, "GetSerialNumber", Read, (n, f, fp, t, rr) => Answer(fp, f, n.Get<string>("SerialNumber"), t, rr));

    public static int setSerialNumber(CPort* p, sbyte* pcSerialNumber, tRelay* r)
    {
        string s = Copy(pcSerialNumber);
        return Send(p, r, "SetSerialNumber", n => string.IsNullOrEmpty(s) ? Flag.KSR_REJECTED : Store("SerialNumber", s)(n), Acknowledge);
    }

    public static int getTypeNumber(CPort* p, tRelay* r) => Send(p, r, "GetTypeNumber", Read, (n, f, fp, t, rr) => Answer(fp, f, n.Get<string>("TypeNumber"), t, rr));

    public static int setTypeNumber(CPort* p, sbyte* pcTypeNumber, tRelay* r)
    {
        string s = Copy(pcTypeNumber);
        return Send(p, r, "SetTypeNumber", n => string.IsNullOrEmpty(s) ? Flag.KSR_REJECTED : Store("TypeNumber", s)(n), Acknowledge);
    }

    public static int getHardwareID(CPort* p, tRelay* r) => Send(p, r, "GetHardwareID", Read, (n, f, fp, t, rr) => ((U32)fp)(f, n.Get<uint>("HardwareID"), t, rr, null));

    public static int setHardwareID(CPort* p, uint udwHardwareID, tRelay* r) => Send(p, r, "SetHardwareID", Store("HardwareID", udwHardwareID), Acknowledge);

    public static int getDW1000AMAC(CPort* p, tRelay* r) => Send(p, r, "GetDW1000AMAC", On(tDW1000Number.DW1000A, Read), (n, f, fp, t, rr) => Answer(fp, f, n.MAC("MACDW1000A"), t, rr, true));

    public static int getDW1000BMAC(CPort* p, tRelay* r) => Send(p, r, "GetDW1000BMAC", On(tDW1000Number.DW1000B, Read), (n, f, fp, t, rr) => Answer(fp, f, n.MAC("MACDW1000B"), t, rr, true));

    public static int getAT86MAC(CPort* p, tRelay* r) => Send(p, r, "GetAT86MAC", n => n.Has("MACAT86") ? Flag.NoError : Flag.KSR_R_NOT_AVAILABLE, (n, f, fp, t, rr) => Answer(fp, f, n.MAC("MACAT86"), t, rr, true));

    private static int SetMAC(CPort* p, string sMAC, byte* rgubMAC, byte ubLength, tRelay* r)
    {
        byte[] mac = Copy(rgubMAC, ubLength);
        return Send(p, r, "Set" + sMAC, n => mac == null || ubLength != n.MAC(sMAC).Length ? Flag.KSR_REJECTED : !n.Has(sMAC) ? Flag.KSR_R_NOT_AVAILABLE : Store(sMAC, (object)mac)(n), Acknowledge);
    }

    public static int setMACEthernet(CPort* p, byte* rgubMAC, byte ubLength, tRelay* r) => SetMAC(p, "MACEthernet", rgubMAC, ubLength, r);

    public static int setMACDW1000A(CPort* p, byte* rgubMAC, byte ubLength, tRelay* r) => SetMAC(p, "MACDW1000A", rgubMAC, ubLength, r);

    public static int setMACDW1000B(CPort* p, byte* rgubMAC, byte ubLength, tRelay* r) => SetMAC(p, "MACDW1000B", rgubMAC, ubLength, r);

    public static int setMACAT86(CPort* p, byte* rgubMAC, byte ubLength, tRelay* r) => SetMAC(p, "MACAT86", rgubMAC, ubLength, r);

    public static int setFactoryDefault(CPort* p, tRelay* r) => Send(p, r, "SetFactoryDefault", n => { n.Reset(); return Flag.NoError; }, Acknowledge);

    // A reboot drops a firmware update that was not flashed. The connected node itself (no relay)
    // closes the connection when it reboots.
    public static int reboot(CPort* p, tRelay* r)
    {
        int iResult = Send(p, r, "Reboot", Store("FirmwareUpdate"), Acknowledge);
        if (iResult == 0 && r == null) CloseFromNode(p);
        return iResult;
    }

    public static int customCommand(CPort* p, byte ubCommandId, byte* rgubData, ushort uwDataLength, tRelay* r)
    {
        byte[] rgub = Copy(rgubData, uwDataLength) ?? Array.Empty<byte>();
        // This stub does not carry out the command: it stores the data under the command ID and
        // sends the same data back as the answer.
        return Send(p, r, "CustomCommand", Store("CustomCommand" + ubCommandId, (object)rgub), (n, f, fp, t, rr) =>
        {
            byte[] rgubAnswer = n.Get<byte[]>("CustomCommand" + ubCommandId) ?? Array.Empty<byte>();
            fixed (byte* pub = rgubAnswer) ((delegate* unmanaged[Cdecl]<byte, byte*, ushort, void*, tRelay*, void*, void>)fp)(ubCommandId, pub, (ushort)rgubAnswer.Length, t, rr, null);
        });
    }

    public static int sleepControl(CPort* p, byte ubControl, tRelay* r) => Send(p, r, "SleepControl", Store("SleepControl", ubControl), Acknowledge);

    #endregion

    #region ranging

    private static int GetRangingRole(CPort* p, tDW1000Number en, tRelay* r) => Send(p, r, "GetRangingRoleDW1000" + en.ToString()[6], On(en, Read), (n, f, fp, t, rr) => ((delegate* unmanaged[Cdecl]<Flag, tRangingRole, void*, tRelay*, void*, void>)fp)(f, n.Get<tRangingRole>("RangingRole" + en), t, rr, null));

    private static int SetRangingRole(CPort* p, tDW1000Number en, tRangingRole enRole, tRelay* r) => Send(p, r, "SetRangingRoleDW1000" + en.ToString()[6], On(en, enRole > tRangingRole.Direct ? n => Flag.KSR_REJECTED : Store("RangingRole" + en, enRole)), Acknowledge);

    public static int getRangingRoleDW1000A(CPort* p, tRelay* r) => GetRangingRole(p, tDW1000Number.DW1000A, r);

    public static int getRangingRoleDW1000B(CPort* p, tRelay* r) => GetRangingRole(p, tDW1000Number.DW1000B, r);

    public static int setRangingRoleDW1000A(CPort* p, tRangingRole enRangingRole, tRelay* r) => SetRangingRole(p, tDW1000Number.DW1000A, enRangingRole, r);

    public static int setRangingRoleDW1000B(CPort* p, tRangingRole enRangingRole, tRelay* r) => SetRangingRole(p, tDW1000Number.DW1000B, enRangingRole, r);

    // Counts the ranging events a DW1000 was asked for; after the answer, the node ranges the tags
    // (see RTLS.Ranging.cs).
    private static int SetRangingEvent(CPort* p, tDW1000Number en, tRelay* r)
    {
        Port port = p != null ? Target<Port>(p) : null;
        return Send(p, r, "SetRangingEventDW1000" + en.ToString()[6], On(en, n => Store("RangingEvents" + en, n.Get<uint>("RangingEvents" + en) + 1)(n)), (n, f, fp, t, rr) =>
        {
            Acknowledge(n, f, fp, t, rr);
            if (f == Flag.NoError && port.Callbacks.TryGetValue("RangingData", out IntPtr pCallback)) RangingRound(n, en, pCallback, t);
        });
    }

    public static int setRangingEventDW1000A(CPort* p, tRelay* r) => SetRangingEvent(p, tDW1000Number.DW1000A, r);

    public static int setRangingEventDW1000B(CPort* p, tRelay* r) => SetRangingEvent(p, tDW1000Number.DW1000B, r);

    private static int GetResponderNumber(CPort* p, tDW1000Number en, tRelay* r) => Send(p, r, "GetResponderNumberDW1000" + en.ToString()[6], On(en, Read), (n, f, fp, t, rr) => ((U32)fp)(f, n.Get<uint>("ResponderNumber" + en), t, rr, null));

    public static int getResponderNumberDW1000A(CPort* p, tRelay* r) => GetResponderNumber(p, tDW1000Number.DW1000A, r);

    public static int getResponderNumberDW1000B(CPort* p, tRelay* r) => GetResponderNumber(p, tDW1000Number.DW1000B, r);

    public static int setResponderNumberDW1000A(CPort* p, uint udwResponderNumber, tRelay* r) => Send(p, r, "SetResponderNumberDW1000A", On(tDW1000Number.DW1000A, Store("ResponderNumberDW1000A", udwResponderNumber)), Acknowledge);

    public static int setResponderNumberDW1000B(CPort* p, uint udwResponderNumber, tRelay* r) => Send(p, r, "SetResponderNumberDW1000B", On(tDW1000Number.DW1000B, Store("ResponderNumberDW1000B", udwResponderNumber)), Acknowledge);

    public static int getDW1000Configuration(CPort* p, tChannelMode enChannelMode, tRelay* r) => Send(p, r, "GetDW1000Configuration", n => enChannelMode >= tChannelMode.undefined ? Flag.KSR_REJECTED : Flag.NoError, (n, f, fp, t, rr) =>
    {
        string k = "DW1000Configuration" + enChannelMode;
        ((delegate* unmanaged[Cdecl]<Flag, tChannelMode, byte, byte, byte, byte, byte, byte, byte, byte, byte, ushort, void*, tRelay*, void*, void>)fp)(f, enChannelMode, n.Get<byte>(k, 0), n.Get<byte>(k, 1), n.Get<byte>(k, 2), n.Get<byte>(k, 3), n.Get<byte>(k, 4), n.Get<byte>(k, 5), n.Get<byte>(k, 6), n.Get<byte>(k, 7), n.Get<byte>(k, 8), n.Get<ushort>(k, 9), t, rr, null);
    });

    public static int setDW1000Configuration(CPort* p, tChannelMode enChannelMode, byte ubChannelNumber, byte ubPulseRepetitionFrequency, byte ubTxPreambleLength, byte ubPreambleAcquisitionChunkSize, byte ubTxPreambleCode, byte ubRxPreambleCode, byte ubSFD, byte ubDataRate, byte ubPHRMode, ushort uwSFDTimeout, tRelay* r) =>
        Send(p, r, "SetDW1000Configuration", enChannelMode >= tChannelMode.undefined ? n => Flag.KSR_REJECTED : Store("DW1000Configuration" + enChannelMode, ubChannelNumber, ubPulseRepetitionFrequency, ubTxPreambleLength, ubPreambleAcquisitionChunkSize, ubTxPreambleCode, ubRxPreambleCode, ubSFD, ubDataRate, ubPHRMode, uwSFDTimeout),
            (n, f, fp, t, rr) => ((delegate* unmanaged[Cdecl]<Flag, tChannelMode, void*, tRelay*, void*, void>)fp)(f, enChannelMode, t, rr, null));

    private static int GetRangeConfiguration(CPort* p, tDW1000Number en, tRelay* r) => Send(p, r, "GetRangeConfigurationDW1000" + en.ToString()[6], On(en, Read), (n, f, fp, t, rr) =>
    {
        string k = "RangeConfiguration" + en;
        ((Range)fp)(f, n.Get<tChannelMode>(k, 0), n.Get<ushort>(k, 1), n.Get<uint>(k, 2), n.Get<uint>(k, 3), n.Get<byte>(k, 4), n.Get<byte>(k, 5), n.Get<uint>(k, 6), n.Get<uint>(k, 7), n.Get<uint>(k, 8), n.Get<ushort>(k, 9), n.Get<byte>(k, 10), n.Get<ushort>(k, 11), n.Get<byte>(k, 12), t, rr, null);
    });

    public static int getRangeConfigurationDW1000A(CPort* p, tRelay* r) => GetRangeConfiguration(p, tDW1000Number.DW1000A, r);

    public static int getRangeConfigurationDW1000B(CPort* p, tRelay* r) => GetRangeConfiguration(p, tDW1000Number.DW1000B, r);

    private static int SetRangeConfiguration(CPort* p, tDW1000Number en, tRelay* r, tChannelMode enChannelMode, params object[] rgValues) =>
        Send(p, r, "SetRangeConfigurationDW1000" + en.ToString()[6], On(en, enChannelMode >= tChannelMode.undefined ? n => Flag.KSR_REJECTED : Store("RangeConfiguration" + en, new object[] { enChannelMode }.Concat(rgValues).ToArray())), Acknowledge);

    public static int setRangeConfigurationDW1000A(CPort* p, tChannelMode enChannelMode, ushort uwDiscoveryTimeout, uint udwRangeInitToPollDelay, uint udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, uint udwPollTxToRxDelay, uint udwBlinkTxToRxDelay, uint udwResponseRxToTxDelay, ushort uwAntennaDelay, byte ubActivityCode, ushort uwActivityParameter, byte ubAnchorCount, tRelay* r) =>
        SetRangeConfiguration(p, tDW1000Number.DW1000A, r, enChannelMode, uwDiscoveryTimeout, udwRangeInitToPollDelay, udwFinalToPollDelay, ubRangeRepetitions, ubBlinkRepetitions, udwPollTxToRxDelay, udwBlinkTxToRxDelay, udwResponseRxToTxDelay, uwAntennaDelay, ubActivityCode, uwActivityParameter, ubAnchorCount);

    public static int setRangeConfigurationDW1000B(CPort* p, tChannelMode enChannelMode, ushort uwDiscoveryTimeout, uint udwRangeInitToPollDelay, uint udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, uint udwPollTxToRxDelay, uint udwBlinkTxToRxDelay, uint udwResponseRxToTxDelay, ushort uwAntennaDelay, byte ubActivityCode, ushort uwActivityParameter, byte ubAnchorCount, tRelay* r) =>
        SetRangeConfiguration(p, tDW1000Number.DW1000B, r, enChannelMode, uwDiscoveryTimeout, udwRangeInitToPollDelay, udwFinalToPollDelay, ubRangeRepetitions, ubBlinkRepetitions, udwPollTxToRxDelay, udwBlinkTxToRxDelay, udwResponseRxToTxDelay, uwAntennaDelay, ubActivityCode, uwActivityParameter, ubAnchorCount);

    public static int getLocalisationCounter(CPort* p, tRelay* r) => Send(p, r, "GetLocalisationCounter", Read, (n, f, fp, t, rr) => ((U32)fp)(f, n.Get<uint>("LocalisationCounter"), t, rr, null));

    public static int setLocalisationCounter(CPort* p, uint udwLocalisationCounter, tRelay* r) => Send(p, r, "SetLocalisationCounter", Store("LocalisationCounter", udwLocalisationCounter), Acknowledge);

    public static int getRangingCounter(CPort* p, tRelay* r) => Send(p, r, "GetRangingCounter", Read, (n, f, fp, t, rr) => ((U32)fp)(f, n.Get<uint>("RangingCounter"), t, rr, null));

    public static int setRangingCounter(CPort* p, uint udwRangingCounter, tRelay* r) => Send(p, r, "SetRangingCounter", Store("RangingCounter", udwRangingCounter), Acknowledge);

    #endregion

    #region LEDs

    public static int getColor(CPort* p, byte ubColorIndex, tRelay* r) => Send(p, r, "GetColor", Read, (n, f, fp, t, rr) =>
        ((delegate* unmanaged[Cdecl]<Flag, byte, byte, byte, byte, void*, tRelay*, void*, void>)fp)(f, ubColorIndex, n.Get<byte>("Color" + ubColorIndex, 0), n.Get<byte>("Color" + ubColorIndex, 1), n.Get<byte>("Color" + ubColorIndex, 2), t, rr, null));

    public static int setColor(CPort* p, byte ubColorIndex, byte ubColorR, byte ubColorG, byte ubColorB, tRelay* r) => Send(p, r, "SetColor", Store("Color" + ubColorIndex, ubColorR, ubColorG, ubColorB), (n, f, fp, t, rr) => ((AckByte)fp)(f, ubColorIndex, t, rr, null));

    public static int getPattern(CPort* p, byte ubPatternIndex, tRelay* r) => Send(p, r, "GetPattern", Read, (n, f, fp, t, rr) =>
    {
        string k = "Pattern" + ubPatternIndex;
        ((delegate* unmanaged[Cdecl]<Flag, byte, byte, byte, byte, byte, byte, byte, void*, tRelay*, void*, void>)fp)(f, ubPatternIndex, n.Get<byte>(k, 0), n.Get<byte>(k, 1), n.Get<byte>(k, 2), n.Get<byte>(k, 3), n.Get<byte>(k, 4), n.Get<byte>(k, 5), t, rr, null);
    });

    public static int setPattern(CPort* p, byte ubPatternIndex, byte ubRiseDuration, byte ubOnHoldDuration, byte ubFallDuration, byte ubOffDuration, byte ubLuminosity, byte ubIterations, tRelay* r) =>
        Send(p, r, "SetPattern", Store("Pattern" + ubPatternIndex, ubRiseDuration, ubOnHoldDuration, ubFallDuration, ubOffDuration, ubLuminosity, ubIterations), (n, f, fp, t, rr) => ((AckByte)fp)(f, ubPatternIndex, t, rr, null));

    public static int getLEDOutputFunction(CPort* p, tRelay* r) => Send(p, r, "GetLEDOutputFunction", Read, (n, f, fp, t, rr) =>
        ((delegate* unmanaged[Cdecl]<Flag, tLEDOutputFunction, byte, byte, void*, tRelay*, void*, void>)fp)(f, n.Get<tLEDOutputFunction>("LEDOutputFunction", 0), n.Get<byte>("LEDOutputFunction", 1), n.Get<byte>("LEDOutputFunction", 2), t, rr, null));

    public static int setLEDOutputFunction(CPort* p, tLEDOutputFunction enLEDOutputFunction, byte ubColorIndex, byte ubPatternIndex, tRelay* r) => Send(p, r, "SetLEDOutputFunction", Store("LEDOutputFunction", enLEDOutputFunction, ubColorIndex, ubPatternIndex), Acknowledge);

    #endregion

    #region backbone

    public static int getBackboneConfiguration(CPort* p, tRelay* r) => Send(p, r, "GetBackboneConfiguration", Read, (n, f, fp, t, rr) =>
        ((delegate* unmanaged[Cdecl]<Flag, byte, ushort, ushort, void*, tRelay*, void*, void>)fp)(f, n.Get<byte>("BackboneConfiguration", 0), n.Get<ushort>("BackboneConfiguration", 1), n.Get<ushort>("BackboneConfiguration", 2), t, rr, null));

    public static int setBackboneConfiguration(CPort* p, byte bEnabled, ushort uwChannelNumber, ushort uwTimeoutToPoll, tRelay* r) => Send(p, r, "SetBackboneConfiguration", Store("BackboneConfiguration", bEnabled, uwChannelNumber, uwTimeoutToPoll), Acknowledge);

    public static int getBackboneNodeTable(CPort* p, tRelay* r) => Send(p, r, "GetBackboneNodeTable", Read, (n, f, fp, t, rr) =>
    {
        byte[] rgub = n.Get<byte[]>("BackboneNodeTable") ?? Array.Empty<byte>();
        fixed (byte* pub = rgub) ((delegate* unmanaged[Cdecl]<Flag, tMAC64*, byte, void*, tRelay*, void*, void>)fp)(f, (tMAC64*)pub, (byte)(rgub.Length / 8), t, rr, null);
    });

    public static int setBackboneNodeTable(CPort* p, tMAC64* rgstMAC64, byte ubCount, tRelay* r)
    {
        byte[] rgub = Copy((byte*)rgstMAC64, ubCount * 8);
        return Send(p, r, "SetBackboneNodeTable", n => rgub == null && ubCount != 0 ? Flag.KSR_REJECTED : Store("BackboneNodeTable", (object)(rgub ?? Array.Empty<byte>()))(n), Acknowledge);
    }

    // The nodes of the node table; a node that exists (in nodes.xml) is active (1), others are not (0).
    public static int getBackboneNodeStates(CPort* p, tRelay* r) => Send(p, r, "GetBackboneNodeStates", n => n.Get<byte[]>("BackboneNodeTable")?.Length > 0 ? Flag.NoError : Flag.RES_OK_WITHOUT_DATA, (n, f, fp, t, rr) =>
    {
        byte[] rgub = n.Get<byte[]>("BackboneNodeTable") ?? Array.Empty<byte>();
        stBackboneNodes* rgst = stackalloc stBackboneNodes[rgub.Length / 8];
        for (int i = 0; i < rgub.Length / 8; i++)
        {
            byte[] mac = rgub.Skip(i * 8).Take(8).ToArray();
            mac.CopyTo(new Span<byte>(rgst[i].stMAC64.rgubMAC64, 8));
            rgst[i].enBackboneNodeState = Node.Nodes.Exists(x => x.HasMAC(mac)) ? 1 : 0;
            rgst[i].pNext = i + 1 < rgub.Length / 8 ? &rgst[i + 1] : null;
        }
        ((delegate* unmanaged[Cdecl]<Flag, stBackboneNodes*, void*, tRelay*, void*, void>)fp)(f, rgub.Length != 0 ? rgst : null, t, rr, null);
    });

    public static int getBackboneTxPower(CPort* p, tRelay* r) => Send(p, r, "GetBackboneTxPower", Read, (n, f, fp, t, rr) => ((U8)fp)(f, n.Get<byte>("BackboneTxPower"), t, rr, null));

    public static int setBackboneTxPower(CPort* p, byte ubTxPower, tRelay* r) => Send(p, r, "SetBackboneTxPower", Store("BackboneTxPower", ubTxPower), Acknowledge);

    public static int at86GetRole(CPort* p, tRelay* r) => Send(p, r, "AT86GetRole", Read, (n, f, fp, t, rr) => ((delegate* unmanaged[Cdecl]<Flag, tBackboneRole, void*, tRelay*, void*, void>)fp)(f, n.Get<tBackboneRole>("AT86Role"), t, rr, null));

    public static int at86SetRole(CPort* p, tBackboneRole enBackboneRole, tRelay* r) => Send(p, r, "AT86SetRole", Store("AT86Role", enBackboneRole), Acknowledge);

    public static int at86GetBeacon(CPort* p, tRelay* r) => Send(p, r, "AT86GetBeacon", Read, (n, f, fp, t, rr) => Answer(fp, f, n.MAC("MACAT86"), t, rr));

    /// <summary>
    /// This stub only stores the duration; the AT86 sends no frame.
    /// </summary>
    public static int at86StartContinuousFrame(CPort* p, ushort uwDuration, tRelay* r) => Send(p, r, "AT86StartContinuousFrame", Store("AT86ContinuousFrame", uwDuration), Acknowledge);

    #endregion

    #region sensors and power

    /// <summary>
    /// This stub reads a fixed value from the Voltage attribute in nodes.xml, or 0 when the
    /// attribute is missing. It is not a measurement, so it never changes between requests.
    /// </summary>
    public static int getVoltage(CPort* p, tRelay* r) => Send(p, r, "GetVoltage", Read, (n, f, fp, t, rr) => ((U16)fp)(f, (ushort)n.Number("Voltage"), t, rr, null));

    public static int getVoltageLevel(CPort* p, tVoltageLevel enVoltageLevel, tRelay* r) => Send(p, r, "GetVoltageLevel", n => enVoltageLevel > tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL ? Flag.KSR_REJECTED : Flag.NoError, (n, f, fp, t, rr) =>
        ((delegate* unmanaged[Cdecl]<Flag, tVoltageLevel, ushort, void*, tRelay*, void*, void>)fp)(f, enVoltageLevel, n.Get<ushort>("VoltageLevel" + enVoltageLevel), t, rr, null));

    public static int setVoltageLevel(CPort* p, tVoltageLevel enVoltageLevel, ushort uwVoltageLevelValue, tRelay* r) =>
        Send(p, r, "SetVoltageLevel", enVoltageLevel > tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL ? n => Flag.KSR_REJECTED : Store("VoltageLevel" + enVoltageLevel, uwVoltageLevelValue), (n, f, fp, t, rr) => ((delegate* unmanaged[Cdecl]<Flag, tVoltageLevel, void*, tRelay*, void*, void>)fp)(f, enVoltageLevel, t, rr, null));

    /// <summary>
    /// This stub reads a fixed value from TemperatureDW1000A or TemperatureDW1000B in nodes.xml, or
    /// 0 when the attribute is missing. It measures nothing.
    /// </summary>
    public static int getTemperature(CPort* p, tTemperatureSensor enTemperatureSensor, tRelay* r) =>
        Send(p, r, "GetTemperature", enTemperatureSensor > tTemperatureSensor.TEMPERATURE_DW1000_B ? n => Flag.KSR_REJECTED : On((tDW1000Number)enTemperatureSensor, Read), (n, f, fp, t, rr) =>
            ((delegate* unmanaged[Cdecl]<Flag, tTemperatureSensor, short, void*, tRelay*, void*, void>)fp)(f, enTemperatureSensor, (short)n.Number("TemperatureDW1000" + (char)('A' + (int)enTemperatureSensor)), t, rr, null));

    public static int getAccelerationMaxHold(CPort* p, tRelay* r) => Send(p, r, "GetAccelerationMaxHold", Read, (n, f, fp, t, rr) => ((XYZ)fp)(f, n.Get<short>("AccelerationMaxHold", 0), n.Get<short>("AccelerationMaxHold", 1), n.Get<short>("AccelerationMaxHold", 2), t, rr, null));

    public static int resetAccelerationMaxHold(CPort* p, tRelay* r) => Send(p, r, "ResetAccelerationMaxHold", Store("AccelerationMaxHold", (short)0, (short)0, (short)0), Acknowledge);

    /// <summary>
    /// This stub runs no self-test: the answer repeats the stored maximum-hold acceleration, the
    /// same three values that getAccelerationMaxHold gives.
    /// </summary>
    public static int accStartAutoTest(CPort* p, tRelay* r) => Send(p, r, "ACCStartAutoTest", Read, (n, f, fp, t, rr) => ((XYZ)fp)(f, n.Get<short>("AccelerationMaxHold", 0), n.Get<short>("AccelerationMaxHold", 1), n.Get<short>("AccelerationMaxHold", 2), t, rr, null));

    public static int accGetSensitivityLevel(CPort* p, tRelay* r) => Send(p, r, "ACCGetSensitivityLevel", Read, (n, f, fp, t, rr) => ((U8)fp)(f, n.Get<byte>("ACCSensitivityLevel"), t, rr, null));

    public static int accSetSensitivityLevel(CPort* p, byte ubSensitivityLevel, tRelay* r) => Send(p, r, "ACCSetSensitivityLevel", Store("ACCSensitivityLevel", ubSensitivityLevel), Acknowledge);

    #endregion

    #region firmware update

    // The header starts with its own length (4 bytes, little-endian), then the image length
    // (4 bytes) and the version (major and minor as bytes, sub as ushort). The node answers with
    // the largest block it takes, the file offset of the image (after the header) and its length.
    public static int firmwareUpdatePrepare(CPort* p, byte* pubData, uint udwDataLength, tRelay* r)
    {
        byte[] rgubHeader = Copy(pubData, (int)udwDataLength);
        return Send(p, r, "FirmwareUpdatePrepare", n =>
            rgubHeader == null || rgubHeader.Length < 12 || BitConverter.ToUInt32(rgubHeader, 0) != rgubHeader.Length ? Flag.KSR_REJECTED
            : Store("FirmwareUpdate", rgubHeader, (uint)rgubHeader.Length, BitConverter.ToUInt32(rgubHeader, 4), 0u)(n),
            (n, f, fp, t, rr) => ((delegate* unmanaged[Cdecl]<Flag, uint, uint, uint, void*, tRelay*, void*, void>)fp)(f, (uint)n.Number("MaxDataSize"), n.Get<uint>("FirmwareUpdate", 1), n.Get<uint>("FirmwareUpdate", 2), t, rr, null));
    }

    // Takes the next block; the node keeps count of the bytes received.
    public static int firmwareUpdateTransmitData(CPort* p, byte* pubData, uint udwDataLength, tRelay* r) => Send(p, r, "FirmwareUpdateTransmitData", n =>
    {
        uint udwReceived = n.Get<uint>("FirmwareUpdate", 3) + udwDataLength;
        if (n.Get<byte[]>("FirmwareUpdate") == null || pubData == null || udwDataLength > n.Number("MaxDataSize") || udwReceived > n.Get<uint>("FirmwareUpdate", 2)) return Flag.KSR_REJECTED;
        n.Set("FirmwareUpdate", n.Get<byte[]>("FirmwareUpdate"), n.Get<uint>("FirmwareUpdate", 1), n.Get<uint>("FirmwareUpdate", 2), udwReceived);
        return Flag.NoError;
    }, Acknowledge);

    // Flashes a complete image: the node then runs the header's version.
    public static int firmwareUpdateFlash(CPort* p, tRelay* r) => Send(p, r, "FirmwareUpdateFlash", n =>
    {
        byte[] h = n.Get<byte[]>("FirmwareUpdate");
        if (h == null || n.Get<uint>("FirmwareUpdate", 3) != n.Get<uint>("FirmwareUpdate", 2)) return Flag.KSR_REJECTED;
        n.Set("Info", ((uint)h[8] << 24) | ((uint)h[9] << 16) | BitConverter.ToUInt16(h, 10), n.Get<uint>("Info", 1));
        n.Set("FirmwareUpdate");
        return Flag.NoError;
    }, Acknowledge);

    #endregion

    #region transponder

    // Opens the data channel of a DW1000 to the transponder with this MAC (all zero closes it). The
    // transponder that answers is reported through the ASync reply, with the relay that reaches it.
    public static int openTransponderDataChannel(CPort* p, tDW1000Number enDW1000Number, tMAC64* pstMAC64, tRelay* r)
    {
        byte[] mac = Copy((byte*)pstMAC64, 8);
        int iResult = Send(p, r, "OpenTransponderDataChannelSync", On(enDW1000Number, n => mac == null ? Flag.KSR_REJECTED : Flag.NoError), (n, f, fp, t, rr) => ((AckDW)fp)(f, enDW1000Number, t, rr, null));
        if (iResult == 0 && mac != null && mac.Any(b => b != 0))
            Send(p, r, "OpenTransponderDataChannelASync", On(enDW1000Number, n => Node.Nodes.Exists(x => x.HasMAC(mac)) ? Flag.NoError : Flag.ResponseTimeout), (n, f, fp, t, rr) =>
            {
                if (f != Flag.NoError) return;
                tRelay stTransponder = new tRelay();
                n.MAC("MACDW1000" + (char)('A' + (int)enDW1000Number)).CopyTo(new Span<byte>(stTransponder.stRelayAddress.rgubMAC64, 8));
                mac.CopyTo(new Span<byte>(stTransponder.stDestinationAddress.rgubMAC64, 8));
                ((delegate* unmanaged[Cdecl]<Flag, tRelay*, void*, tRelay*, void*, void>)fp)(f, &stTransponder, t, rr, null);
            });
        return iResult;
    }

    public static int getTransponderConfiguration(CPort* p, tRelay* r) => Send(p, r, "GetTransponderConfiguration", Read, (n, f, fp, t, rr) =>
    {
        const string k = "TransponderConfiguration";
        ((delegate* unmanaged[Cdecl]<Flag, byte, byte, byte, byte, ushort, uint, byte, void*, tRelay*, void*, void>)fp)(f, n.Get<byte>(k, 0), n.Get<byte>(k, 1), n.Get<byte>(k, 2), n.Get<byte>(k, 3), n.Get<ushort>(k, 4), n.Get<uint>(k, 5), n.Get<byte>(k, 6), t, rr, null);
    });

    public static int setTransponderConfiguration(CPort* p, byte ubZoneNumber, byte ubRangingTrigger, byte ubSensitivity, byte ubAccelerationMinimumMovementEvents, ushort uwAccelerationMinimumNoMovementDuration, uint udwTimerValue, byte bHeartbeatEnabled, tRelay* r) =>
        Send(p, r, "SetTransponderConfiguration", Store("TransponderConfiguration", ubZoneNumber, ubRangingTrigger, ubSensitivity, ubAccelerationMinimumMovementEvents, uwAccelerationMinimumNoMovementDuration, udwTimerValue, bHeartbeatEnabled), Acknowledge);

    // Memory the node never wrote reads as zero.
    public static int rfidReadMemory(CPort* p, byte ubMemoryBank, ushort uwMemoryAddress, ushort uwMemoryLength, tRelay* r) => Send(p, r, "RFIDReadMemory", Read, (n, f, fp, t, rr) =>
    {
        // This stub ignores the memory bank and address, and nothing in it writes that memory, so
        // a successful read is always uwMemoryLength zero words.
        ushort[] rguw = new ushort[f == Flag.NoError ? uwMemoryLength : 0];
        fixed (ushort* puw = rguw) ((delegate* unmanaged[Cdecl]<Flag, ushort*, uint, void*, tRelay*, void*, void>)fp)(f, puw, (uint)rguw.Length, t, rr, null);
    });

    /// <summary>
    /// This stub ignores the block address: a successful read is uwBlockLength zero bytes.
    /// </summary>
    public static int nfcReadMemory(CPort* p, ushort uwBlockAddress, ushort uwBlockLength, tRelay* r) => Send(p, r, "NFCReadMemory", Read, (n, f, fp, t, rr) => Answer(fp, f, new byte[f == Flag.NoError ? uwBlockLength : 0], t, rr));

    #endregion

    #region calibration and test

    public static int dw1000SetCalibrationFrequency(CPort* p, tDW1000Number en, byte ubFrequency, tRelay* r) => Send(p, r, "DW1000SetCalibrationFrequency", On(en, Store("CalibrationFrequency" + en, ubFrequency)), (n, f, fp, t, rr) => ((AckDW)fp)(f, en, t, rr, null));

    public static int dw1000GetCalibrationFrequency(CPort* p, tDW1000Number en, tRelay* r) => Send(p, r, "DW1000GetCalibrationFrequency", On(en, Read), (n, f, fp, t, rr) =>
        ((delegate* unmanaged[Cdecl]<Flag, tDW1000Number, byte, void*, tRelay*, void*, void>)fp)(f, en, n.Get<byte>("CalibrationFrequency" + en), t, rr, null));

    public static int dw1000SetCalibrationTxPower(CPort* p, tDW1000Number en, tChannelMode enChannelMode, uint udwTxPower, tRelay* r) =>
        Send(p, r, "DW1000SetCalibrationTxPower", On(en, enChannelMode >= tChannelMode.undefined ? n => Flag.KSR_REJECTED : Store("CalibrationTxPower" + en + enChannelMode, udwTxPower)), (n, f, fp, t, rr) =>
            ((delegate* unmanaged[Cdecl]<Flag, tDW1000Number, tChannelMode, void*, tRelay*, void*, void>)fp)(f, en, enChannelMode, t, rr, null));

    public static int dw1000GetCalibrationTxPower(CPort* p, tDW1000Number en, tChannelMode enChannelMode, tRelay* r) =>
        Send(p, r, "DW1000GetCalibrationTxPower", On(en, enChannelMode >= tChannelMode.undefined ? n => Flag.KSR_REJECTED : Read), (n, f, fp, t, rr) =>
            ((delegate* unmanaged[Cdecl]<Flag, tDW1000Number, tChannelMode, uint, void*, tRelay*, void*, void>)fp)(f, en, enChannelMode, n.Get<uint>("CalibrationTxPower" + en + enChannelMode), t, rr, null));

    /// <summary>
    /// This stub ignores the register address and offset: a successful read gives uwLength zero
    /// bytes, not the DW1000's register contents.
    /// </summary>
    public static int dw1000ReadRegister(CPort* p, tDW1000Number en, byte ubAddress, ushort uwOffset, ushort uwLength, tRelay* r) => Send(p, r, "DW1000ReadRegister", On(en, Read), (n, f, fp, t, rr) =>
    {
        byte[] rgub = new byte[f == Flag.NoError ? uwLength : 0];
        fixed (byte* pub = rgub) ((DWData)fp)(f, en, pub, (uint)rgub.Length, t, rr, null);
    });

    /// <summary>
    /// This stub transmits nothing and ignores the channel mode and timeout; it only acknowledges
    /// the request, where the library passes them on to the node's DW1000.
    /// </summary>
    public static int dw1000StartContinuousWave(CPort* p, tDW1000Number en, tChannelMode enChannelMode, ushort uwTimeoutMilliseconds, tRelay* r) => Send(p, r, "DW1000StartContinuousWave", On(en, Read), (n, f, fp, t, rr) => ((AckDW)fp)(f, en, t, rr, null));

    /// <summary>
    /// As with the continuous wave, this stub sends no frame and ignores the channel mode and
    /// timeout; _rgubAir keeps its old value.
    /// </summary>
    public static int dw1000StartContinuousFrame(CPort* p, tDW1000Number en, tChannelMode enChannelMode, ushort uwTimeoutMilliseconds, tRelay* r) => Send(p, r, "DW1000StartContinuousFrame", On(en, Read), (n, f, fp, t, rr) => ((AckDW)fp)(f, en, t, rr, null));

    // Receives the frame a DW1000 sent last.
    public static int dw1000StartRx(CPort* p, tDW1000Number en, tChannelMode enChannelMode, ushort uwTimeoutMilliseconds, tRelay* r) => Send(p, r, "DW1000StartRx", On(en, Read), (n, f, fp, t, rr) =>
    {
        // This stub ignores the channel mode and timeout and answers at once. The answer is the
        // last frame any node's DW1000 sent, because _rgubAir is shared by all nodes, or empty
        // when none was sent.
        byte[] rgub = f == Flag.NoError ? _rgubAir : Array.Empty<byte>();
        fixed (byte* pub = rgub) ((DWData)fp)(f, en, pub, (uint)rgub.Length, t, rr, null);
    });

    public static int dw1000StartTx(CPort* p, tDW1000Number en, tChannelMode enChannelMode, byte* pubData, ushort uwDataLength, tRelay* r)
    {
        byte[] rgub = Copy(pubData, uwDataLength) ?? Array.Empty<byte>();
        return Send(p, r, "DW1000StartTx", On(en, n => { _rgubAir = rgub; return Flag.NoError; }), (n, f, fp, t, rr) => ((AckDW)fp)(f, en, t, rr, null));
    }

    // A blink is the frame of the DW1000's own MAC; it is answered as DW1000StartTx.
    public static int dw1000StartTxBlink(CPort* p, tDW1000Number en, tChannelMode enChannelMode, tRelay* r) =>
        Send(p, r, "DW1000StartTx", On(en, n => { _rgubAir = n.MAC("MACDW1000" + (char)('A' + (int)en)); return Flag.NoError; }), (n, f, fp, t, rr) => ((AckDW)fp)(f, en, t, rr, null));

    public static int dw1000EnableDiagnostics(CPort* p, tDW1000Number en, byte ubEnable, tRelay* r) => Send(p, r, "DW1000EnableDiagnostics", On(en, Store("Diagnostics" + en, ubEnable)), (n, f, fp, t, rr) => ((AckDW)fp)(f, en, t, rr, null));

    public static int dw1000GetDiagnostics(CPort* p, tDW1000Number en, tRelay* r) => Send(p, r, "DW1000GetDiagnostics", On(en, n => n.Get<byte>("Diagnostics" + en) != 0 ? Flag.NoError : Flag.KSR_REJECTED), (n, f, fp, t, rr) =>
        ((delegate* unmanaged[Cdecl]<Flag, tDW1000Number, ushort, ushort, ushort, ushort, ushort, ushort, ushort, ushort, void*, tRelay*, void*, void>)fp)(f, en, D(n, en, 0), D(n, en, 1), D(n, en, 2), D(n, en, 3), D(n, en, 4), D(n, en, 5), D(n, en, 6), D(n, en, 7), t, rr, null));

    private static ushort D(Node n, tDW1000Number en, int i) => n.Get<ushort>("DiagnosticValues" + en, i);

    public static int uwbGetPhaseCorrection(CPort* p, tRelay* r) => Send(p, r, "UWBGetPhaseCorrection", Read, (n, f, fp, t, rr) => ((delegate* unmanaged[Cdecl]<Flag, sbyte, void*, tRelay*, void*, void>)fp)(f, n.Get<sbyte>("PhaseCorrection"), t, rr, null));

    public static int uwbSetPhaseCorrection(CPort* p, sbyte sbPhaseCorrection, tRelay* r) => Send(p, r, "UWBSetPhaseCorrection", Store("PhaseCorrection", sbPhaseCorrection), Acknowledge);

    #endregion
}
