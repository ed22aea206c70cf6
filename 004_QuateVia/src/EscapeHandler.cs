/*
 * Handler registered with GInput.OnEscapePressedEvent. Handlers are asked newest first when
 * Escape is pressed; returning true marks the key as handled and stops the older ones.
 */
public delegate bool EscapeHandler();
