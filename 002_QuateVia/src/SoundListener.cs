/*
 * Global callback type that receives a QueuedSound and returns nothing.
 */
using QuateVia.sound;

public delegate void SoundListener(QueuedSound sound);
