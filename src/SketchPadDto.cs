namespace Panda.Monitor.ApplicationCore
{
    // Types of the drawing-board repository (ISketchPadRepository). Nothing in this program
    // implements or calls it, so the types carry no members.

    /// <summary>
    /// 画板列表项
    /// </summary>
    public class SketchPadQueryModel
    {
    }

    /// <summary>
    /// 画板点位详情
    /// </summary>
    public class SketchpadDetailListDTO
    {
    }

    /// <summary>
    /// 画板设备类型
    /// </summary>
    public class DeviceTypeDTO
    {
    }

    /// <summary>
    /// 画板保存
    /// </summary>
    public class SketchPadSaveDTO
    {
    }

    /// <summary>
    /// 画板导出项
    /// </summary>
    public class ExportSketchPadModel
    {
    }

    /// <summary>
    /// 画板缩略图
    /// </summary>
    public class SketchPadImage
    {
    }

    /// <summary>
    /// 画板配置
    /// </summary>
    public class SketchPadJson
    {
    }

    /// <summary>
    /// 画板管理数据
    /// </summary>
    public class SketchpadManageDataDto
    {
    }
}
