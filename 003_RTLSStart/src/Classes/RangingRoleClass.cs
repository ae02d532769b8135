/*
 * Pairs each tRangingRole value with a Key string taken from its ToString, so a role can be
 * displayed by name while keeping its underlying value.
 */
using System.Collections.Generic;
using RTLSLib;

namespace RTLSStart.Classes
{
    public class RangingRoleClass
    {
        public string Key { get; }
        public tRangingRole Value { get; }

        public RangingRoleClass(tRangingRole rangingRole)
        {
            Key = rangingRole.ToString();
            Value = rangingRole;
        }

        public static RangingRoleClass Anchor { get; } = new RangingRoleClass(tRangingRole.Anchor);
        public static RangingRoleClass Tag { get; } = new RangingRoleClass(tRangingRole.Tag);
        public static RangingRoleClass Listener { get; } = new RangingRoleClass(tRangingRole.Listener);
        public static RangingRoleClass Direct { get; } = new RangingRoleClass(tRangingRole.Direct);
        /// <summary>
        /// The list holds the same four shared instances as the static properties, in the order
        /// Anchor, Tag, Listener, Direct.
        /// </summary>
        public static List<RangingRoleClass> RangingRoles { get; } = new List<RangingRoleClass> {Anchor, Tag, Listener, Direct};
    }
}
