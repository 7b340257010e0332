/*
 * Class grouping modes, None 0 through ByAddComponentMenu 3; a trailing comma is allowed.
 */
namespace SoltaVex.ThirdParty.TypeReferences {
    public enum ClassGrouping
    {
        None,
        ByNamespace,
        ByNamespaceFlat,
        ByAddComponentMenu,
    }
}
