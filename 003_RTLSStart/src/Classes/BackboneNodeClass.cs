/*
 * Holds an 8-byte MAC64 address in two forms: Key, a display string, and Value, a tMAC64 of bytes.
 * It also carries an optional backbone node state that is fixed at construction. Both SetValue
 * overloads update Key and Value together and raise change notifications for each. On null or
 * unparseable input they return false and leave both unchanged.
 */
using Caliburn.Micro;
using RTLSLib;
using System;
using System.Text.RegularExpressions;

namespace RTLSStart.Classes
{
    public class BackboneNodeClass : PropertyChangedBase
    {
        /// <summary>
        /// Matches eight hex pairs, each optionally followed by one space, colon, dot or hyphen, so
        /// mixed separators pass. The pattern is anchored at both ends, so any extra character
        /// fails, e.g. "0011223344556677" matches but "00-11-22" does not.
        /// </summary>
        private const string _regexMAC64Pattern = @"^([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})$";

        public string Key { get; private set; }
        public tMAC64 Value { get; private set; }
        public tBackboneNodeState? BackboneNodeState { get; }

        public BackboneNodeClass(tBackboneNodeState? backboneNodeState)
        {
            Key = "00-00-00-00-00-00-00-00";
            Value = new tMAC64();
            BackboneNodeState = backboneNodeState;
        }

        public bool SetValue(string mac64)
        {
            if (mac64 != null)
            {
                var match = Regex.Match(mac64, _regexMAC64Pattern);
                if (match.Success)
                {
                    // Key stores the caller's text as typed, so "aa:bb:..." and "AA-BB-..." give
                    // different Keys for the same bytes.
                    Key = mac64;
                    var valueArray = new byte[8] { byte.Parse(match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber),
                         byte.Parse(match.Groups[2].Value, System.Globalization.NumberStyles.HexNumber),
                         byte.Parse(match.Groups[3].Value, System.Globalization.NumberStyles.HexNumber),
                         byte.Parse(match.Groups[4].Value, System.Globalization.NumberStyles.HexNumber),
                         byte.Parse(match.Groups[5].Value, System.Globalization.NumberStyles.HexNumber),
                         byte.Parse(match.Groups[6].Value, System.Globalization.NumberStyles.HexNumber),
                         byte.Parse(match.Groups[7].Value, System.Globalization.NumberStyles.HexNumber),
                         byte.Parse(match.Groups[8].Value, System.Globalization.NumberStyles.HexNumber) };
                    // The parsed bytes go into the existing Value's array instead of replacing
                    // Value, so rgubMAC64 must hold at least 8 bytes. Value's reference stays the
                    // same, yet its change is still announced.
                    Array.Copy(valueArray, Value.rgubMAC64, valueArray.Length);
                    NotifyOfPropertyChange(() => Key);
                    NotifyOfPropertyChange(() => Value);
                    return true;
                }
                else return false;
            }
            else return false;
        }

        public bool SetValue(tMAC64 mac64)
        {
            if (mac64 != null)
            {
                Key = mac64.ToString("-");
                // Value is built from the argument's bytes rather than being set to the argument
                // object itself.
                Value = new tMAC64(mac64.rgubMAC64);
                NotifyOfPropertyChange(() => Key);
                NotifyOfPropertyChange(() => Value);
                return true;
            }
            else return false;
        }
    }
}
