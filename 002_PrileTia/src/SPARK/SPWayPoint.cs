/*
 * Marks a waypoint object; index is its slot in SPPath's waypoint order.
 */
using UnityEngine;


namespace SPARK
{
    public class SPWayPoint : MonoBehaviour
    {
        public int index;
    }
}
