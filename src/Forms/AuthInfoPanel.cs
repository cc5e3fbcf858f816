/*
 * Builds the sign-in dialog from the controls InitializeComponent lays out.
 */
using System.Windows.Forms;

namespace BrowserAuth.Forms
{
    public partial class AuthInfoPanel : Form
    {
        public AuthInfoPanel()
        {
            InitializeComponent();
        }
    }
}
