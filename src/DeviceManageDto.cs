namespace Panda.Monitor.ApplicationCore
{
    // Rows of the IDeviceManageService members that nothing in this program calls; they carry no
    // members.

    /// <summary>
    /// 异常设备
    /// </summary>
    public class AbnormalDevice
    {
    }

    /// <summary>
    /// 字段取值
    /// </summary>
    public class FieldValues
    {
    }

    /// <summary>
    /// 基础设备列表项
    /// </summary>
    public class DeviceManageModel
    {
    }

    /// <summary>
    /// 基础设备详细信息
    /// </summary>
    public class DeviceDetailInfo
    {
    }
}
