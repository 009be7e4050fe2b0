/*
 * Player laser type; GuyEntity and OttoEntity tell it apart by type.
 */
using UnityEngine;

public class GuyLaserEntity : BaseLaserEntity
{
}
