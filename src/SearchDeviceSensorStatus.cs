/*
 * Sensor status row for a device over an optional date span; value, time and status are nullable,
 * so missing data stays null.
 */
using System;

namespace Panda.Monitor.ApplicationCore
{
	public class SearchDeviceSensorStatus
	{
		public string DeviceName { get; set; }

		public string DeviceCode { get; set; }

		public DateTime? DateFrom { get; set; }

		public DateTime? DateTo { get; set; }

		public string SensorName { get; set; }
		public float? Value { get; set; }
		public int? Time { get; set; }

		public float? Status { get; set; }

	}
}
