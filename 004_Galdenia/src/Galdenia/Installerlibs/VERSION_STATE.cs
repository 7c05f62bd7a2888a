namespace Galdenia.Installerlibs
{
    // This tells the version state of the selected package ...

    public enum VERSION_STATE
    {
        /// <summary>
        /// Install status of a package version, including the actions planned for it.
        /// </summary>
        NOT_INSTALLED,
        INSTALLED,
        WILL_REMOVE,
        WILL_INSTALL,
        PARTIAL_INSTALL
    }
}
