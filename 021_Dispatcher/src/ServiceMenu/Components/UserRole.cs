namespace Dispatcher.ServiceMenu.Components
{
    /// <summary>
    /// Roles of the service menu users (User.UserRoleId), named in the sign-in log.
    /// </summary>
    public enum UserRole
    {
        Administrator = 1,
        Engineer = 2,
        Collector = 3
    }
}
