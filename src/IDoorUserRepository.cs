/*
 * Repository contract for door-user entities: save one entity, or delete by a single codes string.
 */
using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public interface IDoorUserRepository : IBaseRepository<DoorUserEntity>, IScopedAutoDIable
    {
        Task SaveDoorUserAsync(DoorUserEntity param);

        Task DeleteDoorUserByCodes(string codes);
    }
}
