/*
 * Declares a Unity PropertyAttribute that carries no data of its own.
 */
using UnityEngine;

public class UIMessageIdAttribute : PropertyAttribute
{  
}
