/*
 * Profile-editing message types, with each request paired with a same-named response that adds no
 * fields, so any outcome comes from the base response.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Photon.Dto
{    
    #region Request

    public class ChangeNickNameRequest : BaseRequestMsg
    {
        /// <summary>
        /// New nickname exactly as sent; nothing here checks its length or content.
        /// </summary>
        public string NickName;
    }

    public class ChangeAvatarRequest : BaseRequestMsg
    {
        public int AvatarId;
    }

    public class ChangeHeroSkinRequest : BaseRequestMsg
    {
        /// <summary>
        /// A skin change is addressed by the pair of hero id and skin id, not by skin id alone.
        /// </summary>
        public int HeroID;
        public int SkinID;
    }

    public class ChangeUserPortraitRequest : BaseRequestMsg
    {
        public int PortraitID;
    }

    public class RemoveHeroesDeckRequest : BaseRequestMsg
    {
        /// <summary>
        /// Decks are addressed by name rather than id, both for removal and for overwrite.
        /// </summary>
        public string DeckName;
    }

    public class OverwriteHeroesDeckRequest : BaseRequestMsg
    {
        public string DeckName;
        /// <summary>
        /// The whole deck is sent, replacing the one named by DeckName.
        /// </summary>
        public Deck Deck;
    }
    #endregion

    #region Response
        
    public class ChangeNickNameResponse : BaseResponseMsg
    {
        
    }

    public class ChangeAvatarResponse : BaseResponseMsg
    {
        
    }

    public class ChangeHeroSkinResponse : BaseResponseMsg
    {
        
    }

    public class ChangeUserPortraitResponse : BaseResponseMsg
    {
        
    }

    public class RemoveHeroesDeckResponse : BaseResponseMsg
    {
        
    }

    public class OverwriteHeroesDeckResponse : BaseResponseMsg
    {
        
    }

    #endregion
    
}
