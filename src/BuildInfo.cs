/*
 * Asset holding a build timestamp as a DateTime tick count.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BuildInfoObj", menuName = "FURY - BuildInfo Object", order = 2)]
public class BuildInfo : ScriptableObject
{
    public long buildTimeStampDateTimeTicks;
}
