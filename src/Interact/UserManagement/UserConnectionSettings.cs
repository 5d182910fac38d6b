namespace Interact.UserManagement
{
    /// <summary>
    /// The name the user selector uses for the connection settings a player is started with.
    /// </summary>
    public class UserConnectionSettings : PlayerConnectionSettings
    {
    }
}
