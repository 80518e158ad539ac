using Microsoft.Extensions.Configuration;

namespace Butterfly.Common
{
    public static class Extensions
    {
        /// <summary>
        /// A missing section binds nothing, so T keeps its defaults.
        /// </summary>
        public static T BindOptions<T>(this IConfigurationSection section) where T : new()
        {
            var options = new T();
            section.Bind(options);
            return options;
        }
    }
}
