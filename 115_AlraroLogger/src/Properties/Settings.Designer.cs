namespace Alraro.Logger.Properties
{
    class Settings
    {
        public class Default
        {

            /// <summary>
            /// The default configuration file.
            /// </summary>
            public static readonly string ConfigFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "AlraroLogger.config.xml");
        }
    }
}
