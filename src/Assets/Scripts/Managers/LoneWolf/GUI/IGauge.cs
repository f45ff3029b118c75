/// <summary>
/// Gauge that can be set to a fill value and enabled or disabled.
/// </summary>
public interface IGauge
{
	void SetFilled(float value);
	void SetEnabled(bool enabled);
}
