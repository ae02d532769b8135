/*
 * Holds a version as High.Low.Sub with an optional Build and an optional "P" or "H" prefix letter,
 * decoded from packed 32-bit values, and raises change notifications. Equals, == and != compare
 * all six parts, and ToString formats them for display.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace RTLSStart.Classes
{
    public class VersionClass : PropertyChangedBase
    {
        #region Private Fields

        /// <summary>
        /// "P" when bit 31 of the packed value is set, otherwise null.
        /// </summary>
        private string _prefixHigh;

        public string PrefixHigh
        {
            get => _prefixHigh;
            private set
            {
                if (_prefixHigh != value)
                {
                    _prefixHigh = value;
                    NotifyOfPropertyChange(nameof(PrefixHigh));
                }
            }
        }

        private string _prefixBuild;

        public string PrefixBuild
        {
            get => _prefixBuild;
            private set
            {
                if (_prefixBuild != value)
                {
                    _prefixBuild = value;
                    NotifyOfPropertyChange(nameof(PrefixBuild));
                }
            }
        }

        private byte _high;

        public byte High
        {
            get => _high;
            private set
            {
                if (_high != value)
                {
                    _high = value;
                    NotifyOfPropertyChange(nameof(High));
                }
            }
        }

        private byte _low;

        public byte Low
        {
            get => _low;
            private set
            {
                if (_low != value)
                {
                    _low = value;
                    NotifyOfPropertyChange(nameof(Low));
                }
            }
        }

        private ushort _sub;

        public ushort Sub
        {
            get => _sub;
            private set
            {
                if (_sub != value)
                {
                    _sub = value;
                    NotifyOfPropertyChange(nameof(Sub));
                }
            }
        }

        /// <summary>
        /// Keeps only the low 24 bits when decoded. The top byte of the raw build number becomes
        /// PrefixBuild instead.
        /// </summary>
        private uint? _build;

        public uint? Build
        {
            get => _build;
            set
            {
                if (_build != value)
                {
                    _build = value;
                    NotifyOfPropertyChange(nameof(Build));
                }
            }
        }
        #endregion Private Fields


        #region Constructors

        public VersionClass() { }

        /// <summary>
        /// Sets only the numbers. Both prefixes and Build stay null, so ToString shows just
        /// High.Low.Sub.
        /// </summary>
        public VersionClass(byte high, byte low, ushort sub)
        {
            High = high;
            Low = low;
            Sub = sub;
        }

        public VersionClass(UInt32 highLowSub) : this(highLowSub, null) { }

        public VersionClass(UInt32 highLowSub, uint? build)
        {
            Set(highLowSub, build);
        }
        #endregion Constructors

        /// <summary>
        /// Example: 0x81020003 with build 0x01000010 gives PrefixHigh "P", High 1 (0x81 with the
        /// top bit masked off), Low 2, Sub 3, PrefixBuild "P" and Build 16. With a null build, the
        /// lifted shifts and masks yield null, so PrefixBuild and Build are null.
        /// </summary>
        private void Set(UInt32 highLowSub, uint? build = null)
        {
            PrefixHigh = highLowSub >> 31 == 1 ? "P" : null;
            // A top byte of 1 maps to "P" and 2 maps to "H". Any other top byte leaves no prefix.
            PrefixBuild = (build >> 24) == 1 ? "P" : (build >> 24) == 2 ? "H" : null;
            High = (byte)((highLowSub >> 24) & 0x7f);
            Low = (byte)(highLowSub >> 16);
            Sub = (UInt16)highLowSub;
            Build = build & 0xffffff;
        }

        /// <summary>
        /// Decodes the same layout from separate parts: bit 0x80 of high gives the "P", and the
        /// build's top byte gives the "P" or "H".
        /// </summary>
        private void Set(byte high, byte low, ushort sub, uint? build)
        {
            PrefixHigh = ((high & 0x80) == 0x80) ? "P" : null;
            PrefixBuild = (build & 0xff000000) == 0x1000000 ? "P" : (build & 0xff000000) == 0x2000000 ? "H" : null;
            High = (byte)(high & 0x7f);
            Low = low;
            Sub = sub;
            Build = build & 0xffffff;
        }

        #region Overrides

        public override string ToString()
        {
            // For example, "P1.2.3 Build: P16". The build text appears only when Build has a
            // value.
            return $"{PrefixHigh}{High}.{Low}.{Sub}{(Build.HasValue ? $" Build: {PrefixBuild}{Build}" : null)}";
        }

        public override bool Equals(object obj)
        {
            // The prefixes compare without regard to case. A null prefix equals only another null
            // prefix.
            return obj is VersionClass other && High == other.High && Low == other.Low && Sub == other.Sub && Build == other.Build && string.Equals(PrefixHigh, other.PrefixHigh, StringComparison.InvariantCultureIgnoreCase) && string.Equals(PrefixBuild, other.PrefixBuild, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {             
            // Each field's hash is offset by a constant and multiplied together, so objects with
            // equal fields produce the same value.
            int hash = (-1521134295 + High.GetHashCode()) * (-1521134295 + Low.GetHashCode()) * (-1521134295 + Sub.GetHashCode()) * (-1521134295 + Build.GetHashCode()) * (-1521134295 + EqualityComparer<string>.Default.GetHashCode(PrefixHigh)) * (-1521134295 + EqualityComparer<string>.Default.GetHashCode(PrefixBuild));
            return -1344461069 * hash;
        }
        #endregion Overrides

        #region Operator overrides
        public static bool operator ==(VersionClass left, VersionClass right)
        {
            // ReferenceEquals covers two nulls. A single null returns false, and only then is
            // Equals called.
            if (ReferenceEquals(left, right)) return true;
            if (left is null) return false;
            if (right is null) return false;
            return left.Equals(right);
        }

        public static bool operator !=(VersionClass left, VersionClass right)
        {
            return !(left == right);
        }
        #endregion Operator overrides
    }
}
