/// <summary>
/// Blend modes MULTIPLY, ADD and SET, numbered 0 to 2 by order.
/// </summary>
public enum LWBlendMode
{
	MULTIPLY,
	ADD,
	SET
}
