namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// The user of a FLOW_USER_ROLE row (Flow_User_Role.User); nothing reads its members.
    /// </summary>
    public class Flow_Users
    {
    }
}
