// A placeholder for the Facebook SDK for Unity, not the SDK: CarPlayer.cs names the namespace in a
// using line and calls nothing from it.
namespace Facebook.Unity
{
    public static class FB
    {
    }
}
