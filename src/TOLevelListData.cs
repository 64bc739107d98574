/*
 * Component holding an array of levels in its serialized public field.
 */
using UnityEngine;

public class TOLevelListData : MonoBehaviour
{
    public TOLevelData[] levels;
}
