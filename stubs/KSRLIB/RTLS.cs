// Stand-in for the native library that RTLSLib wraps: memory, the port, node search and blink.
// Nothing is sent over a network. A port opens to a simulated node of nodes.xml (see Node.cs);
// each request is answered on the port's own thread, as a device would answer, through the
// callback that RTLSLib registered for the reply (a native function pointer).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

public static unsafe partial class RTLS
{
    private sealed class Port
    {
        internal Node Node;
        internal Thread Thread;
        internal readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        internal readonly Dictionary<string, IntPtr> Callbacks = new Dictionary<string, IntPtr>();
    }

    // Answers one request: calls the reply callback with the flag and the node's values.
    private delegate void Reply(Node node, tKSRResultFlag enFlag, IntPtr pCallback, void* pRTLS, tRelay* pstRelay);

    // Windows socket error for a refused connection, as the extended error of a failed open.
    private const int WSAECONNREFUSED = 10061;

    // Windows error for a serial port that isn't there, as the extended error of a failed open.
    private const int ERROR_FILE_NOT_FOUND = 2;

    public static void* malloc(nuint size) => NativeMemory.Alloc(size);

    public static void free(void* p) => NativeMemory.Free(p);

    // Releases the memory of a port, search or blink object (after its delete... call).
    public static void delete(void* p)
    {
        if (p != null) GCHandle.FromIntPtr((IntPtr)p).Free();
    }

    private static T Target<T>(void* p) => (T)GCHandle.FromIntPtr((IntPtr)p).Target;

    #region port

    public static CPort* newCPort() => (CPort*)GCHandle.ToIntPtr(GCHandle.Alloc(new Port()));

    // Registers the callback of one reply or event, by its name (e.g. "GetTime", "PortClosed").
    public static void setCallback(CPort* pPort, sbyte* pcName, void* pCallback) => Target<Port>(pPort).Callbacks[new string(pcName)] = (IntPtr)pCallback;

    // Opens the port to the node with this IP address; 0 on success, else the extended error is set.
    public static int openEthernet(CPort* pPort, sbyte* pcIPAddress, int* piError)
    {
        string sIPAddress = new string(pcIPAddress);
        return Open(pPort, Node.Nodes.Find(n => n.Text("IPAddress").Length != 0 && n.IPAddressText == sIPAddress), sIPAddress, WSAECONNREFUSED, piError);
    }

    // Opens the serial port COM<ubCOMPort> to the node that nodes.xml lists on it (COMPort); as openEthernet.
    public static int openSerial(CPort* pPort, byte ubCOMPort, int* piError) =>
        Open(pPort, Node.Nodes.Find(n => n.Text("COMPort") == ubCOMPort.ToString()), "COM " + ubCOMPort, ERROR_FILE_NOT_FOUND, piError);

    // The port's thread answers the node's requests; without a node, the extended error iError is set.
    private static int Open(CPort* pPort, Node node, string sName, int iError, int* piError)
    {
        Port port = Target<Port>(pPort);
        port.Node = node;
        if (port.Node == null)
        {
            *piError = iError;
            return 1;
        }
        port.Thread = new Thread(() => { foreach (Action action in port.Queue.GetConsumingEnumerable()) action(); }) { IsBackground = true, Name = "CPort " + sName };
        port.Thread.Start();
        return 0;
    }

    // Closes the port for its owner (RTLSLib's DisconnectNode): requests already sent are
    // answered, and no event is raised, as the owner knows of the close.
    public static void deleteCPort(CPort* pPort)
    {
        Port port = Target<Port>(pPort);
        if (port.Thread == null) return;
        lock (port.Queue)
        {
            if (!port.Queue.IsAddingCompleted) port.Queue.CompleteAdding();
        }
        if (Thread.CurrentThread != port.Thread) port.Thread.Join();
    }

    // The node closes the connection (it reboots): after the requests already sent, the port
    // raises the port-closed event and takes no more requests.
    private static void CloseFromNode(CPort* pPort)
    {
        Port port = Target<Port>(pPort);
        IntPtr pRTLS = (IntPtr)pPort;
        lock (port.Queue)
        {
            if (port.Queue.IsAddingCompleted) return;
            port.Queue.Add(() =>
            {
                if (port.Callbacks.TryGetValue("PortClosed", out IntPtr pCallback))
                    ((delegate* unmanaged[Cdecl]<void*, void*, void>)pCallback)((void*)pRTLS, null);
            });
            port.Queue.CompleteAdding();
        }
    }

