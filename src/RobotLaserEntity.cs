/*
 * Marks a robot's laser; all of its behaviour comes from BaseLaserEntity.
 */
using UnityEngine;

public class RobotLaserEntity : BaseLaserEntity
{
}
