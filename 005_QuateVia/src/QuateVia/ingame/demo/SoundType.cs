/*
 * Kinds of demo sounds. The join demo passes a trial sound as the sound queue's allowed length,
 * so a trial sound may wait behind one other sound, as a queued sound does by default.
 */
namespace QuateVia.ingame.demo
{
	public enum SoundType
	{
		SOUND_TYPE_TRIAL = 2,
	}
}
