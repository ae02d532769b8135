/*
 * Wraps a native library that is embedded in this assembly as a resource. The static constructor
 * copies it to a temporary file, loads it with LoadLibrary and binds six exported functions to
 * Cdecl delegates held in static fields. The public static methods pass their arguments straight
 * to those delegates, handing position and receiver structs by reference so the native code reads
 * anchor data and fills in the tag position. Loading happens once per process, before any member
 * is first used, and any failure shows up as a type-initialisation error. Two readonly value
 * structs carry positions and receiver readings and compare by value over their two fields.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;

namespace AOALib
{
	public class AOALibDotNet
	{
		/// <summary>
		/// The loader checks the returned handle, because LoadLibrary returns zero when the module
		/// cannot be found or loaded.
		/// </summary>
		[DllImport("kernel32")]
		private static extern IntPtr LoadLibrary(string lpFileName);

		/// <summary>
		/// GetProcAddress returns zero for a name the module does not export, and the loader turns
		/// that into a TypeLoadException naming the export.
		/// </summary>
		[DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

		/// <summary>
		/// These static fields hold the bound delegates for the life of the process.
		/// </summary>
		private static DllDelegateGetLibraryVersion _dllDelegateGetLibraryVersion;
		private static DllDelegateAOA_2DPosition _dllDelegateAOA_2DPosition;
		private static DllDelegateAOA_TOF_2DPosition _dllDelegateAOA_TOF_2DPosition;
		private static DllDelegateAOA_AngleOfArrival _dllDelegateAOA_AngleOfArrival;
		private static DllDelegateAOA_PhaseDifferenceOfArrival _dllDelegateAOA_PhaseDifferenceOfArrival;
		private static DllDelegateAOA_Test _dllDelegateAOA_Test;

		/// <summary>
		/// The Cdecl attribute on each delegate must match the calling convention of the native
		/// export it is bound to.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint DllDelegateGetLibraryVersion([In, Out] ref ushort uwHVer, [In, Out] ref ushort uwLVer, [In, Out] ref ushort uwSubVer, [In, Out] ref uint udwBuild);

		/// <summary>
		/// The anchor structs are marked [In] because native code only reads them, while the tag
		/// struct is marked [In, Out] because native code writes the computed position into it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint DllDelegateAOA_2DPosition([In] ref t2DPosition pst2DPositionAnchor0, short swOrientationAnchor0, short swAoAAnchor0, [In] ref t2DPosition pst2DPositionAnchor1, short swOrientationAnchor1, short swAoAAnchor1, [In] ref t2DPosition pst2DPositionAnchor2, short swOrientationAnchor2, short swAoAAnchor2, [In, Out] ref t2DPosition pst2DPositionTag);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint DllDelegateAOA_TOF_2DPosition([In] ref t2DPosition pst2DPositionAnchor, short swOrientationAnchor, short swAoAAnchor, uint udwTOFAnchor, [In, Out] ref t2DPosition pst2DPositionTag);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate short DllDelegateAOA_AngleOfArrival(short swPDoA, ushort uwWaveNormDistanceAB);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate short DllDelegateAOA_PhaseDifferenceOfArrival([In] ref tReceiverInfo pstRxInfoReceiverA, [In] ref tReceiverInfo pstRxInfoReceiverB, byte ubAntennaType);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DllDelegateAOA_Test();

		/// <summary>
		/// The static constructor runs once, before the first call to any wrapper, so every method
		/// below sees the delegates already bound; a failed load makes the class unusable.
		/// </summary>
		static AOALibDotNet()
		{
			// The name must match the manifest resource name exactly. Otherwise
			// GetManifestResourceStream returns null, which the loader reports as an
			// ArgumentNullException.
			LoadUnmanagedLibraryFromResource(Assembly.GetExecutingAssembly(), "AOALib.dll");
		}

		/// <summary>
		/// Copies the embedded native library to a temporary file, loads it, and binds each export
		/// to a delegate. Each export is looked up in order, and the first missing one fails the
		/// load.
		/// </summary>
		private static void LoadUnmanagedLibraryFromResource(Assembly assembly, string libraryResourceName)
		{
			try
			{
				string tempFilePath;
				using (Stream manifestResourceStream = assembly.GetManifestResourceStream(libraryResourceName))
				{
					// The null check runs before ReadBytes. The whole resource is read in one
					// call, and casting Length to int limits the resource to what fits in an int.
					byte[] data = new BinaryReader(manifestResourceStream ?? throw new ArgumentNullException("assembly.GetManifestResourceStream(libraryResourceName)")).ReadBytes((int)manifestResourceStream.Length);
					// LoadLibrary needs a path on disk rather than bytes, so the library is
					// written to a uniquely named temporary file first.
					tempFilePath = Path.GetTempFileName();
					File.WriteAllBytes(tempFilePath, data);
				}
				// The stream has been disposed by this point, so the temporary file is complete
				// and closed when it is loaded.
				IntPtr moduleHandle = LoadLibrary(tempFilePath);
				if (moduleHandle != IntPtr.Zero)
				{
					// A single procAddress variable is reused for each lookup. The order of the
					// lookups only decides which missing export gets reported.
					IntPtr procAddress = GetProcAddress(moduleHandle, "GetLibraryVersion");
					if (procAddress != IntPtr.Zero)
					{
						_dllDelegateGetLibraryVersion = (DllDelegateGetLibraryVersion)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DllDelegateGetLibraryVersion));
					}
					else
					{
						throw new TypeLoadException("GetLibraryVersion");
					}
					procAddress = GetProcAddress(moduleHandle, "AOA_2DPosition");
					if (procAddress != IntPtr.Zero)
					{
						_dllDelegateAOA_2DPosition = (DllDelegateAOA_2DPosition)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DllDelegateAOA_2DPosition));
					}
					else
					{
						throw new TypeLoadException("AOA_2DPosition");
					}
					procAddress = GetProcAddress(moduleHandle, "AOA_TOF_2DPosition");
					if (procAddress != IntPtr.Zero)
					{
						_dllDelegateAOA_TOF_2DPosition = (DllDelegateAOA_TOF_2DPosition)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DllDelegateAOA_TOF_2DPosition));
					}
					else
					{
						throw new TypeLoadException("AOA_TOF_2DPosition");
					}
					procAddress = GetProcAddress(moduleHandle, "AOA_AngleOfArrival");
					if (procAddress != IntPtr.Zero)
					{
						_dllDelegateAOA_AngleOfArrival = (DllDelegateAOA_AngleOfArrival)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DllDelegateAOA_AngleOfArrival));
					}
					else
					{
						throw new TypeLoadException("AOA_AngleOfArrival");
					}
					procAddress = GetProcAddress(moduleHandle, "AOA_PhaseDifferenceOfArrival");
					if (procAddress != IntPtr.Zero)
					{
						_dllDelegateAOA_PhaseDifferenceOfArrival = (DllDelegateAOA_PhaseDifferenceOfArrival)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DllDelegateAOA_PhaseDifferenceOfArrival));
					}
					else
					{
						throw new TypeLoadException("AOA_PhaseDifferenceOfArrival");
					}
					procAddress = GetProcAddress(moduleHandle, "AOA_Test");
					if (procAddress != IntPtr.Zero)
					{
						_dllDelegateAOA_Test = (DllDelegateAOA_Test)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DllDelegateAOA_Test));
					}
					else
					{
						throw new TypeLoadException("AOA_Test");
					}
					// Returning here skips the FileLoadException, which is thrown only when the
					// module handle is zero.
					return;
				}
				throw new FileLoadException(tempFilePath);
			}
			catch (Exception)
			{
				// Every failure ends here and is rethrown, so the class fails to initialise rather
				// than leaving delegates null. A break happens only when a debugger is attached.
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
				throw;
			}
		}

		/// <summary>
		/// The native function writes the version parts into the caller's variables, and its uint
		/// result is discarded. If no delegate is bound, the ref arguments keep their incoming
		/// values.
		/// </summary>
		public static void GetLibraryVersion([In, Out] ref ushort uwHVer, [In, Out] ref ushort uwLVer, [In, Out] ref ushort uwSubVer, [In, Out] ref uint udwBuild)
		{
			_dllDelegateGetLibraryVersion?.Invoke(ref uwHVer, ref uwLVer, ref uwSubVer, ref udwBuild);
		}

		/// <summary>
		/// Returns the native uint result unchanged, or 0 when no delegate is bound, so a 0 alone
		/// does not show which path ran. On return, the tag position holds whatever the native code
		/// wrote.
		/// </summary>
		public static uint AOA_2DPosition([In] ref t2DPosition pst2DPositionAnchor0, short swOrientationAnchor0, short swAoAAnchor0, [In] ref t2DPosition pst2DPositionAnchor1, short swOrientationAnchor1, short swAoAAnchor1, [In] ref t2DPosition pst2DPositionAnchor2, short swOrientationAnchor2, short swAoAAnchor2, [In, Out] ref t2DPosition pst2DPositionTag)
		{
			return (_dllDelegateAOA_2DPosition != null) ? _dllDelegateAOA_2DPosition(ref pst2DPositionAnchor0, swOrientationAnchor0, swAoAAnchor0, ref pst2DPositionAnchor1, swOrientationAnchor1, swAoAAnchor1, ref pst2DPositionAnchor2, swOrientationAnchor2, swAoAAnchor2, ref pst2DPositionTag) : 0u;
		}

		/// <summary>
		/// Works like AOA_2DPosition but uses one anchor plus a uint value passed by value, instead
		/// of three anchors.
		/// </summary>
		public static uint AOA_TOF_2DPosition([In] ref t2DPosition pst2DPositionAnchor, short swOrientationAnchor, short swAoAAnchor, uint udwTOFAnchor, [In, Out] ref t2DPosition pst2DPositionTag)
		{
			return (_dllDelegateAOA_TOF_2DPosition != null) ? _dllDelegateAOA_TOF_2DPosition(ref pst2DPositionAnchor, swOrientationAnchor, swAoAAnchor, udwTOFAnchor, ref pst2DPositionTag) : 0u;
		}

		/// <summary>
		/// The native short result is returned as is, and 0 is returned when no delegate is bound.
		/// </summary>
		public static short AOA_AngleOfArrival(short swPDoA, ushort uwWaveNormDistanceAB)
		{
			return (short)((_dllDelegateAOA_AngleOfArrival == null) ? 0 : _dllDelegateAOA_AngleOfArrival(swPDoA, uwWaveNormDistanceAB));
		}

		/// <summary>
		/// Both receiver structs are passed by reference for native code to read, and the antenna
		/// type goes over as a single byte.
		/// </summary>
		public static short AOA_PhaseDifferenceOfArrival([In] ref tReceiverInfo pstRxInfoReceiverA, [In] ref tReceiverInfo pstRxInfoReceiverB, byte ubAntennaType)
		{
			return (short)((_dllDelegateAOA_PhaseDifferenceOfArrival == null) ? 0 : _dllDelegateAOA_PhaseDifferenceOfArrival(ref pstRxInfoReceiverA, ref pstRxInfoReceiverB, ubAntennaType));
		}

		public static void AOA_Test()
		{
			_dllDelegateAOA_Test?.Invoke();
		}

		/// <summary>
		/// As a struct, t2DPosition uses sequential layout, so the native side receives slwX
		/// followed by slwY, each as a 64-bit value.
		/// </summary>
		[DebuggerDisplay("x: {slwX}, y: {slwY}")]
		public struct t2DPosition
		{
			/// <summary>
			/// The fields are readonly, so a different position has to be built through the
			/// constructor.
			/// </summary>
			public readonly long slwX;

			public readonly long slwY;

			public t2DPosition(long slwX, long slwY)
			{
				this.slwX = slwX;
				this.slwY = slwY;
			}

			/// <summary>
			/// The type check means a boxed value of any other type is never equal. Otherwise slwX
			/// is compared first, and slwY only when the two slwX values match.
			/// </summary>
			public override bool Equals(object other)
			{
				if (!(other is t2DPosition))
				{
					return false;
				}
				t2DPosition otherPosition = (t2DPosition)other;
				if (slwX == otherPosition.slwX)
				{
					return slwY == otherPosition.slwY;
				}
				return false;
			}

			public override int GetHashCode()
			{
				// Both fields feed the hash, so positions that are equal under Equals always
				// produce the same hash code.
				return ((unchecked(958279631 * -1521134295) + slwX.GetHashCode()) * -1521134295) + slwY.GetHashCode();
			}

			/// <summary>
			/// The right-hand operand is boxed and passed to Equals(object), and != simply negates
			/// this result.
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

		/// <summary>
		/// Field order matters here, because the native side reads swQIRatio first and then
		/// sbCarrierPhase from the struct passed by reference.
		/// </summary>
		[DebuggerDisplay("QIRatio: {swQIRatio}, CarrierPhase: {sbCarrierPhase}")]
		public struct tReceiverInfo
		{
			public readonly short swQIRatio;

			public readonly sbyte sbCarrierPhase;

			public tReceiverInfo(short swQIRatio, sbyte sbCarrierPhase)
			{
				this.swQIRatio = swQIRatio;
				this.sbCarrierPhase = sbCarrierPhase;
			}

			/// <summary>
			/// Works like t2DPosition.Equals: swQIRatio is checked first, and sbCarrierPhase
			/// decides the result only when the two ratios match.
			/// </summary>
			public override bool Equals(object other)
			{
				if (!(other is tReceiverInfo))
				{
					return false;
				}
				tReceiverInfo otherInfo = (tReceiverInfo)other;
				if (swQIRatio == otherInfo.swQIRatio)
				{
					return sbCarrierPhase == otherInfo.sbCarrierPhase;
				}
				return false;
			}

			public override int GetHashCode()
			{
				// Mixes both fields the same way t2DPosition does, which keeps hashing consistent
				// with Equals.
				return ((unchecked(958279631 * -1521134295) + swQIRatio.GetHashCode()) * -1521134295) + sbCarrierPhase.GetHashCode();
			}

			public static bool operator ==(tReceiverInfo left, tReceiverInfo right)
			{
				return left.Equals(right);
			}

			public static bool operator !=(tReceiverInfo left, tReceiverInfo right)
			{
				return !(left == right);
			}
		}
	}
}
