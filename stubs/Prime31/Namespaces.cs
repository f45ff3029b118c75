// Stand-in for the Prime31 namespaces that the game imports but takes nothing from (P31, P31.UI, P31RestKit, P31SerializedData).
namespace P31
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace P31.UI
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace P31RestKit
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace P31SerializedData
{
    internal static class NamespacePlaceholder
    {
    }
}
