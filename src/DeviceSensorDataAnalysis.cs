/*
 * Nested sensor status analysis result. Each device holds per-sensor models, and each model keeps
 * on and off time totals plus dated intervals with value, duration and status. All strings and
 * lists start empty rather than null.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{


	public class DeviceSensorDataAnalysis
	{
		public string DeviceCode { get; set; } = "";
		public string DeviceName { get; set; } = "";
		public List<SensorModel> SensorModel { get; set; } = new List<SensorModel>();
	}
	public class SensorModel
	{
		public string SensorName { get; set; } = "";
		public double OnTime { get; set; } = 0;
		public double OffTime { get; set; } = 0;
		public List<SensorValue> SensorValue { get; set; } = new List<SensorValue>();
	}

	public class SensorValue
	{
		public string DateFrom { get; set; } = "";
		public string DateTo { get; set; } = "";
		public double Value { get; set; } = 0;
		public double Time { get; set; } = 0;
		public double Status { get; set; }
	}
}
