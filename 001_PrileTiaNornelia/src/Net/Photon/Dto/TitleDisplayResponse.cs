using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Heroes;
using PrileTia.Nornelia.Domain.Net;
using PrileTia.Nornelia.Net.Photon.Serialization;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
  public class RecieveGiftRequest : BaseRequestMsg
  {
    /// <summary>
    /// Index of the gift being claimed.
    /// </summary>
    public int giftPos = 0;
  }
  public class RecieveGiftResponse : BaseRequestMsg
  {
  }
}
