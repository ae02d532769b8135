/*
 * Wraps the three LED output modes as shared objects, each pairing an enum value with its member
 * name, and exposes them in one read-only list in the order Off, On, Auto.
 */
using System.Collections.Generic;
using Caliburn.Micro;
// ReSharper disable InconsistentNaming

namespace RTLSStart.Classes
    {
    internal class LEDOutputFunctionClass : PropertyChangedBase
        {
        internal enum EnumLEDOutputFunctions : int
            {
            Off = 0,
            On = 1,
            Auto = 2,
            }


        /// <summary>
        /// The class has no Equals override, so instances compare by reference. Use these shared
        /// instances, because a newly constructed one never equals an entry of LEDOutputFunctions.
        /// </summary>
        public static LEDOutputFunctionClass LEDOutputFunctionOff { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunctions.Off);
        public static LEDOutputFunctionClass LEDOutputFunctionOn { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunctions.On);
        public static LEDOutputFunctionClass LEDOutputFunctionAuto { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunctions.Auto);

        /// <summary>
        /// Static initializers run in textual order, so the three properties above are already set
        /// when this list reads them.
        /// </summary>
        public static IReadOnlyList<LEDOutputFunctionClass> LEDOutputFunctions { get; } = new List<LEDOutputFunctionClass>
                                                                                              {
                                                                                              LEDOutputFunctionOff,
                                                                                              LEDOutputFunctionOn,
                                                                                              LEDOutputFunctionAuto
                                                                                              };
        public string Key { get; }
        public EnumLEDOutputFunctions Value { get; }


        public LEDOutputFunctionClass(EnumLEDOutputFunctions ledOutputFunction)
            {
            // Key is the enum member name, for example "Auto" for value 2.
            Key = ledOutputFunction.ToString();
            Value = ledOutputFunction;
            }
        }
    }
