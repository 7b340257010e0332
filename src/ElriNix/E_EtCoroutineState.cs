/*
 * Lists three states: running, paused and done; Running is the default, as value zero.
 */
namespace ElriNix
{
    public enum E_EtCoroutineState
    {
        Running,
        Paused,
        Done
    }
}
