/*
 * Declares a BaseEntity subclass with no members of its own.
 */
using UnityEngine;

public class BrickWallEntity : BaseEntity
{
}
