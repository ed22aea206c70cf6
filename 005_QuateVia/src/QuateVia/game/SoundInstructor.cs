/*
 * Turns instruction identifiers into interface sounds from the shared resource list. The enum
 * value's name becomes the asset name. Each lookup returns null instead of failing when the value
 * is NullSound or no matching asset exists, and callers drop or replace these gaps.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.game
{
    /// <summary>
    /// Helper class for info on sounds to play to instruct user's actions
    /// </summary>
    public class SoundInstructor
    {
        public static Object GetInstruction(InstructionSound instructionSound)
        {
            if (instructionSound == InstructionSound.NullSound) return null;

            // For a member named X the path is "\sound\interface\X.ogg"; the existence check
            // returns null for a missing file before any load is attempted.
            string soundAssetPath = "\\sound\\interface\\" + instructionSound + ".ogg";
            if (!ResourceList.Instance.Exists(soundAssetPath)) return null;

            return ResourceList.Instance.GetResource(soundAssetPath, true);
        }

        public static List<AudioClip> CreateInstructionsClips(IList<InstructionSound> instructionSounds)
        {
            // Null or empty input throws, but a non-empty list whose sounds are all missing
            // returns an empty list, because clips that can't be found are skipped.
            if (instructionSounds == null || instructionSounds.Count <= 0) throw new System.ArgumentException("No arguments");

            List<AudioClip> clips = new List<AudioClip>();
            foreach (var instructionSound in instructionSounds)
            {

                AudioClip clip = CreateInstructionClip(instructionSound);
                if (clip != null) clips.Add(clip);
            }

            return clips;
        }
        public static AudioClip CreateInstructionClip(InstructionSound instructionSound)
        {
            var instruction = GetInstruction(instructionSound);

            // The as cast gives null when the resource found is not an AudioClip.
            if (instruction != null) return instruction as AudioClip;
            return null;
        }
        public static sound.RandomSound CreateInstruction(InstructionSound instructionSound)
        {
            if (instructionSound == InstructionSound.NullSound) return null;

            return ResourceList.Instance.GetRandomSound("sound\\interface\\", instructionSound.ToString());
        }
        public static AudioClip CreateInstructionClip(InstructionSound instructionSound, InstructionSound defaultSound)
        {
            var clip = CreateInstructionClip(instructionSound);
            // Falls back once; if the default sound is missing too, the result is null.
            if (clip == null) clip = CreateInstructionClip(defaultSound);

            return clip;
        }
    }
}
