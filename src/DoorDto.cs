namespace Panda.Monitor.ApplicationCore
{
    // Door-access types of IDoorService, which nothing in this program implements or calls; they
    // carry no members.

    /// <summary>
    /// 门禁列表项 (base of DoorDetailResult)
    /// </summary>
    public class DoorListResult
    {
    }

    /// <summary>
    /// ISC 门禁点
    /// </summary>
    public class ISCDoorInfo
    {
    }

    /// <summary>
    /// ISC 门禁状态
    /// </summary>
    public class StatusData
    {
    }
}

namespace Panda.Monitor.ApplicationCore.PandaAcs
{
    /// <summary>
    /// ISC 门禁出入记录
    /// </summary>
    public class HKISC_AccessListResult
    {
    }
}
