using Panda.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Service for predictions: chart values, device filtering and prediction curves.
    /// </summary>
    public interface IPredictionService : IScopedAutoDIable
    {
        /// <summary>
        ///  预测图表值
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        Task<PredictIntelligent> GetIntelligentPredict(Q_Predict q);

        /// <summary>
        ///  实时筛选设备
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="sensorName"></param>
        /// <returns></returns>
        Task<IEnumerable<RealDeviceM>> GetRealDeviceList(string deviceType, string sensorName,int userId,bool userAccess,string deviceName,string status);

        /// <summary>
        ///  预测曲线筛选设备
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        Task<List<PredictDto>> GetPredictCurve(Q_PredictCurve q);
    }
}
