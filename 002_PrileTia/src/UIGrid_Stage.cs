/*
 * Arranges stage list items in a zigzag once the base grid has placed them, and draws a connector
 * from each item to the next.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGrid_Stage : UIGrid 
{
    protected override void ResetPosition (List<Transform> list)
    {
        base.ResetPosition(list);

        for (int i = 0; i < list.Count; ++i)
        {
            // Even indices (0, 2, 4…) are raised by half a cell height, so the items alternate
            // high and low.
            if(i%2==0)
                list[i].localPosition += new Vector3(0, cellHeight/2, 0);
        }
        
        // This loop runs after the offsets, so each connector follows the zigzag positions and not
        // the flat grid.
        for (int i = 0; i < list.Count; ++i)
        {
        	UIListItem_Stage cur_item        = list[i].gameObject.GetComponent<UIListItem_Stage>();
            UIListItem_Stage next_item        = null;
            
            if(i==list.Count-1)
          	{
            	cur_item.Connector.gameObject.SetActive(false);		
          	}
            else
            {
        		next_item        = list[i+1].gameObject.GetComponent<UIListItem_Stage>();
                cur_item.Connector.transform.position = (cur_item.transform.position + next_item.transform.position) / 2;
                // Angle of the line to the next item, in degrees. For example, a next item one
                // unit right and one unit up gives Atan2(1, 1) = 45.
                float rotation = Mathf.Atan2(next_item.transform.position.y - cur_item.transform.position.y, next_item.transform.position.x - cur_item.transform.position.x) * Mathf.Rad2Deg;
                cur_item.Connector.transform.localEulerAngles = new Vector3(0, 0, rotation);
            }
        }
        
    }
}
