namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Entry of the system dictionary (ICaseManageRepository.GetSysDictionary); nothing reads its
    /// members.
    /// </summary>
    public class DataDict
    {
    }
}
