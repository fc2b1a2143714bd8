namespace WAFramework.Configurations
{
    /// <summary>
    /// Where the framework's configurations live; only the namespace is used by the layout editor.
    /// </summary>
    internal static class ConfigurationPaths
    {
    }
}
