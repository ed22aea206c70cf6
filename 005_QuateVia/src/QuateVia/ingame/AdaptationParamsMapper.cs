/*
 * A static constructor builds, once, a table from each adaptation parameter enum value to the
 * value type given by its Template attribute. It fills the table by reflecting over the nested
 * AdaptationParams type of every adaptation class. GetExpectedType only reads that table and
 * throws for keys that are not mapped.
 */
using QuateVia.adaptation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Can be used to get expected type of adaptation parameter based on enumkey
    /// </summary>
    public class AdaptationParamsMapper
    {
        static Dictionary<Enum, Type> knownTemplates;
        static AdaptationParamsMapper()
        {
            knownTemplates = new Dictionary<Enum, Type>();

            foreach (AdaptationType t in Enum.GetValues(typeof(AdaptationType)))
            {
                // NONE is skipped and gets no class lookup.
                if (t == AdaptationType.NONE)
                {
                    continue;
                }
                // Any failure for one adaptation type is logged as a warning, and that type adds
                // no entries; the other types are still mapped.
                try
                {
                    Type adaptationType = AdaptationFinder.GetAdaptationClass(t);
                    Type enumkeys = adaptationType.GetNestedType("AdaptationParams");

                    if (enumkeys == null)
                    {
                        continue;
                    }


                    // Only public static fields carrying TemplateAttribute are mapped, each value
                    // keyed to the attribute's ValueType.
                    knownTemplates.AddRange(enumkeys
                        .GetFields(BindingFlags.Static | BindingFlags.Public) // fields from adaptation
                        .Where(fieldInfo => Attribute.IsDefined(fieldInfo, typeof(TemplateAttribute))) // excluding serializer help fields
                        .Select(fieldInfo => new { Value = (Enum) fieldInfo.GetValue(null), Template = (TemplateAttribute) Attribute.GetCustomAttribute(fieldInfo, typeof(TemplateAttribute))})
                        .ToDictionary(x => x.Value, x => x.Template.ValueType)
                    );




                }
                catch
                {
                    Debug.LogWarning("Adaptation type " + t + " not implemented");
                }
            }
        }

        /// <summary>
        /// Boxed enum keys compare by both type and value, so the same number from a different enum
        /// type does not match.
        /// </summary>
        public static Type GetExpectedType(Enum enumKey)
        {
            // known due to expected type?
            if (knownTemplates.ContainsKey(enumKey))
            {
                return knownTemplates[enumKey];
            }

            throw new Exception(enumKey + " not mapped - does the adaptation class have AdaptationParams enum with the Types specified with a template attribute?");
        }

    }

}
