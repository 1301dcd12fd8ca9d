/*
 * One decimal sensor reading for a device code at a date.
 */
using System;

namespace Panda.Monitor.ApplicationCore
{
    public class HisD
    {
        public string deviceCode { get; set; }
        public DateTime date { get; set; }
        public decimal sensor { get; set; }
    }
}
