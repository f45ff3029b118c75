/// <summary>
/// A typed weak reference: Target is the referenced object, or null once it has been collected.
/// An object converts to a weak reference to itself.
/// </summary>
public class WeakReference<T> where T : class
{
    private readonly System.WeakReference reference;

    public WeakReference(T target)
    {
        reference = new System.WeakReference(target);
    }

    public T Target
    {
        get { return (T)reference.Target; }
    }

    public static implicit operator WeakReference<T>(T target)
    {
        return new WeakReference<T>(target);
    }
}
