/*
 * Team message types: four responses for create, disband, settings update and membership add no
 * fields, and two list requests take no arguments.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Response
    public class CreateTeamResponse : BaseResponseMsg
    {
        
    }
    
    public class DisbandTeamResponse : BaseResponseMsg
    {
        
    }
    
    public class UpdateTeamSettingResponse : BaseResponseMsg
    {
        
    }

    
    public class TeamMemberResponse : BaseResponseMsg
    {
        
    }
    
    #endregion
    #region Request
    
    public class GetTeamListRequest : BaseRequestMsg
    {
        
    }
    
    /// <summary>
    /// Because this request has no fields, its type alone is what separates it from the plain team
    /// list request.
    /// </summary>
    public class GetRecommendedTeamListRequest : BaseRequestMsg
    {
        
    }
    

    
    #endregion
}
