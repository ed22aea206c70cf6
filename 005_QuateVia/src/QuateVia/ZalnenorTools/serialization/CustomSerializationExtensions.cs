using System;
using QuateVia.GraphoTools.serialization;
using QuateVia.levelselector.map;
using Object = UnityEngine.Object;

namespace QuateVia.ZalnenorTools.serialization
{
    public static class CustomSerializationExtensions
    {
        /// <summary>
        /// Gets the corresponding class for the custom serialization type.
        /// NOTE: add cases when supporting new serialization types
        /// </summary>
        /// <param name="type">non-null type</param>
        public static Type GetClass(this CustomSerializationType type)
        {
            switch (type)
            {
                case CustomSerializationType.MAP_LEVEL_HISTORY:
                    return typeof(MapLevelProgress);
                case CustomSerializationType.GRID_COORDINATE:
                    return typeof(MapScreenGrid.Coordinate);
                default:
                    throw new NotImplementedException("CustomSerializationType " + type + " not supported");
            }
        }
    }
}
