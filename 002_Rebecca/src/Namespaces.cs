/*
 * Namespaces that using directives of the program name but that hold none of the types the
 * program uses: BurnCommon (RemoveRPPage, RemovingRPPage), LogWriter (DiskManager; the log writer
 * of BurnLibrary is the class BurnLibrary.LogManager.LogWriter), Rebecca.Container
 * (RecoveryMediaInfoManager) and Rebecca.Managers.Logging (CreatingRecoveryMediaPage).
 * A namespace only exists for a using directive when a type is declared in it, so each holds one
 * empty internal class that nothing refers to.
 */
namespace BurnCommon
{
    /// <summary>
    /// Declares the namespace BurnCommon; it has no members.
    /// </summary>
    internal static class NamespaceAnchor { }
}

namespace LogWriter
{
    /// <summary>
    /// Declares the namespace LogWriter; it has no members.
    /// </summary>
    internal static class NamespaceAnchor { }
}

namespace Rebecca.Container
{
    /// <summary>
    /// Declares the namespace Rebecca.Container; it has no members.
    /// </summary>
    internal static class NamespaceAnchor { }
}

namespace Rebecca.Managers.Logging
{
    /// <summary>
    /// Declares the namespace Rebecca.Managers.Logging; it has no members.
    /// </summary>
    internal static class NamespaceAnchor { }
}
