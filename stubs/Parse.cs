// Stand-in for the Parse SDK: nothing of it is called, the namespace that the scripts import is enough.
namespace Parse
{
    internal static class ParseSdk
    {
    }
}
