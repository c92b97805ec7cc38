// Stand-ins for the LeotiaSDK and Rensavel.GestorDeArchivos namespaces: Jukebox.cs names them and calls
// nothing from them, so each holds one empty type only so that the namespace exists.
namespace LeotiaSDK
{
    public static class LeotiaSDKStandIn
    {
    }
}

namespace Rensavel.GestorDeArchivos
{
    public static class GestorDeArchivosStandIn
    {
    }
}
