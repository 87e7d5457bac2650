/*
 * Lists lifecycle stages as fixed integer codes, from Startup at zero to Shutdown at four.
 */
namespace DalteVik.VelmeDex
{
    public enum Activity
    {
        Startup = 0,
        Working = 1,
        Polling = 2,
        Waiting = 3,
        Shutdown = 4
    }
}
