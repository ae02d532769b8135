/*
 * Extracts a native library embedded as an assembly resource, writes it to a temporary file, loads
 * it with the Win32 loader and binds two of its exported functions to managed delegates. The
 * static constructor does this once, and the public static wrappers then pass their arguments by
 * reference to those delegates, which are the only shared state. The position call sends three
 * anchor positions with their times of flight and gets the tag position back through its last
 * by-reference argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace TOFLib {
    public class TOFLibDotNet
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint DllDelegateGetLibraryVersion([In, Out] ref ushort uwHVer, [In, Out] ref ushort uwLVer, [In, Out] ref ushort uwSubVer, [In, Out] ref uint udwBuild);
        /// <summary>
        /// Parameter order and types must match the native export exactly: three anchor and time
        /// pairs, then the tag, which native code may write back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint DllDelegateTOF_2DPosition([In] ref t2DPosition pst2DPositionAnchor0, uint udwTimeOfFlightAnchor0, [In] ref t2DPosition pst2DPositionAnchor1, uint udwTimeOfFlightAnchor1, [In] ref t2DPosition pst2DPositionAnchor2, uint udwTimeOfFlightAnchor2, [In, Out] ref t2DPosition pst2DPositionTag);

        /// <summary>
        /// The two 64-bit fields in this order form the layout marshalled by reference to native
        /// code, so reordering or retyping them changes what native code reads.
        /// </summary>
        [DebuggerDisplay("x: {slwX}, y: {slwY}")]
        public struct t2DPosition
        {
            public long slwX;
            public long slwY;
            public t2DPosition(long slwX, long slwY)
            {
                this.slwX = slwX;
                this.slwY = slwY;
            }
            public override bool Equals(object other) => other is t2DPosition position &&
                       slwX == position.slwX &&
                       slwY == position.slwY;
            /// <summary>
            /// Mixes both coordinates so positions that are equal under Equals always get the same
            /// hash, as dictionaries and hash sets require.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = 958279631;
                hashCode = hashCode * -1521134295 + slwX.GetHashCode();
                hashCode = hashCode * -1521134295 + slwY.GetHashCode();
                return hashCode;
            }
            public static bool operator ==(t2DPosition left, t2DPosition right) => left.Equals(right);
            public static bool operator !=(t2DPosition left, t2DPosition right) => !(left == right);
        }

        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32", ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// LoadLibrary needs a path on disk, so the resource bytes are copied to a fresh temporary
        /// file first; a failed load or a missing export throws, which fails the static
        /// constructor.
        /// </summary>
        private static void LoadUnmanagedLibraryFromResource(Assembly assembly, string libraryResourceName)
        {
            try
            {
                byte[] bytes;
                string fileName;
                // A missing resource returns null, which is turned into an exception here before
                // any file is written.
                using (Stream stream = assembly.GetManifestResourceStream(libraryResourceName) ?? throw new ArgumentNullException("assembly.GetManifestResourceStream(libraryResourceName)"))
                {
                    // ReadBytes takes an int count, so the whole stream length is read in one
                    // call.
                    bytes = new BinaryReader(stream).ReadBytes((int)stream.Length);
                    fileName = Path.GetTempFileName();
                    File.WriteAllBytes(fileName, bytes);
                }
                // IntPtr.Zero means the OS loader refused the written file.
                IntPtr moduleHandle = LoadLibrary(fileName);
                if (moduleHandle != IntPtr.Zero)
                {
                    IntPtr pFunc = GetProcAddress(moduleHandle, "GetLibraryVersion");
                    if (pFunc != IntPtr.Zero)
                    {
                        _dllDelegateGetLibraryVersion = (DllDelegateGetLibraryVersion)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(DllDelegateGetLibraryVersion));
                    }
                    else
                    {
                        throw new TypeLoadException("GetLibraryVersion");
                    }

                    pFunc = GetProcAddress(moduleHandle, "TOF_2DPosition");
                    if (pFunc != IntPtr.Zero)
                    {
                        _dllDelegateTOF_2DPosition = (DllDelegateTOF_2DPosition)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(DllDelegateTOF_2DPosition));
                    }
                    else
                    {
                        throw new TypeLoadException("TOF_2DPosition");
                    }
                }
                else
                {
                    throw new FileLoadException(fileName);
                }
            }
            catch (Exception)
            {
                // Stops in an attached debugger for inspection, then rethrows the original
                // exception unchanged.
                if (Debugger.IsAttached) Debugger.Break();
                throw;
            }
        }

        /// <summary>
        /// Assigned only by the resource loader and null until it resolves the matching export.
        /// </summary>
        private static DllDelegateGetLibraryVersion _dllDelegateGetLibraryVersion = null;
        private static DllDelegateTOF_2DPosition _dllDelegateTOF_2DPosition = null;

        static TOFLibDotNet()
        {
            // Runs once, on first use of any static member; a failed load throws, so the type
            // cannot be used.
            LoadUnmanagedLibraryFromResource(Assembly.GetExecutingAssembly(), "TOFLib.dll");
        }

        public static void GetLibraryVersion(ref UInt16 uwHVer, ref UInt16 uwLVer, ref UInt16 uwSubVer, ref UInt32 udwBuild)
        {
            // The native return value is discarded, and the four version parts come back only
            // through the ref arguments.
            _dllDelegateGetLibraryVersion?.Invoke(ref uwHVer, ref uwLVer, ref uwSubVer, ref udwBuild);
        }

        public static UInt32 TOF_2DPosition([In] ref t2DPosition pst2DPositionAnchor0, UInt32 udwTimeOfFlightAnchor0, [In] ref t2DPosition pst2DPositionAnchor1, UInt32 udwTimeOfFlightAnchor1, [In] ref t2DPosition pst2DPositionAnchor2, UInt32 udwTimeOfFlightAnchor2, [In, Out] ref t2DPosition pst2DPositionTag)
        {
            // If the delegate is null, the call returns 0 and leaves the tag position unchanged.
            return _dllDelegateTOF_2DPosition?.Invoke(ref pst2DPositionAnchor0, udwTimeOfFlightAnchor0, ref pst2DPositionAnchor1, udwTimeOfFlightAnchor1, ref pst2DPositionAnchor2, udwTimeOfFlightAnchor2, ref pst2DPositionTag) ?? 0u;
        }
    }
}
