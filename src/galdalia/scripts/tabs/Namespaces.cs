namespace Assets.Scripts.Content
{
	internal static class NamespacePlaceholder
	{
	}
}
