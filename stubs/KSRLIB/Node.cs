// Stand-in for the nodes that the native library talks to. Which nodes exist, with which
// addresses, MACs and firmware versions, comes from nodes.xml beside this assembly. Each node
// keeps its own state: what a Set request stores, the Get request after it returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

internal sealed class Node
{
    internal static readonly List<Node> Nodes = Load(Path.Combine(AppContext.BaseDirectory, "nodes.xml"));
    // Answers a request whose target has no node (its values are all zero).
    internal static readonly Node None = new Node(new Dictionary<string, string>());

    private readonly Dictionary<string, string> _data;
    private readonly Dictionary<string, object[]> _state = new Dictionary<string, object[]>();

    private Node(Dictionary<string, string> data)
    {
        _data = data;
        Reset();
    }

    private static List<Node> Load(string sPath) =>
        File.Exists(sPath)
            ? XDocument.Load(sPath).Root.Elements("Node").Select(e => new Node(e.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value))).ToList()
            : new List<Node>();

    // Back to the values of the data file (factory default).
    internal void Reset()
    {
        lock (_state)
        {
            _state.Clear();
            Set("NetworkInformation", Ip("IPAddress"), Ip("SubnetMask"), Ip("Gateway"), Text("Hostname"), (byte)Number("DHCP"), (uint)Number("KeepAliveTime"));
            foreach (string sMAC in new[] { "MACEthernet", "MACAT86", "MACDW1000A", "MACDW1000B" })
                if (_data.TryGetValue(sMAC, out string s)) Set(sMAC, s.Split(':').Select(x => Convert.ToByte(x, 16)).ToArray());
            Set("Info", (uint)Number("FirmwareVersion"), (uint)Number("FirmwareBuild"));
            Set("SerialNumber", Text("SerialNumber"));
            Set("TypeNumber", Text("TypeNumber"));
            Set("HardwareID", (uint)Number("HardwareID"));
            // What the node's sensors measured: acceleration x, y, z and the receivers' diagnostics.
            Set("AccelerationMaxHold", Numbers("AccelerationMaxHold", 3).Select(v => (object)(short)v).ToArray());
            foreach (string sDiagnostics in new[] { "DiagnosticValuesDW1000A", "DiagnosticValuesDW1000B" })
                Set(sDiagnostics, Numbers(sDiagnostics, 8).Select(v => (object)(ushort)v).ToArray());
        }
    }

    internal string Text(string sKey) => _data.TryGetValue(sKey, out string s) ? s : string.Empty;

    internal long Number(string sKey)
    {
        string s = Text(sKey);
        if (s.StartsWith("0x")) return Convert.ToInt64(s.Substring(2), 16);
        return s.Length == 0 ? 0 : long.Parse(s);
    }

    // A comma-separated list of iCount numbers; zeros where the data file has none.
    private long[] Numbers(string sKey, int iCount) =>
        Text(sKey).Length == 0 ? new long[iCount] : Text(sKey).Split(',').Select(long.Parse).ToArray();

    private byte[] Ip(string sKey) => _data.ContainsKey(sKey) ? IPAddress.Parse(_data[sKey]).GetAddressBytes() : new byte[4];

    internal bool Has(string sKey)
    {
        lock (_state) return _state.ContainsKey(sKey);
    }

    internal void Set(string sKey, params object[] rgValues)
    {
        lock (_state) _state[sKey] = rgValues;
    }

    // The stored value, or the type's zero when nothing was stored under the key.
    internal T Get<T>(string sKey, int iIndex = 0)
    {
        lock (_state) return _state.TryGetValue(sKey, out object[] rg) && rg.Length > iIndex ? (T)rg[iIndex] : default;
    }

    internal byte[] MAC(string sKey) => Get<byte[]>(sKey) ?? new byte[sKey == "MACEthernet" ? 6 : 8];

    internal bool HasMAC(byte[] mac) =>
        new[] { "MACAT86", "MACDW1000A", "MACDW1000B" }.Any(s => Has(s) && mac.AsSpan().SequenceEqual(MAC(s)));

    internal string IPAddressText => new IPAddress(Get<byte[]>("NetworkInformation")).ToString();
}
