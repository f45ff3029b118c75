// Stand-in for Unity's UnityEngine.Assertions namespace (Unity itself is absent): the game only names the namespace.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition)
                Debug.LogError("Assertion failed" + (message != null ? ": " + message : ""));
        }
    }
}
