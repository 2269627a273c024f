using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace RenlaVan.Utilities.Configuration
{
    //===========================================================================
    public static class ConfigurationJsonSerializer
    {

        //-----------------------------------------------------------------------
        /// <summary>
        /// Loads the configuration object from the JSON file.
        /// </summary>
        /// <typeparam name="T">Type of the object configuration for serialization.</typeparam>
        /// <param name="fileName">JSON configuration file name.</param>
        /// <returns>The instance of the configurtion object.</returns>
        public static T Load<T> ( string fileName ) where T : class, new()
        {
            // Any JSON property with no matching member makes loading throw, so a mistyped setting
            // is reported instead of silently dropped. A missing file also throws here.
            return JsonConvert.DeserializeObject<T>( File.ReadAllText( fileName ), new JsonSerializerSettings()
            {
                MissingMemberHandling = MissingMemberHandling.Error
            } );
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Saves the specified configuration object to the specified file file.
        /// </summary>
        /// <typeparam name="T">Type of the object configuration for serialization.</typeparam>
        /// <param name="configuration">Object configuration reference to be serialized.</param>
        /// <param name="fileName">JSON file name.</param>
        /// <returns>True - if serialization was successful. False - otherwise.</returns>
        public static bool Save<T> ( this T configuration, string fileName ) where T : class, new()
        {
            bool result = true;

            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                // Enums are written as their names rather than numbers, which the loader still
                // reads back.
                settings.Converters.Add( new StringEnumConverter() );

                File.WriteAllText( fileName, JsonConvert.SerializeObject( configuration, Formatting.Indented, settings ) );
            }
            catch { result = false; }

            return result;
        }

    }
}
