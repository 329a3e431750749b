using System;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Display name and description of an attributed class or member.
    /// </summary>
    public abstract class MemberAttribute : Attribute
    {
        /// <summary>
        /// Name shown for the member; used when sorting.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Longer description of the member.
        /// </summary>
        public string Description { get; set; }
    }
}
