/*
 * Requires a read-only name and a separate display name.
 */
using System;

namespace Galdenia.Installerlibs
{
    public interface HasName
    {
        String Name { get;}

        string DisplayName { get;}
    }
}
