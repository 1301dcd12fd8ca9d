/*
 * Contract exposing a single async database upgrade operation.
 */
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public interface IDbUpdateService : IScopedAutoDIable
    {
        Task DataBaseUpgrade();
    }
}
