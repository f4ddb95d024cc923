/*
 * Sealed class with only an empty public constructor, holding no state and no other members.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ZalleVo
{
    public sealed class LPImageTools {

        public LPImageTools() {
        }

    }
}
