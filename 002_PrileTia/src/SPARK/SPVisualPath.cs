/*
 * Component that carries a path index and a display color for a path object. Start prepares a
 * bold, white GUIStyle kept in _labelStyle.
 */
using UnityEngine;

namespace SPARK
{
    public class SPVisualPath : MonoBehaviour
    {
        #region Attribute
        public int PathIndex;
        public Color PathColor = Color.green;
        #endregion

        #region CTor
        readonly GUIStyle _labelStyle = new GUIStyle();

        void Start()
        {
            _labelStyle.fontStyle = FontStyle.Bold;
            _labelStyle.normal.textColor = Color.white;
        }
        #endregion
    }
}
