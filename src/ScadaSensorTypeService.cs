/*
 * Passes sensor type lookups straight to the injected repository. A null id is forwarded
 * unchanged, so its meaning is decided there.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public class ScadaSensorTypeService:IScadaSensorTypeService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// Set once by the constructor, though the field is not readonly.
        /// </summary>
        private IScadaSensorTypeRepository scadaSensorTypeRepository;
        
        public ScadaSensorTypeService(IScadaSensorTypeRepository scadaSensorTypeRepository)
        {
            this.scadaSensorTypeRepository=scadaSensorTypeRepository;
        }
        public async Task<IEnumerable<ScadaSensorType>> GetSensorTypeListAsync(int ? id)
        {
            return await scadaSensorTypeRepository.QuerySensorTypeListAsync(id);
        }
    }
}
