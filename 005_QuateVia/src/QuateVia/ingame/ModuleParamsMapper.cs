/*
 * Builds, once per process, a map from each module-parameter enum value to the value type declared
 * by its TemplateAttribute, and answers lookups from it. The static constructor scans
 * BaseModuleParams by reflection, then each game module's nested ModuleParams type.
 * GetExpectedType serves the result and throws for keys that were never mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static QuateVia.ingame.BaseTrialGame;

namespace QuateVia.ingame
{
    public class ModuleParamsMapper
    {
        static Dictionary<Enum, Type> knownTemplates;

        static ModuleParamsMapper()
        {
            knownTemplates = new Dictionary<Enum, Type>();

            // Enum members are public static fields, so this picks up every marked member and uses
            // its boxed value as the key. Keys from different enum types never collide even with
            // equal numbers, since enum equality also compares the type.
            knownTemplates.AddRange(typeof(BaseModuleParams).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                .Where(fieldInfo => Attribute.IsDefined(fieldInfo, typeof(TemplateAttribute)))
                .Select(fieldInfo => new { Value = (Enum)fieldInfo.GetValue(null), Template = (TemplateAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(TemplateAttribute)) })
                .ToDictionary(x => x.Value, x => x.Template.ValueType));

            foreach (var module in (IngameModule[])Enum.GetValues(typeof(IngameModule)))
            {
                if (module == IngameModule.None) continue;

                try
                {
                    var moduleType = ingame.IngameModuleFinder.GetGameModuleType(module);

                    // Modules without a nested ModuleParams type add nothing and are skipped
                    // silently.
                    var moduleParamsType = moduleType.GetNestedType("ModuleParams");
                    if (moduleParamsType == null) continue;

                    knownTemplates.AddRange(moduleParamsType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                        .Where(fieldInfo => Attribute.IsDefined(fieldInfo, typeof(TemplateAttribute)))
                        .Select(fieldInfo => new { Value = (Enum)fieldInfo.GetValue(null), Template = (TemplateAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(TemplateAttribute)) })
                        .ToDictionary(x => x.Value, x => x.Template.ValueType));
                }
                catch
                {
                    // Any exception for a module, such as a missing module type or a duplicate
                    // key, is logged here and the scan goes on to the next module.
                    UnityEngine.Debug.LogError(module + " not implemented");
                }
            }
        }

        public static Type GetExpectedType(Enum enumKey)
        {
            if (knownTemplates.ContainsKey(enumKey))
            {
                return knownTemplates[enumKey];
            }
            else
            {
                throw new Exception(enumKey + " not mapped - does the module class have ModuleParams enum with the Types specified with a template attribute?");
            }
        }
    }
}
