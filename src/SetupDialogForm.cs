using System.Windows.Forms;

namespace ASCOM.MiroTo
{
    public class SetupDialogForm : Form
    {
        /// <summary>The COM port number, read by the Connected setter.</summary>
        public static int port;
    }
}
