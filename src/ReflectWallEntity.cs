/*
 * Entity type that adds nothing to BaseEntity.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class ReflectWallEntity : BaseEntity
{
}