    // Queues one request. The node the relay names (or the port's node) runs `work`, which stores
    // or checks and gives the result flag; `reply` then answers through the callback sReply.
    private static int Send(CPort* pPort, tRelay* pstRelay, string sReply, Func<Node, tKSRResultFlag> work, Reply reply)
    {
        Port port = pPort != null ? Target<Port>(pPort) : null;
        if (port?.Thread == null) return 1;
        // The caller frees its relay when this returns, so it is copied.
        bool bRelay = pstRelay != null;
        byte[] rgubRelay = bRelay ? new ReadOnlySpan<byte>(pstRelay, sizeof(tRelay)).ToArray() : new byte[sizeof(tRelay)];
        IntPtr pRTLS = (IntPtr)pPort;
        // Checked and queued under the lock, so that a close in between can't refuse the request.
        lock (port.Queue)
        {
            if (port.Queue.IsAddingCompleted) return 1;
            port.Queue.Add(() =>
            {
                Node node = bRelay ? Node.Nodes.Find(n => n.HasMAC(rgubRelay[16..24])) : port.Node;
                tKSRResultFlag enFlag = node == null ? tKSRResultFlag.ResponseTimeout : work(node);
                // The answer travels back: it comes from the node the request went to.
                tRelay stAnswer;
                byte* pubAnswer = (byte*)&stAnswer;
                rgubRelay.AsSpan(16, 8).CopyTo(new Span<byte>(pubAnswer, 8));
                rgubRelay.AsSpan(8, 8).CopyTo(new Span<byte>(pubAnswer + 8, 8));
                rgubRelay.AsSpan(0, 8).CopyTo(new Span<byte>(pubAnswer + 16, 8));
                if (port.Callbacks.TryGetValue(sReply, out IntPtr pCallback))
                    reply(enFlag == tKSRResultFlag.NoError ? node : Node.None, enFlag, pCallback, (void*)pRTLS, bRelay ? &stAnswer : null);
            });
        }
        return 0;
    }

    #endregion

    #region search and blink

    private sealed class Search
    {
        internal volatile bool Stop;
    }

    // Starts a search: each node of nodes.xml with an IP address is reported to pFoundNode.
    public static CSearchNode* newCSearchNode(void* pFoundNode)
    {
        Search search = new Search();
        IntPtr pCallback = (IntPtr)pFoundNode;
        new Thread(() =>
        {
            foreach (Node node in Node.Nodes)
            {
                if (search.Stop) break;
                if (node.Text("IPAddress").Length == 0) continue;
                tFoundNode stFoundNode = new tFoundNode();
                byte[] rgubHostname = System.Text.Encoding.ASCII.GetBytes(node.Get<string>("NetworkInformation", 3) + "\0");
                new ReadOnlySpan<byte>(node.Get<byte[]>("NetworkInformation", 0)).CopyTo(new Span<byte>(stFoundNode.rgubIPAddress, 4));
                new ReadOnlySpan<byte>(node.Get<byte[]>("NetworkInformation", 1)).CopyTo(new Span<byte>(stFoundNode.rgubSubnetMask, 4));
                new ReadOnlySpan<byte>(node.Get<byte[]>("NetworkInformation", 2)).CopyTo(new Span<byte>(stFoundNode.rgubGateway, 4));
                new ReadOnlySpan<byte>(node.MAC("MACEthernet")).CopyTo(new Span<byte>(stFoundNode.rgubMACAddress, 6));
                stFoundNode.bDHCP = node.Get<byte>("NetworkInformation", 4);
                stFoundNode.udwFirmwareVersionHighLowSub = node.Get<uint>("Info", 0);
                stFoundNode.udwFirmwareVersionBuild = node.Get<uint>("Info", 1);
                stFoundNode.enConnectable = (int)node.Number("Connectable");
                fixed (byte* pcHostname = rgubHostname)
                {
                    stFoundNode.pcHostname = (sbyte*)pcHostname;
                    ((delegate* unmanaged[Cdecl]<tFoundNode*, void>)pCallback)(&stFoundNode);
                }
            }
        }) { IsBackground = true, Name = "CSearchNode" }.Start();
        return (CSearchNode*)GCHandle.ToIntPtr(GCHandle.Alloc(search));
    }

    public static void stopSearch(CSearchNode* pSearchNode) => Target<Search>(pSearchNode).Stop = true;

    public static void deleteCSearchNode(CSearchNode* pSearchNode) => stopSearch(pSearchNode);

    public static CBlinkNode* newCBlinkNode() => (CBlinkNode*)GCHandle.ToIntPtr(GCHandle.Alloc(new object()));

    // Lets the node with this Ethernet MAC blink ubCount times; 0 when such a node exists.
    public static int blinkNode(CBlinkNode* pBlinkNode, byte* rgubMAC, byte ubCount)
    {
        byte[] mac = new ReadOnlySpan<byte>(rgubMAC, 6).ToArray();
        Node node = Node.Nodes.Find(n => n.Has("MACEthernet") && mac.AsSpan().SequenceEqual(n.MAC("MACEthernet")));
        if (node == null) return 1;
        node.Set("Blinks", node.Get<uint>("Blinks") + ubCount);
        return 0;
    }

    public static void deleteCBlinkNode(CBlinkNode* pBlinkNode)
    {
    }

    #endregion

    // Version of this library: major, minor, sub, build.
    public static void getLibraryVersion(ushort* puwMajor, ushort* puwMinor, ushort* puwSub, uint* pudwBuild)
    {
        Version version = typeof(RTLS).Assembly.GetName().Version;
        *puwMajor = (ushort)version.Major;
        *puwMinor = (ushort)version.Minor;
        *puwSub = (ushort)version.Build;
        *pudwBuild = (uint)version.Revision;
    }
}
