/*
 * Editor context-menu hooks that call LevelInstructions.ShowInstructions with text only, sounds
 * only, or both; the last uses a long two-paragraph text to exercise layout.
 */
using QuateVia;
using QuateVia.ingame;
using UnityEngine;

public class InstructionsTest : MonoBehaviour
{
    public LevelInstructions levelInstructions;

    public AudioClip[] testSounds;

    [ContextMenu("TestText")]
    void TestText() { levelInstructions.ShowInstructions("Testing text!", null); }

    [ContextMenu("TestSound")]
    void TestSound() { levelInstructions.ShowInstructions(null, testSounds); }

    [ContextMenu("TestBoth")]
    void TestBoth() { levelInstructions.ShowInstructions("Climb the correct ladder. Enter. This is actually longer text than usual. Does it still work alright?\n\nMaybe it does?", testSounds); }
}
