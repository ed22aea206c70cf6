/*
 * Stores which pet card the player has and saves it. One frame after starting, if that card is the
 * player's current pet, the instance tells its behaviour to follow the avatar. Awake and OnDestroy
 * keep the static Instance pointing at the live object.
 */
namespace QuateVia.pets
{
  using System.Collections;
  using UnityEngine;
  using System.IO;
  using adventuremap.serialization;

  public class PlayerPet : SaveableScript
  {
    public int PetCardID { get; set; }
    
    public static PlayerPet Instance { get; private set; }
    public static bool HasInstance => Instance != null;

    [SerializeField] private BasePetBehaviour petBehaviour;

    private void Awake()
    {
      Instance = this;
    }

    private IEnumerator Start()
    {
      // Some time to wait for avatar navigator event listening and PetCardID load.
      yield return null;

      if(PlayerPets.CurrentPlayerPetID == PetCardID) // If it isn't, this PlayerPet will probably be destroyed anyhow later on.
      {
        if(petBehaviour != null)
          petBehaviour.FollowAvatar();
      }
    }

    private void OnDestroy()
    {
      if(Instance == this)
      {
        Instance = null;
      }
    }

    public override byte[] SerializeBytes()
    {
      using (var memoryStream = new MemoryStream())
      {
        using (BinaryWriter bw = new BinaryWriter(memoryStream))
        {
          // The saved data is one byte of 0 followed by a 32-bit card ID. DeserializeBytes reads
          // in the same order, so both methods must change together.
          bw.Write((byte)0);
          bw.Write(PetCardID);
        }
        return memoryStream.ToArray();
      }
    }

    public override void DeserializeBytes(byte[] bytes)
    {
      using (var memoryStream = new MemoryStream(bytes))
      using (BinaryReader br = new BinaryReader(memoryStream))
      {
        // The leading byte is read and thrown away. Data shorter than five bytes makes
        // BinaryReader throw EndOfStreamException.
        br.ReadByte();
        PetCardID = br.ReadInt32();
      }
    }
  }
}
