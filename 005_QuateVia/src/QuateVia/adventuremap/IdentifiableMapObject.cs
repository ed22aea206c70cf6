/*
 * Pairs a map object with its type. IsDynamic is true only for Dynamic objects, never for the
 * deleted markers.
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

    public bool IsDynamic => mapObjectType == MapObjectType.Dynamic;

    public IdentifiableObjectInfo(MapObjectType mapObjectType, IdentifiableMapObject identifiableObject)
    {
      this.mapObjectType = mapObjectType;
      this.identifiableObject = identifiableObject;
    }
  }
}
