/*
 * Counts the map's pet placement nodes so the game can report how many have been opened. One
 * instance is kept in a static field: Awake sets it, OnDestroy clears it only if it is still this
 * one, and Instance adds the component to the level selector's object on first use. Nodes add and
 * remove themselves through the register calls.
 */
namespace QuateVia.pets
{
  using System.Collections.Generic;
  using UnityEngine;

  public class PetState : MonoBehaviour
  {
    private static PetState _instance;

    private List<adventuremap.MapPetNode> petPlacements = new List<adventuremap.MapPetNode>();

    public int TotalPetPlacements => petPlacements.Count;
    /// <summary>
    /// The found-pets count, taken as the number of registered nodes whose IsOpened is true.
    /// </summary>
    public int UsedPetPlacements => petPlacements.CountHowMany(p => p.IsOpened);
    public static bool HasInstance => _instance != null;
    public static PetState Instance
    {
      get
      {
        if(_instance == null)
        {
          if (adventuremap.AdventureMapLevelSelector.HasInstance == false)
          {
            Debug.LogError("AdventureMapLevelSelector instance is needed for PetState!");
            return null;
          }

          _instance = adventuremap.AdventureMapLevelSelector.Instance.gameObject.AddOrGetComponent<PetState>();
        }

        return _instance;
      }
    }

    private void Awake()
    {
      _instance = this;
    }

    private void OnDestroy()
    {
      if (_instance == this)
      {
        _instance = null;
      }
    }

    public void RegisterPetNode(adventuremap.MapPetNode node)
    {
      // A node registered twice would be counted twice in both totals, so repeats are refused with
      // a logged error.
      if(petPlacements.Contains(node))
      {
        Debug.LogError($"Pet placement {node.gameObject.name} already registered!", node.gameObject);
        return;
      }

      petPlacements.Add(node);
    }

    public void UnregisterPetNode(adventuremap.MapPetNode node)
    {
      petPlacements.Remove(node);
    }
  }
}
