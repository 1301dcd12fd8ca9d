namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// User entry of the mobile user list (GetUserList4App.userList); nothing reads its members.
    /// </summary>
    public class UserItem
    {
    }
}
