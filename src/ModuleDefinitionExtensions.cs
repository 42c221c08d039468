/*
 * LINQ helpers over module definitions. One keeps the definitions whose tags contain a given tag.
 * The other builds each definition's property group and drops null results. Both are deferred, so
 * GetTags and CreateProperties run only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    internal static class ModuleDefinitionExtensions
    {
        public static IEnumerable<ModuleDefinition> FilterByTag(this IEnumerable<ModuleDefinition> moduleDefinitions, string tag)
        {
            return moduleDefinitions.Where(x => x.GetTags().Contains(tag));
        }

        public static IEnumerable<PropertyItem> CreateSupportedPropertyItems(this IEnumerable<ModuleDefinition> moduleDefinitions, ModuleDefinitionParams moduleDefinitionParams)
        {
            return moduleDefinitions.Select(x => x.CreateProperties(moduleDefinitionParams)).Where(x => x != null);
        }
    }
}
