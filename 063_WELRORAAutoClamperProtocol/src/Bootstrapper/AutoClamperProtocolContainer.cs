/*
 * Sets up the dependency container for the auto clamper protocol. The service, its event handler
 * and a binary codec are each registered as a single instance against their interface. The builder
 * is returned unbuilt, so the caller finishes it.
 */
using WELRORA.AutoClamperProtocol.Services;
using WELRORA.Communication.Protocol;
using WELRORA.Communication.Protocol.Codecs;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.AutoClamperProtocol.Bootstrapper
{
  internal class AutoClamperProtocolContainer
  {
    public GenericContainerBuilder Bootstrap()
    {
      GenericContainerBuilder builder = new GenericContainerBuilder();

      builder.RegisterSingleInstanceService<AutoClamperProtocolService, IAutoClamperProtocolService>();
      builder.RegisterSingleInstanceService<AutoClamperProtocolEventHandler, IAutoClamperProtocolEventHandler>();

      builder.RegisterSingleInstanceService<BinaryProtocolCodec, IProtocolCodec>();

      return builder;
    }
  }
}
