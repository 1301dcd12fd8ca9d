namespace Panda.Monitor.ApplicationCore
{
    // Types of the 3-D model library (IModelService, IModelRepository). Nothing in this program
    // implements or calls those interfaces, so the types carry no members.

    /// <summary>
    /// 模型
    /// </summary>
    public class Model
    {
    }

    /// <summary>
    /// 模型上传
    /// </summary>
    public class ModelUpload
    {
    }

    /// <summary>
    /// 模型列表项
    /// </summary>
    public class ModelQueryDTO
    {
    }

    /// <summary>
    /// 模型导出项
    /// </summary>
    public class ExportModel
    {
    }

    /// <summary>
    /// 模型类型列表项
    /// </summary>
    public class ModelTypeDTO
    {
    }

    /// <summary>
    /// 模型列表
    /// </summary>
    public class ModelListDTO
    {
    }
}
