/*
 * Reads the SDK assembly's version once, at type initialization, for the user-agent string.
 */
using System.Reflection;

namespace ClientNetworking
{
    public static class ClientSdkVersion
    {
        public static readonly string AssemblyVersion = Assembly.GetAssembly(typeof(ClientSdkVersion)).GetName().Version.ToString();
    }
}
