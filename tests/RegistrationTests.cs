/*
 * Finds every interface in the IAutoDIable assembly that extends IAutoDIable and has a concrete
 * class, and checks that each resolves from a scope of the fixture's provider.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Panda.Common;
using Xunit;

namespace Panda.Monitor.Tests
{
    public class RegistrationTests : IClassFixture<MonitorFixture>
    {
        private readonly MonitorFixture fixture;

        public RegistrationTests(MonitorFixture fixture) => this.fixture = fixture;

        [Fact]
        public void EveryServiceInterfaceWithAClassResolves()
        {
            var types = typeof(IAutoDIable).Assembly.GetTypes();
            // The two marker interfaces themselves are excluded, as are interfaces with no
            // non-abstract class. The Contains check after this keeps the loop from passing on an
            // empty list.
            var interfaces = types.Where(t => t.IsInterface && typeof(IAutoDIable).IsAssignableFrom(t) && t != typeof(IAutoDIable) && t != typeof(IScopedAutoDIable)
                && types.Any(c => c.IsClass && !c.IsAbstract && t.IsAssignableFrom(c))).ToList();
            Assert.Contains(typeof(Panda.Monitor.ApplicationCore.IDeviceService), interfaces);
            using var scope = fixture.Provider.CreateScope();
            foreach (var service in interfaces)
            {
                Assert.NotNull(scope.ServiceProvider.GetService(service));
            }
        }
    }
}
