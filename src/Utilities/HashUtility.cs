namespace GallaRix.Utilities
{
    internal class HashUtility
    {
        public static string GetFileHash(string path)
        {
            return "";
        }
    }
}
