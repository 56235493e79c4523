// Stand-in for Ixtelin.Emily.Common's Singleton<T>: one instance of T for the process.
namespace Ixtelin.Emily.Common
{
    public static class Singleton<T> where T : new()
    {
        private static readonly System.Lazy<T> _instance = new System.Lazy<T>(() => new T());

        public static T Instance => _instance.Value;
    }
}
