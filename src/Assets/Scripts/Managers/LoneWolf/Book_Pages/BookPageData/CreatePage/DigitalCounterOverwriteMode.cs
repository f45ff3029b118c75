/// <summary>
/// Three modes for overwriting a digital counter: SUBSTITUTE, SUM and SPAWN_NEW.
/// </summary>
public enum DigitalCounterOverwriteMode
{
	SUBSTITUTE,
	SUM,
	SPAWN_NEW
}
