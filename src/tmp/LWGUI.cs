/*
 * Declares the LWGUI and GameSpecific namespaces, each holding one empty internal class.
 */
namespace LWGUI
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace GameSpecific
{
	internal static class NamespacePlaceholder
	{
	}
}
