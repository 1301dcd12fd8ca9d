using System.Linq;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Tests
{
    /// <summary>Jobs J1–J12: device data.</summary>
    public class DeviceDataTests : IClassFixture<MonitorFixture>
    {
        private readonly MonitorFixture fixture;

        public DeviceDataTests(MonitorFixture fixture) => this.fixture = fixture;

        [Fact]
        public async Task J1_DeviceTreeListsTheDevicesOfAType()
        {
            await fixture.AddDeviceType("二供泵房", new[] { "出水压力" }, new[] { "BF001", "BF002" });
            var tree = await fixture.Get<IDeviceService>().DeviceTree(new Q_DeviceTree { DeviceTypes = "二供泵房", pageIndex = 1, pageSize = 20 });
            var node = Assert.Single(tree.list);
            Assert.Equal("二供泵房", node.DeviceType);
            Assert.Equal(new[] { "BF001", "BF002" }, node.DeviceList.Select(d => d.Code).OrderBy(c => c));
        }
    }
}
