/*
 * Adds a Clone extension returning a protocol object's ShallowCopy, typed as itself.
 */
using SYRIVO.Network.ProBase;


public static class ProtocolBaseTool
{
    public static V Clone<V>(this V v) where V:ProtocolBase
    {
        return v.ShallowCopy<V>();
    }
}
