/*
 * Loads a native TDOA library that is embedded in this assembly and exposes three of its exports
 * as static .NET methods. The static constructor copies the embedded bytes to a temporary file and
 * loads that file with LoadLibrary. It then resolves each export with GetProcAddress and stores a
 * Cdecl delegate for it in a static field. The public wrappers forward their arguments unchanged
 * to those delegates, passing t2DPosition values and arrays by pointer. Any failure during loading
 * is rethrown, so the class is either fully bound or cannot be used at all.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;


namespace TDOALib
{
    /// <summary>
    /// Holds only static members, so every caller shares the one loaded library and the delegate
    /// fields it fills.
    /// </summary>
    public class TDOALibDotNet
    {
        #region P/INVOKE

        #region types

        /// <summary>
        /// Native code reads instances in place by pointer, so the two 64-bit fields must keep this
        /// order and size; reordering or retyping them would shift what the native side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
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

            /// <summary>
            /// Compares both coordinates by value. A null or non-t2DPosition argument fails the is
            /// test and returns false, so (3, 4) equals (3, 4) but not (3, 5).
            /// </summary>
            public override bool Equals(object other)
            {
                if (other is t2DPosition)
                {
                    var otherPosition = (t2DPosition)other;
                    return this.slwX == otherPosition.slwX && this.slwY == otherPosition.slwY;
                }
                return false;
            }

            /// <summary>
            /// Folds X and then Y into a seed by multiply-and-add, so positions that are equal
            /// under Equals always get the same hash.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = 958279631;
                hashCode = hashCode * -1521134295 + this.slwX.GetHashCode();
                hashCode = hashCode * -1521134295 + this.slwY.GetHashCode();
                return hashCode;
            }

            /// <summary>
            /// Both operators route through Equals, so they compare coordinates rather than
            /// identity; the right operand is boxed to reach Equals(object).
            /// </summary>
            public static bool operator ==(t2DPosition left, t2DPosition right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(t2DPosition left, t2DPosition right)
            {
                return !(left == right);
            }
        }

        #endregion

        #region kernel32

        /// <summary>
        /// Resolving the library and its exports at run time, instead of through a static DllImport
        /// of the library itself, lets it be loaded from a path that is only known once the
        /// embedded resource has been written out.
        /// </summary>
        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// GetProcAddress exists only in an ANSI form, so ExactSpelling with Ansi binds to it
        /// directly and passes export names as ANSI strings.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        #endregion

        #region unmanaged library call delegates

        // uint GetLibraryVersion(ushort * puwHVer, ushort * puwLVer, ushort * puwSubVer, uint * pudwBuild);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt32 DllDelegateGetLibraryVersion([In, Out] ref UInt16 uwHVer,
                                                            [In, Out] ref UInt16 uwLVer,
                                                            [In, Out] ref UInt16 uwSubVer,
                                                            [In, Out] ref UInt32 udwBuild);

        // unsigned long long TDOA_2DPosition(const t2DPosition * pst2DPositionMaster, const t2DPosition * pst2DPositionAnchor0, unsigned long long ulReceptionDelayAnchor0, const t2DPosition * pst2DPositionAnchor1, unsigned long long ulReceptionDelayAnchor1, long long slwBaseStationOffsetAnchor0Anchor1, const t2DPosition * pst2DPositionAnchor2, unsigned long long ulReceptionDelayAnchor2, long long slwBaseStationOffsetAnchor0Anchor2, t2DPosition* pst2DPositionTag, unsigned short uwResolution, unsigned short uwBuffersize, t2DPosition* prgstHyperbolaResultsA0ToA1, t2DPosition* prgstHyperbolaResultsA0ToA2);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate ulong DllDelegateTDOA_2DPosition([In] ref t2DPosition pst2DPositionMaster, 
                                                          [In] ref t2DPosition pst2DPositionAnchor0, 
                                                          ulong ulwTimeOfArrivalAnchor0, 
                                                          [In] ref t2DPosition pst2DPositionAnchor1, 
                                                          ulong ulwTimeOfArrivalAnchor1, 
                                                          long slwDistanceDifferenceAnchor0Anchor1, 
                                                          [In] ref t2DPosition pst2DPositionAnchor2, 
                                                          ulong ulwTimeOfArrivalAnchor2, 
                                                          long slwDistanceDifferenceAnchor0Anchor2,
                                                          [In, Out] ref t2DPosition pst2DPositionTag,
                                                          ushort uwResolution,
                                                          ushort uwBuffersize,
                                                          [In, Out] TDOALibDotNet.t2DPosition[] prgstHyperbolaResultsA0ToA1,
                                                          [In, Out] TDOALibDotNet.t2DPosition[] prgstHyperbolaResultsA0ToA2);

        // long long TDOA_GetDistanceOfArrivalDifference(const t2DPosition* pst2DPositionMaster, const t2DPosition* pst2DPositionAnchor0, unsigned long long ulReceptionDelayAnchor0, const t2DPosition* pst2DPositionAnchor1, unsigned long long ulReceptionDelayAnchor1);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int64 DllDelegateTDOA_GetDistanceOfArrivalDifference([In] ref t2DPosition pst2DPositionMaster,
                                                                               [In] ref t2DPosition pst2DPositionAnchor0,
                                                                               ulong ulwTimeOfArrivalAnchor0,
                                                                               [In] ref t2DPosition pst2DPositionAnchor1,
                                                                               ulong ulwTimeOfArrivalAnchor1);

        #endregion

        #region fields

        /// <summary>
        /// Stay null until LoadUnmanagedLibraryFromResource binds them.
        /// </summary>
        private static DllDelegateGetLibraryVersion _dllDelegateGetLibraryVersion;
        /// <summary>
        /// Bound once in the static constructor and only read afterwards by the public wrappers.
        /// </summary>
        private static DllDelegateTDOA_2DPosition _dllDelegateTDOA_2DPosition;
        private static DllDelegateTDOA_GetDistanceOfArrivalDifference _dllDelegateTDOA_GetDistanceOfArrivalDifference;

        #endregion

        #region class initialisation

        /// <summary>
        /// Runs once before first use of the class, so every public method sees the library
        /// loaded; a failed load makes the class unusable.
        /// </summary>
        static TDOALibDotNet()
        {
            // The resource name must match the manifest name of the embedded library exactly,
            // with no namespace prefix: the csproj sets this LogicalName.
            LoadUnmanagedLibraryFromResource(Assembly.GetExecutingAssembly(), @"TDOALib.dll");
        }

        #endregion

        #region import class methods

        /// <summary>
        /// Runs in order: extract, load, then bind each export. An exception at any step skips the
        /// remaining steps and reaches the catch. Because the catch rethrows, the type initialiser
        /// fails, and a partly bound set of delegates can't be reached through the class.
        /// </summary>
        private static void LoadUnmanagedLibraryFromResource(Assembly assembly,
                                                                string libraryResourceName)
        {
            try
            {
                string tempDLLFilepath;
                // GetManifestResourceStream returns null when no resource has this exact name; the
                // throw turns that into an exception that the catch below logs and rethrows.
                using (var dllStream = assembly.GetManifestResourceStream(libraryResourceName) ?? throw new ArgumentNullException("assembly.GetManifestResourceStream(libraryResourceName)"))
                {
                    // Reads the whole resource in one call. The length is cast to int, so the
                    // embedded library has to fit in an int-sized byte count.
                    var data = new BinaryReader(dllStream).ReadBytes((int)dllStream.Length);
                    // GetTempFileName creates an empty, uniquely named file and returns its path;
                    // the library bytes are then written over it, so each load works on its own
                    // copy.
                    tempDLLFilepath = Path.GetTempFileName();
                    File.WriteAllBytes(tempDLLFilepath, data);
                }

                // DLLの完全なパス
                var dllPtr = LoadLibrary(tempDLLFilepath);
                // LoadLibrary returns a zero handle on failure, for example when the bytes are not
                // a library this process can load, and that case ends in the FileLoadException
                // below.
                if (dllPtr != System.IntPtr.Zero)
                {
                    // GetLibraryVersion
                    {
                        // Each export is looked up by its exact undecorated name; a missing one
                        // fails the load.
                        var funcPtr = GetProcAddress(dllPtr, "GetLibraryVersion");
                        if (funcPtr != System.IntPtr.Zero)
                        {
                            // GetDelegateForFunctionPointer wraps the raw export address in a
                            // delegate of the given type; the Cdecl attribute on that type decides
                            // how arguments are passed and who clears the stack.
                            _dllDelegateGetLibraryVersion = (DllDelegateGetLibraryVersion)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(DllDelegateGetLibraryVersion));
                        }
                        else
                        {
                            throw new TypeLoadException("GetLibraryVersion");
                        }
                    }

                    // TDOA_2DPosition
                    {
                        var funcPtr = GetProcAddress(dllPtr, "TDOA_2DPosition");
                        if (funcPtr != System.IntPtr.Zero)
                        {
                            _dllDelegateTDOA_2DPosition = (DllDelegateTDOA_2DPosition)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(DllDelegateTDOA_2DPosition));
                        }
                        else
                        {
                            throw new TypeLoadException("TDOA_2DPosition");
                        }
                    }

                    // TDOA_GetDistanceOfArrivalDifference
                    {
                        var funcPtr = GetProcAddress(dllPtr, "TDOA_GetDistanceOfArrivalDifference");
                        if (funcPtr != System.IntPtr.Zero)
                        {
                            _dllDelegateTDOA_GetDistanceOfArrivalDifference = (DllDelegateTDOA_GetDistanceOfArrivalDifference)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(DllDelegateTDOA_GetDistanceOfArrivalDifference));
                        }
                        else
                        {
                            throw new TypeLoadException("TDOA_GetDistanceOfArrivalDifference");
                        }
                    }
                }
                else
                {
                    // Uses the temporary path as the message, which identifies the copy that
                    // failed to load.
                    throw new FileLoadException(tempDLLFilepath);
                }
            }
            catch (Exception ex)
            {
                // Writes the message, inner message, source and stack trace to debug output before
                // rethrowing; the inner part is blank when there is no inner exception.
                System.Diagnostics.Debug.WriteLine("Load DLL failed: " + ex.Message + ".\r\n" + ex.InnerException?.Message + "\r\n" + ex.Source +"\r\n" + ex.StackTrace);
                // Breaks only under an attached debugger; the failure is then rethrown, so the
                // class fails to initialise rather than leaving delegates null.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                throw;
            }
        }

        /// <summary>
        /// Returns the four version parts through the ref arguments. The native status value is not
        /// passed on to the caller. If the delegate is null, the arguments keep the values they
        /// came in with.
        /// </summary>
        public static void GetLibraryVersion(ref UInt16 uwHVer, ref UInt16 uwLVer, ref UInt16 uwSubVer, ref UInt32 udwBuild)
        {
            _dllDelegateGetLibraryVersion?.Invoke(ref uwHVer, ref uwLVer, ref uwSubVer, ref udwBuild);
        }

        /// <summary>
        /// Forwards every argument unchanged to the native TDOA_2DPosition. The tag position is
        /// written back through its ref argument. The two hyperbola arrays are passed as raw
        /// pointers with no length, so uwBuffersize is the only bound on them that the native side
        /// receives.
        /// </summary>
        public static UInt64 TDOA_2DPosition([In] ref t2DPosition pst2DPositionMaster,
                                              [In] ref t2DPosition pst2DPositionAnchor0,
                                              UInt64 ulwTimeOfArrivalAnchor0,
                                              [In] ref t2DPosition pst2DPositionAnchor1,
                                              UInt64 ulwTimeOfArrivalAnchor1,
                                              Int64 slwDistanceDifferenceAnchor0Anchor1,
                                              [In] ref t2DPosition pst2DPositionAnchor2,
                                              UInt64 ulwTimeOfArrivalAnchor2,
                                              Int64 slwDistanceDifferenceAnchor0Anchor2,
                                              [In, Out] ref t2DPosition pst2DPositionTag,
                                              UInt16 uwResolution,
                                              UInt16 uwBuffersize,
                                              [In, Out] TDOALibDotNet.t2DPosition[] prgstHyperbolaResultsA0ToA1,
                                              [In, Out] TDOALibDotNet.t2DPosition[] prgstHyperbolaResultsA0ToA2)
        {
            // The ?? 0 yields 0 only when the delegate is null; otherwise the native unsigned
            // result is returned as is.
            return _dllDelegateTDOA_2DPosition?.Invoke(ref pst2DPositionMaster, 
                                                        ref pst2DPositionAnchor0, 
                                                        ulwTimeOfArrivalAnchor0, 
                                                        ref pst2DPositionAnchor1, 
                                                        ulwTimeOfArrivalAnchor1, 
                                                        slwDistanceDifferenceAnchor0Anchor1, 
                                                        ref pst2DPositionAnchor2, 
                                                        ulwTimeOfArrivalAnchor2, 
                                                        slwDistanceDifferenceAnchor0Anchor2, 
                                                        ref pst2DPositionTag, 
                                                        uwResolution, 
                                                        uwBuffersize, 
                                                        prgstHyperbolaResultsA0ToA1, 
                                                        prgstHyperbolaResultsA0ToA2) ?? 0;
        }

        /// <summary>
        /// Forwards the master position and two anchors with their arrival values to the native
        /// call, and returns its signed 64-bit result without any conversion, so negative values
        /// pass through unchanged.
        /// </summary>
        public static Int64 TDOA_GetDistanceOfArrivalDifference([In] ref t2DPosition pst2DPositionMaster,
                                                                 [In] ref t2DPosition pst2DPositionAnchor0,
                                                                 UInt64 ulwTimeOfArrivalAnchor0,
                                                                 [In] ref t2DPosition pst2DPositionAnchor1,
                                                                 UInt64 ulwTimeOfArrivalAnchor1)
        {
            // As in TDOA_2DPosition, 0 comes back when the delegate is null; a caller can't tell
            // this apart from a native result of 0.
            return _dllDelegateTDOA_GetDistanceOfArrivalDifference?.Invoke(ref pst2DPositionMaster, ref pst2DPositionAnchor0, ulwTimeOfArrivalAnchor0, ref pst2DPositionAnchor1, ulwTimeOfArrivalAnchor1) ?? 0;
        }

        #endregion

        #endregion
    }
}
