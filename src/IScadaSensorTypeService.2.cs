/*
 * Service contract exposing the ScadaSensorType list lookup by a nullable id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public interface IScadaSensorTypeService: IScopedAutoDIable
    {
        Task<IEnumerable<ScadaSensorType>> GetSensorTypeListAsync(int? id);
    }
}
