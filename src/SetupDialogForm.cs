using System.Windows.Forms;

namespace ASCOM.MiroTo
{
}
