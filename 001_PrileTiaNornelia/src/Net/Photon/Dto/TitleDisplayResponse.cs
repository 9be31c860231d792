/*
 * Defines the gift-receive request message, which carries a gift position, and its empty response.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
  public class RecieveGiftRequest : BaseRequestMsg
  {
    public int giftPos = 0;
  }
  public class RecieveGiftResponse : BaseRequestMsg
  {
  }
}
