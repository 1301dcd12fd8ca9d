// Namespaces that files import but take nothing from. They are declared here, empty, so that
// the imports resolve; an empty namespace of another assembly would not be seen.

namespace Panda.Common.RemotingAPI
{
}

namespace Panda.Common.PLCNetComm
{
}

namespace Panda.Common.Auth.LoginModule.Entity
{
}

namespace Panda.Common.Logger
{
}

namespace Panda.Common.FileUploadRequest
{
}

namespace Panda.BackendPermissions
{
}

namespace Panda.BackendPermissions.Infrastructure
{
}

namespace Panda.BackendPermissions.ApplicationCore.Managers
{
}

namespace Panda.BackendPermissions.ApplicationCore.Entities
{
}

namespace Panda.BackendPermissions.ApplicationCore.Dtos
{
}

namespace Panda.RedisService.RedisCore
{
}

namespace Panda.Tool.IndicatorCalculationTool
{
}

namespace Panda.Tool.IndicatorCache
{
}

namespace Panda.Monitor.EFCore.StateMonitor
{
}

namespace Panda.Monitor.EFCore.GIS
{
}

namespace Panda.Monitor.Core.Entity
{
}

namespace Panda.Consts.Consts
{
}

namespace Gridify.EntityFramework
{
}

namespace Spire.Additions.Xps.Schema.ColorProfile
{
}

namespace Panda.Monitor.ApplicationCore.SubEntiry
{
}

namespace Panda.Monitor.ApplicationCore.Socket
{
}

namespace Panda.Monitor.ApplicationCore.PandaInterface
{
}

namespace Panda.Monitor.ApplicationCore.DTO
{
}
