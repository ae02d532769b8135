using System;
using System.Collections.Generic;
using System.Linq;
using RTLSLib;

namespace RTLSStart.Classes
{
    /// <summary>
    /// Wraps a backbone role with a display key taken from the enum name, so lists can bind to Key
    /// and keep Value.
    /// </summary>
    public class BackboneRoleClass
    {
        public string Key { get; }
        public tBackboneRole Value { get; }

        public BackboneRoleClass(tBackboneRole backboneRole)
        {
            Key = backboneRole.ToString();
            Value = backboneRole;
        }

        /// <summary>
        /// One shared instance per role, in the enum's order; selections compare against these same
        /// objects.
        /// </summary>
        public static List<BackboneRoleClass> BackboneRoles { get; } = Enum.GetValues(typeof(tBackboneRole)).Cast<tBackboneRole>().Select(role => new BackboneRoleClass(role)).ToList();

        /// <summary>
        /// The role's name, as the scan export writes it.
        /// </summary>
        public override string ToString() => Key;
    }
}
