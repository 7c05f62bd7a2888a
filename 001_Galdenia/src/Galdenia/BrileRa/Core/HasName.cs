using System;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Used to indicate objects that have a name
    /// </summary>
    public interface HasName
    {
        /// <summary>
        /// Object name
        /// </summary>
        String Name { get; }
        /// <summary>
        /// Text for display, which may differ from Name.
        /// </summary>
        String DisplayName { get; }
    }
}
