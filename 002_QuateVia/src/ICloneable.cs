/*
 * Declares a global-namespace interface whose single Clone method returns object.
 */
using System;

public interface ICloneable
{
    object Clone();
}
