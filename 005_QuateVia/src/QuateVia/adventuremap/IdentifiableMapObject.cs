/*
 * Pairs a map object with its type. IsDynamic depends on enum order: every type at or after
 * DYNAMIC_AREA_OBJECT_NODE counts as dynamic, so reordering MapObjectType changes the result.
 */
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
  using player;
  using serialization;
  using System;

  [Serializable]
  public struct IdentifiableObjectInfo
  {
    public MapObjectType mapObjectType;
    public IdentifiableMapObject identifiableObject;

    public bool IsDynamic => mapObjectType >= MapObjectType.DYNAMIC_AREA_OBJECT_NODE;

    public IdentifiableObjectInfo(MapObjectType mapObjectType, IdentifiableMapObject identifiableObject)
    {
      this.mapObjectType = mapObjectType;
      this.identifiableObject = identifiableObject;
    }
  }
}
