namespace SecurityService
{
    /// <summary>
    /// The security manager that can be handed to AlarmManagerImpl; nothing here calls it yet.
    /// </summary>
    public interface ISecurityManager
    {
    }
}
