/*
 * Gives each of three namespaces an empty internal static class as its only member.
 */
namespace com.pix.loneWolf.rest
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Gui.Popups
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Assets.Scripts.Content
{
	internal static class NamespacePlaceholder
	{
	}
}
