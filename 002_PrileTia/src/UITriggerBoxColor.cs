/*
 * Holds the shader colour property name and colour that UIDetectTriggerColor applies.
 */
using UnityEngine;

public class UITriggerBoxColor : MonoBehaviour
{
    public string Key = "_Color";
    public Color BoxColor = Color.white;
}
