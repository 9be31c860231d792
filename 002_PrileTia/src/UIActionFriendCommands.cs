using System;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;

/// <summary>
/// Friend request handlers; these calls take no callback, so nothing is sent to the delegates from
/// here.
/// </summary>
public class UIActionFriendCommands : UICommands
{

// Name: FriendReqAccept
// Input Parameter:
// Output Parameter:
// Notice:
    public void FriendReqAccept(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            APIManager.FriendReqAccept(datas);
        }
    }

// Name: FriendReqReject
// Input Parameter:
// Output Parameter:
// Notice:
    public void FriendReqReject(System.Object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET datas = (DATASET)parm;
            APIManager.FriendReqReject(datas);
        }
    }




// Name: FlushFriendEvents
// Input Parameter:
// Output Parameter:
// Notice:
    public void FlushFriendEvents()
    {
        APIManager.FlushFriendEvents();
    }
}
