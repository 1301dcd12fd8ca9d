namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Field group of an account configuration (AccountConfig.Groups); nothing reads its members.
    /// </summary>
    public class SchemaGroup
    {
    }
}
