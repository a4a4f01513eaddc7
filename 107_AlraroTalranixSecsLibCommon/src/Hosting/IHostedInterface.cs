namespace Alraro.Hosting.Interface
{
  /// <summary>
  /// Marks an interface that a hosting application hands between plug-in and main application
  /// (the communication settings, the equipment configuration, the GEM controller).
  /// </summary>
  public interface IHostedInterface
  {
  }
}
