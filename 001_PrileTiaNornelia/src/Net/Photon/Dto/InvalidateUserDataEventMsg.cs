/*
 * Event message types: one names which category of user data is invalidated, and the other carries
 * nothing beyond its base.
 */
using UnityEngine;
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;

#region Event

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    public class InvalidateUserDataEvent : BaseEventMsg
    {
        public UpdateDataType UpdateDataType;
    }
    
    public class ReLoginEvent : BaseEventMsg
    {
        
    }
}
#endregion
