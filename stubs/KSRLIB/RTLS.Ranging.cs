// Stand-in for the native library that RTLSLib wraps: the ranging round that a ranging event
// starts. Nothing is measured: each reading is computed from the geometry in nodes.xml (the nodes'
// X and Y in cm, each anchor node's OrientationAngle in degrees and the spacing and antenna type of
// its two DW1000s) and from the nodes' state, and the node reports it through the "RangingData"
// callback that RTLSLib registered, on the port's thread (see Send in RTLS.cs).
using System;
using System.Linq;

public static unsafe partial class RTLS
{
    // The program's MessageFormat values: a round reports one reading of each per tag and anchor.
    private enum MessageFormat { TOF, TDOA, AOA }

    // Speed of light in cm/ps: a distance in cm is a time in ps x this.
    private const double CMPerPS = 0.0299792458;

    // The carrier's wavelength in cm (channel 5, 6489.6 MHz) and the transmit power in dBm
    // (-41.3 dBm/MHz over 500 MHz): the receive power follows from them by free-space loss.
    private const double WaveLength = CMPerPS * 1e12 / 6489.6e6;
    private const double TxPower = -14.3;

    private static bool HasPosition(Node n) => n.Text("X").Length != 0 && n.Text("Y").Length != 0;

    private static double Distance(Node n, Node m) => Math.Sqrt(Math.Pow(n.Number("X") - m.Number("X"), 2) + Math.Pow(n.Number("Y") - m.Number("Y"), 2));

    private static string MACKey(tDW1000Number en) => "MACDW1000" + (char)('A' + (int)en);

    // One round, started on the DW1000 en of node (the master): every tag (a node without IP
    // address) with a position is ranged by every anchor radio with a position (a DW1000 in the
    // ranging role Anchor of a node with IP address). TDOA is reported when the master has a
    // position, AOA by the anchor radios of nodes with both DW1000s. Each tag counts its rounds in
    // its ranging counter, which is the ranging ID.
    private static void RangingRound(Node node, tDW1000Number en, IntPtr pCallback, void* pRTLS)
    {
        var rgAnchor = Node.Nodes.Where(n => n.Text("IPAddress").Length != 0 && HasPosition(n))
            .SelectMany(n => new[] { tDW1000Number.DW1000A, tDW1000Number.DW1000B }.Where(x => n.Has(MACKey(x)) && n.Get<tRangingRole>("RangingRole" + x) == tRangingRole.Anchor).Select(x => (n, x)))
            .ToList();
        foreach (Node tag in Node.Nodes.Where(n => n.Text("IPAddress").Length == 0 && HasPosition(n)))
        {
            tag.Set("RangingCounter", tag.Get<uint>("RangingCounter") + 1);
            foreach ((Node anchor, tDW1000Number x) in rgAnchor)
                foreach (MessageFormat enMessageFormat in Enum.GetValues<MessageFormat>())
                {
                    if (enMessageFormat == MessageFormat.TDOA && !HasPosition(node) || enMessageFormat == MessageFormat.AOA && !(anchor.Has("MACDW1000A") && anchor.Has("MACDW1000B"))) continue;
                    tRangingData stRangingData = Reading(node, en, tag, anchor, x, enMessageFormat);
                    ((delegate* unmanaged[Cdecl]<tRangingData*, void*, void*, void>)pCallback)(&stRangingData, pRTLS, null);
                }
        }
    }

    // The reading of anchor radio x of the tag, in the units the program reads.
    private static tRangingData Reading(Node master, tDW1000Number en, Node tag, Node anchor, tDW1000Number x, MessageFormat enMessageFormat)
    {
        double d = Distance(tag, anchor);
        tRangingData st = new tRangingData
        {
            udwMessageFormat = (uint)enMessageFormat,
            udwRangingID = tag.Get<uint>("RangingCounter"),
            // Seconds since 1970 on the master's clock (as GetTime).
            udwDateTime = (uint)(Now + master.Get<long>("TimeOffset")),
            uwBatteryVoltage = (ushort)tag.Number("Voltage"),
            udwFirmwareVersion = tag.Get<uint>("Info", 0),
            // Tenths of dBm.
            swReceiveSignalPower = (short)Math.Round(10 * (TxPower - 20 * Math.Log10(4 * Math.PI * Math.Max(d, WaveLength) / WaveLength)))
        };
        anchor.MAC(MACKey(x)).CopyTo(new Span<byte>(st.rgubAnchorID, 8));
        tag.MAC("MACDW1000A").CopyTo(new Span<byte>(st.rgubTagID, 8));
        switch (enMessageFormat)
        {
            case MessageFormat.TOF:
                st.udwTimeOfFlight = (uint)Math.Round(d / CMPerPS);
                break;
            case MessageFormat.TDOA:
                // The tag answers the master's sync frame; the time of arrival is the anchor's delay
                // in ps from receiving the sync frame to receiving the tag's frame (as TDOALib.c).
                master.MAC(MACKey(en)).CopyTo(new Span<byte>(st.rgubSynchronisedAnchorID, 8));
                st.ulwTimeOfArrival = (ulong)Math.Round((Distance(master, tag) + d - Distance(master, anchor)) / CMPerPS);
                break;
            case MessageFormat.AOA:
                // Angle from the boresight to the tag, clockwise (the program's bearing is
                // orientation - AoA, counter-clockwise from x). The phase of A leads that of B by
                // spacing x sin(angle) in 1/256 of a turn, the spacing in thousandths of a wavelength
                // (as AOALib.c); each phase is taken against the carrier's at the anchor's centre.
                // The direct path QI ratios, which AOALib.c does not read, are not simulated (0).
                double dAngle = anchor.Number("OrientationAngle") * Math.PI / 180 - Math.Atan2(tag.Number("Y") - anchor.Number("Y"), tag.Number("X") - anchor.Number("X"));
                int iPhaseDifference = (int)Math.Round(256 * anchor.Number("DW1000ADW1000BDistance") / 1000.0 * Math.Sin(dAngle));
                st.sbDW1000ASHRPhase = unchecked((sbyte)(iPhaseDifference / 2));
                st.sbDW1000BSHRPhase = unchecked((sbyte)(iPhaseDifference / 2 - iPhaseDifference));
                st.uwDW1000ADW1000BDistance = (ushort)anchor.Number("DW1000ADW1000BDistance");
                st.ubAntennaType = (byte)anchor.Number("AntennaType");
                break;
        }
        return st;
    }
}
