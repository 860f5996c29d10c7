// Stand-in for the Prime31 plugin namespaces that the game imports but takes nothing from (P31, P31.UtilScripts, P31RestKit,
// e2.P31.APITailorUnity). Written for this project, not Prime31's code: each holds one internal placeholder so `using` compiles.
namespace P31
{
    internal static class NamespacePlaceholder { }
}

namespace P31.UtilScripts
{
    internal static class NamespacePlaceholder { }
}

namespace P31RestKit
{
    internal static class NamespacePlaceholder { }
}

namespace e2.P31.APITailorUnity
{
    internal static class NamespacePlaceholder { }
}
