namespace DalteVik.Helper
{
    /// <summary>
    /// The Windows services that ServiceStatus reports on.
    /// </summary>
    public enum BeakService
    {
        Invalid,
        Socket,
        Listener
    }
}
