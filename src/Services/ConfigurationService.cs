/*
 * Loads the app's configuration once, in the constructor. It reads the embedded resource
 * ObbeRa.appsettings.json and deserializes it into AppConfig, which is exposed through Config.
 */
using System.Reflection;
using System.Text.Json;

namespace ObbeRa.Services;

public class ConfigurationService
{
    public AppConfig Config { get; private set; }

    public ConfigurationService()
    {
        LoadConfiguration();
    }

    private void LoadConfiguration()
    {
        var assembly = Assembly.GetExecutingAssembly();

        string resourceName = $"ObbeRa.appsettings.json";

        // GetManifestResourceStream returns null when no resource has that name, and the
        // StreamReader constructor then throws.
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                var result = reader.ReadToEnd();

                Config = JsonSerializer.Deserialize<AppConfig>(result);
            }
        }
    }
}
